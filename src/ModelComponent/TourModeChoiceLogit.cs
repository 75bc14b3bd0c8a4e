using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;


namespace ModelComponent
{
    /// <summary>
    /// Tour mode choice as a multinomial logit over modes.
    /// </summary>
    public class TourModeChoiceLogit : TableComponent
    {
        readonly string[] alternatives;
        readonly double[] constants;
        readonly Dictionary<string, double>[] coefficients;

        /// <summary>
        /// Create the model from its script's alternatives, constants and coefficients.
        /// </summary>
        /// <param name="configuration">The configuration that the component script gives.</param>
        /// <param name="scriptFolder">The folder of the component script.</param>
        public TourModeChoiceLogit(JsonElement configuration, string scriptFolder) : base(configuration, scriptFolder)
        {
            alternatives = configuration.GetProperty("alternatives").EnumerateArray().Select(a => a.GetString()).ToArray();
            constants = configuration.GetProperty("constants").EnumerateArray().Select(c => c.GetDouble()).ToArray();
            coefficients = configuration.GetProperty("coefficients").EnumerateArray()
                .Select(terms => terms.EnumerateObject().ToDictionary(term => term.Name, term => term.Value.GetDouble())).ToArray();
        }

        /// <summary>
        /// Returns the logsum of the modes for the values.
        /// </summary>
        /// <param name="values">Column name to value.</param>
        public double Logsum(IDictionary<string, double> values)
        {
            return LogSum(Utilities(values));
        }

        /// <summary>
        /// Writes, for each row of the input file, its id, the probability of each mode and the logsum.
        /// </summary>
        /// <returns>Returns 0.</returns>
        public override int Run()
        {
            var rows = new List<IEnumerable<double>>();
            foreach (var tour in ReadTable("inputFile"))
            {
                double[] utilities = Utilities(tour);
                double logsum = LogSum(utilities);
                rows.Add(new[] { tour["id"] }.Concat(utilities.Select(u => Math.Exp(u - logsum))).Append(logsum));
            }
            WriteTable("outputFile", new[] { "id" }.Concat(alternatives).Append("logsum"), rows);
            return 0;
        }

        double[] Utilities(IDictionary<string, double> values)
        {
            return constants.Select((constant, a) => constant + coefficients[a].Sum(term => term.Value * values[term.Key])).ToArray();
        }
    }
}
