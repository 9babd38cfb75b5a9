/*
 * Condenses one training session into left and right values for time in zone, impulse and
 * stability, keyed by session id, athlete, program instance and UTC date.
 */
using System;

namespace Prirarel.Groinbar.Core.DTO.V2020Q3
{
    public class TrainingSessionSummaryItemDTO
    {
        public Guid Id { get; set; }

        public Guid AthleteId { get; set; }

        public string ProgramInstanceId { get; set; }

        public double TimeInZoneLeft { get; set; }

        public double TimeInZoneRight { get; set; }

        public double ImpulseLeft { get; set; }

        public double ImpulseRight { get; set; }

        public double StabilityLeft { get; set; }

        public double StabilityRight { get; set; }

        public DateTime SessionDateUTC { get; set; }
    }
}
