using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;


namespace ModelComponent
{
    /// <summary>
    /// Tour destination choice over zones, with the mode choice logsum of each tour and zone in its utility.
    /// </summary>
    public class TourDestinationChoice : TableComponent, ILogsumUser
    {
        readonly double logsumCoefficient;
        readonly string sizeColumn;

        /// <summary>
        /// The mode choice model whose logsums the utilities use.
        /// </summary>
        public TourModeChoiceLogit TourModeChoiceLogsum { get; set; }

        /// <summary>
        /// Create the model from its script's logsum coefficient and size column.
        /// </summary>
        /// <param name="configuration">The configuration that the component script gives.</param>
        /// <param name="scriptFolder">The folder of the component script.</param>
        public TourDestinationChoice(JsonElement configuration, string scriptFolder) : base(configuration, scriptFolder)
        {
            logsumCoefficient = configuration.GetProperty("logsumCoefficient").GetDouble();
            sizeColumn = configuration.GetProperty("sizeColumn").GetString();
        }

        /// <summary>
        /// Writes, for each tour, its id, the most probable destination zone and its probability.
        /// </summary>
        /// <returns>Returns 0.</returns>
        public override int Run()
        {
            if (TourModeChoiceLogsum == null)
            {
                throw new InvalidOperationException("TourDestinationChoice needs a mode choice logsum script");
            }
            var zones = ReadTable("zonesFile").Where(zone => zone[sizeColumn] > 0).ToList();
            var skims = ReadTable("skimsFile").ToDictionary(skim => (skim["origin"], skim["destination"]));
            var rows = new List<IEnumerable<double>>();
            foreach (var tour in ReadTable("inputFile"))
            {
                double[] utilities = new double[zones.Count];
                for (int i = 0; i < zones.Count; i++)
                {
                    var pair = (tour["homeZone"], zones[i]["zone"]);
                    if (!skims.TryGetValue(pair, out var skim))
                    {
                        throw new KeyNotFoundException(string.Format("No skim from zone {0} to zone {1}", pair.Item1, pair.Item2));
                    }
                    var values = new Dictionary<string, double>(tour);
                    foreach (var value in zones[i].Concat(skim))
                    {
                        values[value.Key] = value.Value;
                    }
                    utilities[i] = logsumCoefficient * TourModeChoiceLogsum.Logsum(values) + Math.Log(zones[i][sizeColumn]);
                }
                double logsum = LogSum(utilities);
                int best = Array.IndexOf(utilities, utilities.Max());
                rows.Add(new[] { tour["id"], zones[best]["zone"], Math.Exp(utilities[best] - logsum) });
            }
            WriteTable("outputFile", new[] { "id", "destination", "probability" }, rows);
            return 0;
        }
    }
}
