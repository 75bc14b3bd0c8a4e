using System;
using System.IO;
using System.Reflection;
using System.Threading;
using log4net;
using log4net.Config;
using ModelComponent;
using ModelFramework;
using System.Configuration;


namespace ModelEngine
{
    public class ModelEngineMain
    {
        #region Static Initialization
        private static readonly ILog log;
        private static readonly string defaultRelPathToScripts;
        // A static constructor is used to initialize any static data, or to perform a particular action that needs to be performed once only.
        // It is called automatically before the first instance is created, but you do not know exactly when it will be called.
        //This static constructor loads the log4net XML configuration: configures log4net using the application's .config file (if one present)
        // The Configure() method has several overloads
        static ModelEngineMain()
        {
            defaultRelPathToScripts = ConfigurationManager.AppSettings["defaultRelPathToScripts"];
            XmlConfigurator.Configure();
            log = LogManager.GetLogger(typeof(ModelEngineMain));
            log.Info("Loaded ModelEngineMain");
        }
        #endregion

        static int Main(string[] args)
        {
            //this method is entry point for the model
            try
            {
                //For some reason the python process that launches modelengine.exe is giving off paths re: the Cube program data
                //directory... to work with this message we will allow to specify the .tmp extension, which will not trigger
                //Cube to launch, and then we will rename it to .py, to execute it.
                string filespec = args[0];
                // The comparison is case sensitive, so ".TMP" is not renamed.
                if (Path.GetExtension(filespec) == ".tmp")
                {
                    //rename the tmp extension version of the file so that it can be found/renamed to the proper
                    //extension version when it is started (yeah this is unnecessarily convoluted)
                    File.Move(filespec, Path.ChangeExtension(filespec, ".py"));
                }
                // For example, C:\m\trip.tmp gives C:\m\trip.json.
                string saveFileSpec = Path.Combine(Path.GetDirectoryName(filespec), Path.GetFileNameWithoutExtension(filespec)) + ".json";
                string workingDirectory = Directory.GetCurrentDirectory();
                Console.WriteLine("Current directory is {0}", workingDirectory);
                string assemblyLocation = Path.GetDirectoryName(Assembly.GetAssembly(typeof(ModelEngineMain)).Location);
                // Plain concatenation is used, so the setting has to begin with a separator; if
                // the key is absent, the current directory itself is used.
                string pathToScripts = Path.GetFullPath(Directory.GetCurrentDirectory() + defaultRelPathToScripts);
                if (!Directory.Exists(pathToScripts))
                {
                    pathToScripts = Path.GetFullPath(assemblyLocation + defaultRelPathToScripts);
                }
                Console.WriteLine("selected path to scripts is {0}",pathToScripts);
                // A stale result file is removed before the run; File.Delete does nothing when the
                // file is absent.
                File.Delete(saveFileSpec);
                // The null paths are placeholders that Start(filespec, pathToScripts) replaces.
                IPythonManager builder = new PythonManager(null, null);
                IRunnableComponentFactory factory = new RunnableComponentFactory(builder);
                IRunnableComponent runnableComponent = factory.CreateRunnableComponent(filespec, pathToScripts);
                if (args.Length > 1)
                {
                    //now set the logsumuser
                    string configFilePath = args[1];
                    string configFile = Path.Combine(Path.GetDirectoryName(configFilePath), Path.GetFileNameWithoutExtension(configFilePath)) + ".json";
                    IRunnableComponent tourModeChoiceLogsumModel = factory.CreateRunnableComponent(configFilePath, pathToScripts);
                    // If the first component is not an ILogsumUser, logsumUser is null and the
                    // assignment throws; the catch below then returns 2.
                    ILogsumUser logsumUser = runnableComponent as ILogsumUser;
                    // The property becomes null when the second component is not a
                    // TourModeChoiceLogit.
                    logsumUser.TourModeChoiceLogsum = tourModeChoiceLogsumModel as TourModeChoiceLogit;
                }
                int result = runnableComponent.Run();
                Console.Write($"{Path.GetFileNameWithoutExtension(saveFileSpec)} run result = {result}");
                return result;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Main: exception {0}", ex.Message);
                Console.WriteLine(" Stack trace {0}", ex.StackTrace);
                log.ErrorFormat("Main: exception {0}", ex.Message);
                log.ErrorFormat(" Stack trace {0}", ex.StackTrace);
                // Any failure returns exit code 2.
                return 2;
            }
        }

        public static void CreateJsonFileFromConfiguration(string fileSpec, string pathToScripts)
        {
            //this part initializes the python manager, response only
            PythonManager builder = new PythonManager(fileSpec, pathToScripts);
            ManualResetEvent done = new ManualResetEvent(false);
            // The event is set from the Exited handler, so this method blocks until the process
            // ends and never times out.
            builder.ExitedHandlers.Add(delegate { done.Set(); });

            builder.Executable = "python.exe";
            builder.Start();
            done.WaitOne();
        }
    }
}
