namespace ModelFramework
{
    /// <summary>
    /// Runs ScriptManager.py on a component script, which writes the script's configuration as JSON.
    /// </summary>
    public interface IPythonManager
    {
        /// <summary>
        /// Starts python on the component script; completion is signalled through the exited handlers.
        /// </summary>
        /// <param name="filespec">The file spec of the .py script to run.</param>
        /// <param name="pathToScripts">The folder that holds ScriptManager.py.</param>
        void Start(string filespec, string pathToScripts);

        /// <summary>
        /// Adds a subscriber to the Exited event of the next process started.
        /// </summary>
        void AddExitedHandler(System.EventHandler handler);

        /// <summary>
        /// Removes all subscribers to the Exited event.
        /// </summary>
        void ClearExitedHandlers();
    }
}
