using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using log4net;


namespace ModelEngine
{
    /// <summary>
    /// Base class to process manager classes (like running python), with basic process control and error handling 
    /// </summary>
    public abstract class ProcessManager
    {
        #region Public Properties
        /// <summary>
        /// The base path used to resolve relative paths to python and configuration files
        /// </summary>
        public string RootPath { get; set; }
        /// <summary>
        /// The path to the executable file for the process (typically python.exe).
        /// </summary>
        public string ExecutablePath { get; set; }
        /// <summary>
        /// Returns the actual System.Diagnostics.Process instance 
        /// </summary>
        public Process CurrentProcess { get; private set; }
        /// <summary>
        /// The handler of error data from the process
        /// </summary>
        public DataReceivedEventHandler ErrorDataReceivedHandler { get; set; }

        /// <summary>
        /// The list of subscribers to the Exited event
        /// </summary>
        public List<System.EventHandler> ExitedHandlers
        {
            get { return exitedHandlers; }
        }

        /// <summary>
        /// Defines whether the managed process is currently running.
        /// </summary>
        public virtual bool IsRunning
        {
            get
            {
                try
                {
                    // HasExited throws InvalidOperationException when no process is associated
                    // with the object, for example when it was created but never started; that
                    // case reports not running.
                    return CurrentProcess != null && !CurrentProcess.HasExited;
                }
                catch (InvalidOperationException)
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Defines whether the managed process has been started and has exited.
        /// </summary>
        public bool WasJustRunning
        {
            get
            {
                try
                {
                    // True only after a started process has ended; before Start is called this
                    // returns false rather than throwing.
                    return CurrentProcess != null && CurrentProcess.HasExited;
                }
                catch (InvalidOperationException)
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// The handler of print data from the process
        /// </summary>
        public DataReceivedEventHandler OutputDataReceivedHandler { get; set; }
        #endregion Public Properties

        #region Public Methods
        /// <summary>
        /// Creates the start info for the managed process.
        /// </summary>
        /// <returns>Returns the instance of the System.Diagnostics.ProcessStartInfo object.</returns>
        protected abstract ProcessStartInfo CreateProcessStartInfo();

        /// <summary>
        /// Copies all files in sourceDirectory to destDirectory, i.e., without recursion.
        /// </summary>
        /// <param name="sourceDirectory">The directory from which to copy files.</param>
        /// <param name="destDirectory">The directory to which files are copied.</param>
        /// <returns>Returns a list of strings which are the file names copied.</returns>
        protected static List<string> CopyDirectoryFiles(string sourceDirectory, string destDirectory)
        {
            return CopyDirectoryFiles(sourceDirectory, destDirectory, "*");
        }

        /// <summary>
        /// Copies the files in sourceDirectory that match searchPattern to destDirectory, i.e., without recursion,
        /// overwriting existing files.
        /// </summary>
        /// <param name="sourceDirectory">The directory from which to copy files.</param>
        /// <param name="destDirectory">The directory to which files are copied.</param>
        /// <param name="searchPattern">The wild card used by the search to filter the file copy.</param>
        /// <returns>Returns a list of strings which are the file names copied.</returns>
        protected static List<string> CopyDirectoryFiles(string sourceDirectory, string destDirectory, string searchPattern)
        {
            List<string> filesCopied = new List<string>();
            // Only the top directory is searched, and an existing file at the destination is
            // replaced because the copy overwrites.
            var files = Directory.GetFiles(sourceDirectory, searchPattern);
            
            foreach (string source in files)
            {
                string name = Path.GetFileName(source);
                string dest = Path.Combine(destDirectory, name);
                const bool overwrite = true;
                File.Copy(source, dest, overwrite);
                filesCopied.Add(name);
            }
            return filesCopied;
        }

        /// <summary>
        /// Create a process start info instance that will not display any output.
        /// </summary>
        /// <returns>Returns the instance of the System.Diagnostics.ProcessStartInfo object.</returns>
        protected static ProcessStartInfo CreateHiddenProcessStartInfo()
        {
            // UseShellExecute must be false for stream redirection to be allowed; with redirection
            // on, the caller has to read the streams or the child can block on a full pipe buffer.
            return new ProcessStartInfo
            {
                CreateNoWindow = true,
                ErrorDialog = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden
            };
        }

        /// <summary>
        /// Create a process start info instance that will not display any output and runs through the shell without redirection.
        /// </summary>
        /// <returns>Returns the instance of the System.Diagnostics.ProcessStartInfo object.</returns>
        protected static ProcessStartInfo CreateHiddenShellProcessStartInfo()
        {
            // With UseShellExecute true, redirection must stay off, because the framework rejects
            // redirected streams on shell-executed processes.
            return new ProcessStartInfo
            {
                CreateNoWindow = true,
                ErrorDialog = false,
                RedirectStandardError = false,
                RedirectStandardOutput = false,
                UseShellExecute = true,
                WindowStyle = ProcessWindowStyle.Hidden
            };
        }

        /// <summary>
        /// Creates and configures a new System.Diagnostics.Process object. You can use this object CurrentProcess after calling this
        /// method to reference this instance.
        /// </summary>
        /// <returns>Returns your newly configured process.</returns>
        Process CreateProcess()
        {
            // EnableRaisingEvents is required, otherwise Exited is never raised and handlers
            // waiting on it would block forever.
            Process process = new Process { StartInfo = CreateProcessStartInfo(), EnableRaisingEvents = true };
            // Error data reaches these handlers only when RedirectStandardError is on and
            // BeginErrorReadLine has been called on the process.
            if (ErrorDataReceivedHandler != null)
            {
                process.ErrorDataReceived += ErrorDataReceivedHandler;
            }
            else
            {
                process.ErrorDataReceived += ErrorDataReceivedDefaultHandler;
            }
            // The subscribers are copied at creation time, so handlers added after Start do not
            // see the current run.
            foreach (var exitedHandler in ExitedHandlers)
            {
                process.Exited += exitedHandler;
            }
            // The logging handler is attached after the subscribers, so it runs after them when
            // the process exits.
            process.Exited += LoggingExitedHandler;


            if (OutputDataReceivedHandler != null)
            {
                process.OutputDataReceived += OutputDataReceivedHandler;
            }
            return process;
        }

        /// <summary>
        /// Creates the absolute path using the RootPath and the given relative path.
        /// </summary>
        /// <param name="relativePath">The relative path to a file.</param>
        /// <returns>Returns and absolute path.</returns>
        public string GetAbsolutePath(string relativePath)
        {
            // If relativePath is already rooted, Path.Combine returns it unchanged and RootPath is
            // ignored.
            return Path.Combine(RootPath, relativePath);
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public virtual void Start()
        {
            // Any earlier run is killed first, so one instance never owns two live processes at
            // once.
            Stop();
            CurrentProcess = CreateProcess();
            log.InfoFormat("ProcessManager starting process:\n  FileName: {0}\n  Working Directory: {1}\n  Arguments: {2}", CurrentProcess.StartInfo.FileName, CurrentProcess.StartInfo.WorkingDirectory, CurrentProcess.StartInfo.Arguments);
            // Start returns without waiting; completion is signalled only through the Exited
            // handlers.
            CurrentProcess.Start();
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        public virtual void Stop()
        {
            if (IsRunning) CurrentProcess.Kill();
        }
        #endregion Public Methods

        #region Private Methods
        readonly List<System.EventHandler> exitedHandlers = new List<System.EventHandler>();
        readonly ILog log = LogManager.GetLogger(typeof(ProcessManager));

        /// <summary>
        /// This serves as a default exit event handler for process
        /// </summary>
        private void LoggingExitedHandler(object sender, System.EventArgs e)
        {
            try
            {
                // Exited is raised on a pool thread, and CurrentProcess may already be a newer
                // process, so ExitCode or StartInfo can throw here; the catch keeps the exception
                // off that thread.
                log.InfoFormat("ProcessManager: process has exited with code {3}:\n  FileName: {0}\n  Working Directory: {1}\n  Arguments: {2}",CurrentProcess.StartInfo.FileName, CurrentProcess.StartInfo.WorkingDirectory, CurrentProcess.StartInfo.Arguments, CurrentProcess.ExitCode);
            }
            catch (System.Exception ex)
            { 
                log.InfoFormat("ProcessManager: process has exited but information is unavailable. Reason: {0}", ex.Message); 
            }
        }

        /// <summary>
        /// This serves as a default event handler for error output from a process
        /// </summary>
        private void ErrorDataReceivedDefaultHandler(object sender, DataReceivedEventArgs e)
        {
            // e.Data is null once the stream closes, so a final empty entry is logged.
            log.InfoFormat("Error Data from process {0}:\n{1}", CurrentProcess.StartInfo.FileName, e.Data);
        }
        #endregion Private Methods
    }
}
