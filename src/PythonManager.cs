using System.Diagnostics;
using System.IO;
using ModelFramework;


namespace ModelEngine
{
    /// <summary>
    /// A process configuration for running a particular python script unattended.
    /// </summary>
    public class PythonManager : ProcessManager, IPythonManager
    {
        /// <summary>
        /// The name of the executable (if it is not a full path).
        /// </summary>
        public string Executable { get; set; }
        /// <summary>
        /// The file spec of the component script to run.
        /// </summary>
        public string ComponentScriptFileSpec { get; protected set; }
        /// <summary>
        /// The path to the component script location. When this directory exists it is used as the working directory
        /// of the python process; otherwise the directory of the component script is used.
        /// </summary>
        public string PathToScripts { get; protected set; }
        /// <summary>
        /// Create a process using this configuration manager
        /// </summary>
        /// <param name="componentScriptFileSpec"></param>
        /// <param name="pathToScripts"></param>
        public PythonManager(string componentScriptFileSpec, string pathToScripts)
        {
            this.ComponentScriptFileSpec = componentScriptFileSpec;
            this.PathToScripts = pathToScripts;
        }

        /// <summary>
        /// Creates the process configuration info.
        /// </summary>
        /// <returns></returns>
        protected override ProcessStartInfo CreateProcessStartInfo()
        {
            var startInfo = CreateHiddenProcessStartInfo();
            // Output is not redirected, so the script writes straight to this console and no one
            // has to drain the streams.
            startInfo.RedirectStandardOutput = false;
            startInfo.RedirectStandardError = false;
            startInfo.UseShellExecute = false;
            // first locate the Path to Python
            ExecutablePath = FindInstalledPythonPath();
            startInfo.FileName = this.ExecutablePath;
            // If PathToScripts is null, Directory.Exists returns false and the script's own
            // directory is used.
            if (Directory.Exists(PathToScripts))
            {
                startInfo.WorkingDirectory = PathToScripts;
            }
            else
            {
                startInfo.WorkingDirectory = Path.GetDirectoryName(ComponentScriptFileSpec);
            }
            // The script path is passed without its extension, for example C:\m\trip.py becomes
            // "C:\m\trip"; ScriptManager.py is resolved relative to the working directory.
            startInfo.Arguments = "ScriptManager.py \"" + Path.Combine(Path.GetDirectoryName(ComponentScriptFileSpec), Path.GetFileNameWithoutExtension(ComponentScriptFileSpec)) + "\"";
            return startInfo;
        }

        /// <summary>
        /// Starts component script running in an unattended python process.
        /// </summary>
        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// Protected method that searches path for Python
        /// </summary>
        /// <returns></returns>
        protected string FindInstalledPythonPath()
        {
            string pythonExe = null;
            var pathEnvVar = System.Environment.GetEnvironmentVariable("path");
            // Segments are tried in PATH order, and the first one naming Python that holds
            // python.exe wins. The match is case sensitive for only those two spellings.
            var splitPath = pathEnvVar.Split(';');
            bool pythonpathFound = false;
            foreach (var segment in splitPath)
            {
                if (segment.Contains("Python") || segment.Contains("python"))
                {
                    pythonpathFound = true;
                    var testPathToExe = Path.Combine(segment, "python.exe");
                    if (File.Exists(testPathToExe))
                    {
                        pythonExe = testPathToExe;
                        break;
                    }
                }
            }
            if (pythonExe == null)
            {
                // The message tells apart a PATH with no Python entry from Python entries that
                // lack python.exe.
                throw new FileNotFoundException(string.Format("Could not locate python.exe using path environment; did {0}find python string in path", pythonpathFound ? "" : "not "));
            }
            return pythonExe;
        }

        /// <summary>
        /// Commences running of component script from configuration contained in the file.
        /// </summary>
        /// <param name="filespec">The file spec of the .py script to run.</param>
        /// <param name="pathToScripts">The path to look for a save for the component script</param>
        public void Start(string filespec, string pathToScripts)
        {
            // Both values are stored before Start, because CreateProcessStartInfo reads them when
            // the process is created.
            this.ComponentScriptFileSpec = filespec;
            this.PathToScripts = pathToScripts;
            this.Start();
        }

        public void AddExitedHandler(System.EventHandler handler)
        {
            this.ExitedHandlers.Add(handler);
        }

        public void ClearExitedHandlers()
        {
            this.ExitedHandlers.Clear();
        }

    }
}
