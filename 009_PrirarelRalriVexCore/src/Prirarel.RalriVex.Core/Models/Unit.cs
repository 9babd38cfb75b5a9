/*
 * Holds a single choice between metric and imperial measurement.
 */
namespace Prirarel.RalriVex.Core.Models
{
    public class Unit
    {
        public enum Units
        {
            Metric,
            Imperial
        }

        /// <summary>
        /// Defaults to Metric, the enum's zero value.
        /// </summary>
        public Units Value { get; set; }
    }
}
