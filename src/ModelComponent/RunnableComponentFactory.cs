using System;
using System.IO;
using System.Text.Json;
using System.Threading;
using ModelFramework;


namespace ModelComponent
{
    /// <summary>
    /// Creates components from component scripts, through the JSON configuration that python writes for each.
    /// </summary>
    public class RunnableComponentFactory : IRunnableComponentFactory
    {
        readonly IPythonManager builder;

        /// <summary>
        /// Create a factory that turns scripts into configurations with the given python manager.
        /// </summary>
        /// <param name="builder">The python manager that runs ScriptManager.py.</param>
        public RunnableComponentFactory(IPythonManager builder)
        {
            this.builder = builder;
        }

        /// <summary>
        /// Runs the script through python, reads the configuration it writes and creates the component it names.
        /// </summary>
        /// <param name="filespec">The file spec of the component script.</param>
        /// <param name="pathToScripts">The folder that holds ScriptManager.py.</param>
        /// <returns>Returns the component.</returns>
        public IRunnableComponent CreateRunnableComponent(string filespec, string pathToScripts)
        {
            // python runs in the scripts folder, so a relative path would not be found there.
            string fullPath = Path.GetFullPath(filespec);
            ManualResetEvent done = new ManualResetEvent(false);
            builder.ClearExitedHandlers();
            builder.AddExitedHandler(delegate { done.Set(); });
            builder.Start(fullPath, pathToScripts);
            done.WaitOne();

            string folder = Path.GetDirectoryName(fullPath);
            string jsonFile = Path.Combine(folder, Path.GetFileNameWithoutExtension(fullPath) + ".json");
            if (!File.Exists(jsonFile))
            {
                throw new FileNotFoundException(string.Format("No configuration was written for script {0}", fullPath), jsonFile);
            }
            JsonElement configuration;
            using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(jsonFile)))
            {
                configuration = document.RootElement.Clone();
            }
            string name = configuration.GetProperty("component").GetString();
            Type type = typeof(RunnableComponentFactory).Assembly.GetType("ModelComponent." + name);
            if (type == null || !typeof(IRunnableComponent).IsAssignableFrom(type))
            {
                throw new ArgumentException(string.Format("Unknown component {0}", name));
            }
            return (IRunnableComponent)Activator.CreateInstance(type, configuration, folder);
        }
    }
}
