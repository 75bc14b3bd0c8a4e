using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using ModelFramework;


namespace ModelComponent
{
    /// <summary>
    /// Base class to components that read and write CSV tables: a header row, and numbers in the invariant culture.
    /// </summary>
    public abstract class TableComponent : IRunnableComponent
    {
        readonly JsonElement configuration;
        readonly string scriptFolder;

        /// <summary>
        /// Create a component from its script's configuration.
        /// </summary>
        /// <param name="configuration">The configuration that the component script gives.</param>
        /// <param name="scriptFolder">The folder of the component script.</param>
        protected TableComponent(JsonElement configuration, string scriptFolder)
        {
            this.configuration = configuration;
            this.scriptFolder = scriptFolder;
        }

        #region Methods
        /// <summary>
        /// Computes the component's result and writes its output file.
        /// </summary>
        /// <returns>Returns 0.</returns>
        public abstract int Run();

        /// <summary>
        /// Returns the logarithm of the sum of the exponentials of the utilities.
        /// </summary>
        protected static double LogSum(IEnumerable<double> utilities)
        {
            return Math.Log(utilities.Sum(Math.Exp));
        }

        /// <summary>
        /// Reads the table that the configuration names under key, one dictionary of column values a row.
        /// </summary>
        protected List<Dictionary<string, double>> ReadTable(string key)
        {
            string[] lines = File.ReadAllLines(FilePath(key)).Where(line => line.Trim().Length > 0).ToArray();
            string[] header = lines[0].Split(',').Select(column => column.Trim()).ToArray();
            var rows = new List<Dictionary<string, double>>();
            foreach (string line in lines.Skip(1))
            {
                string[] values = line.Split(',');
                var row = new Dictionary<string, double>();
                for (int i = 0; i < header.Length; i++)
                {
                    row[header[i]] = double.Parse(values[i], CultureInfo.InvariantCulture);
                }
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>
        /// Writes the table to the file that the configuration names under key.
        /// </summary>
        protected void WriteTable(string key, IEnumerable<string> header, IEnumerable<IEnumerable<double>> rows)
        {
            var lines = new List<string> { string.Join(",", header) };
            lines.AddRange(rows.Select(row => string.Join(",", row.Select(value => value.ToString("R", CultureInfo.InvariantCulture)))));
            File.WriteAllLines(FilePath(key), lines);
        }
        #endregion Methods

        #region Private Methods
        /// <summary>
        /// Resolves the file that the configuration names under key against the script's folder.
        /// </summary>
        string FilePath(string key)
        {
            return Path.Combine(scriptFolder, configuration.GetProperty(key).GetString());
        }
        #endregion Private Methods
    }
}
