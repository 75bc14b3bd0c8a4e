/*
 * Runs the built ModelEngine.dll as a separate dotnet process on a fresh copy of the example
 * folder, then reads the CSV it writes and checks it against values worked out by hand with
 * ExampleLogsum. Each run gets its path variable set explicitly, so one test can run without the
 * python folder. The last two tests call ModelEngineMain and PythonManager inside the test process
 * instead.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using ModelEngine;
using Xunit;

namespace ModelEngine.Tests
{
    /// <summary>
    /// Runs the built program as the host does, on copies of example/ in a temporary folder.
    /// </summary>
    public class ModelEngineTests
    {
        static readonly string Output = AppContext.BaseDirectory;
        static readonly string PythonFolder = Path.Combine(Output, "python");

        /// <summary>
        /// A static constructor runs before any test in the class, so the in-process calls in the
        /// last two tests already see this path.
        /// </summary>
        static ModelEngineTests()
        {
            // What PythonManager reads in this process; the program runs get it in their own environment.
            Environment.SetEnvironmentVariable("path", PythonFolder);
        }

        static string CopyExample()
        {
            // Each call makes a new uniquely named folder, so the output files of one test never
            // show up in another.
            string folder = Directory.CreateTempSubdirectory("modelengine").FullName;
            foreach (string file in Directory.GetFiles(Path.Combine(Output, "example")))
            {
                // GetFiles is not recursive, so only the example folder's top-level files are
                // copied.
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            return folder;
        }

        static int RunProgram(string folder, string pythonFolder, params string[] args)
        {
            var startInfo = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardOutput = true };
            startInfo.ArgumentList.Add(Path.Combine(Output, "ModelEngine.dll"));
            foreach (string arg in args)
            {
                startInfo.ArgumentList.Add(arg);
            }
            // This replaces the path the child process would inherit, which is how a test can hide
            // the python folder from the program.
            startInfo.Environment["path"] = pythonFolder;
            using Process process = Process.Start(startInfo);
            // Output is drained before waiting, so the child cannot block on a full stdout pipe
            // while the test waits for it to exit.
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return process.ExitCode;
        }

        static double[][] ReadOutput(string file)
        {
            // Skip(1) drops the header row; values are parsed in the invariant culture, to match
            // how WriteTable formats them.
            return File.ReadAllLines(file).Skip(1).Select(line => line.Split(',').Select(value => double.Parse(value, CultureInfo.InvariantCulture)).ToArray()).ToArray();
        }

        // The logsum of example/TourModeChoice.py for a tour's values.
        static double ExampleLogsum(double cars, double driveTime, double transitTime, double walkTime)
        {
            // For cars 1, drive 20, transit 30, walk 60, the utilities are -0.2, -2.4 and -6.8,
            // which gives a logsum of about -0.0937.
            return Math.Log(Math.Exp(0.0 - 0.05 * driveTime + 0.8 * cars) + Math.Exp(-1.2 - 0.04 * transitTime) + Math.Exp(-2.0 - 0.08 * walkTime));
        }

        [Fact]
        public void ModeChoiceWritesProbabilitiesAndLogsum()
        {
            string folder = CopyExample();

            Assert.Equal(0, RunProgram(folder, PythonFolder, "TourModeChoice.py"));

            double[][] rows = ReadOutput(Path.Combine(folder, "modechoice_output.csv"));
            Assert.Equal(4, rows.Length);
            foreach (double[] row in rows)
            {
                // Columns 1 to 3 are the mode probabilities, so in each row they sum to 1.
                Assert.Equal(1.0, row[1] + row[2] + row[3], 9);
            }
            // Tour 1: cars 1, driveTime 20, transitTime 30, walkTime 60.
            Assert.Equal(ExampleLogsum(1, 20, 30, 60), rows[0][4], 9);
        }

        [Fact]
        public void DestinationChoiceUsesModeChoiceLogsums()
        {
            string folder = CopyExample();

            Assert.Equal(0, RunProgram(folder, PythonFolder, "TourDestinationChoice.py", "TourModeChoice.py"));

            double[][] rows = ReadOutput(Path.Combine(folder, "destination_output.csv"));
            Assert.Equal(3, rows.Length);
            // The expected probability below sums over zones 1 and 3 only, so zone 2 must be left
            // out of the choice set.
            Assert.DoesNotContain(rows, row => row[1] == 2);
            // Tour 1: home zone 1, cars 1; zone 1 has employment 200 and skims 5, 10, 15; zone 3 has 300 and 25, 35, 80.
            double zone1 = 0.7 * ExampleLogsum(1, 5, 10, 15) + Math.Log(200);
            // Zone 1 works out to about 5.775 and zone 3 to about 5.466, so zone 1 wins with a
            // probability of about 0.577.
            double zone3 = 0.7 * ExampleLogsum(1, 25, 35, 80) + Math.Log(300);
            Assert.Equal(1, rows[0][1]);
            Assert.Equal(Math.Exp(zone1) / (Math.Exp(zone1) + Math.Exp(zone3)), rows[0][2], 9);
        }

        [Fact]
        public void TmpScriptIsRenamedAndRuns()
        {
            string folder = CopyExample();
            File.Move(Path.Combine(folder, "TourModeChoice.py"), Path.Combine(folder, "TourModeChoice.tmp"));

            Assert.Equal(0, RunProgram(folder, PythonFolder, "TourModeChoice.tmp"));
            Assert.True(File.Exists(Path.Combine(folder, "TourModeChoice.py")));
            Assert.True(File.Exists(Path.Combine(folder, "modechoice_output.csv")));
        }

        [Theory]
        [InlineData(false, "Missing.py")]
        [InlineData(false, "Unknown.py")]
        [InlineData(true, "TourModeChoice.py")]
        [InlineData(false, "TourDestinationChoice.py")]
        [InlineData(false, "TourModeChoice.py", "TourModeChoice.py")]
        public void FailuresExitTwo(bool withoutPython, params string[] args)
        {
            string folder = CopyExample();
            // The factory cannot find NoSuchComponent as a type, so it throws. In every case of
            // this theory, the program is expected to exit with code 2.
            File.WriteAllText(Path.Combine(folder, "Unknown.py"), "component = \"NoSuchComponent\"\n");

            Assert.Equal(2, RunProgram(folder, withoutPython ? folder : PythonFolder, args));
        }

        [Fact]
        public void CreateJsonFileFromConfigurationWritesTheScriptsJson()
        {
            string folder = CopyExample();

            ModelEngineMain.CreateJsonFileFromConfiguration(Path.Combine(folder, "TourModeChoice.py"), Path.Combine(Output, "Scripts"));

            // This is the component name the factory looks up as the type
            // ModelComponent.TourModeChoiceLogit.
            Assert.Contains("\"TourModeChoiceLogit\"", File.ReadAllText(Path.Combine(folder, "TourModeChoice.json")));
        }

        [Fact]
        public void StartedScriptIsRunningUntilStopped()
        {
            string folder = CopyExample();
            string script = Path.Combine(folder, "Sleep.py");
            // The sleep keeps the process alive long enough for IsRunning to be checked while it
            // still runs.
            File.WriteAllText(script, "import time\ntime.sleep(60)\n");
            var manager = new PythonManager(script, Path.Combine(Output, "Scripts"));

            manager.Start();
            Assert.True(manager.IsRunning);
            manager.Stop();
            // Waiting for exit here ensures IsRunning is checked only after the process has really
            // stopped.
            manager.CurrentProcess.WaitForExit();

            Assert.False(manager.IsRunning);
            Assert.True(manager.WasJustRunning);
        }
    }
}
