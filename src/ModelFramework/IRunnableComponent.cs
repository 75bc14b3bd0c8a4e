namespace ModelFramework
{
    /// <summary>
    /// A model component that computes its result and writes its output file.
    /// </summary>
    public interface IRunnableComponent
    {
        /// <summary>
        /// Runs the component.
        /// </summary>
        /// <returns>Returns the run result, 0 on success.</returns>
        int Run();
    }
}
