/*
 * Bundles one NordBord test's force trace and summary with its team, athlete, test and test-type
 * ids, test date, baseline option, device frequency and record time. Most ids and options are
 * nullable, so unset values appear as null. ToString renders the whole object, including the
 * nested trace and summary, as indented JSON through Newtonsoft.
 */
using System;
using Newtonsoft.Json;

namespace Prirarel.RalriVex.Core.Models
{
    public class NordBordTestData
    {
        public NordBordAthleteTestForceTrace ForceTrace { get; set; }

        public NordBordAthleteTestSummary TestSummary { get; set; }

        public Guid? TeamId { get; set; }

        public Guid? AthleteId { get; set; }

        public Guid? TestId { get; set; }

        public Guid? TestTypeId { get; set; }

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
