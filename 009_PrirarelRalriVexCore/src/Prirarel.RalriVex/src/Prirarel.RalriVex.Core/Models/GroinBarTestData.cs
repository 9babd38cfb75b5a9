/*
 * Bundles one groin bar test's force trace and summary with its team, athlete, test, test-type and
 * test-position ids, test date, baseline option, device frequency and record time. ToString
 * serializes the whole object graph to indented JSON with Newtonsoft.
 */
using System;
using Newtonsoft.Json;

namespace Prirarel.RalriVex.Core.Models
{
    public class GroinBarTestData
    {
        public GroinBarAthleteTestForceTrace ForceTrace { get; set; }

        public GroinBarAthleteTestSummary TestSummary { get; set; }

        public Guid? TeamId { get; set; }

        public Guid? AthleteId { get; set; }

        public Guid? TestId { get; set; }

        public Guid? TestTypeId { get; set; }

        /// <summary>
        /// Unlike the NordBord test data, this also carries the test position.
        /// </summary>
        public Guid? TestPositionId { get; set; }

        public DateTimeOffset? TestDate { get; set; }

        public bool? UseMaxAsBaseline { get; set; }

        public int? DeviceFrequency { get; set; }

        public DateTime RecordDateUtc { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
