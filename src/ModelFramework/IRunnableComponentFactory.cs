namespace ModelFramework
{
    /// <summary>
    /// Creates the component that a component script names.
    /// </summary>
    public interface IRunnableComponentFactory
    {
        /// <summary>
        /// Creates the component configured by the script.
        /// </summary>
        /// <param name="filespec">The file spec of the component script.</param>
        /// <param name="pathToScripts">The folder that holds ScriptManager.py.</param>
        /// <returns>Returns the component.</returns>
        IRunnableComponent CreateRunnableComponent(string filespec, string pathToScripts);
    }
}
