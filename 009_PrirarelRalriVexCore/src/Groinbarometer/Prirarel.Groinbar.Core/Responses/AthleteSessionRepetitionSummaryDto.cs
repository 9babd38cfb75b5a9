/*
 * Response item for one repetition of a session exercise, holding its identifiers, UTC time,
 * repetition number and left and right time-in-zone, stability and impulse values.
 */
using System;
using Prirarel.Cloud.Core.DataAnnotations;

namespace Prirarel.Groinbar.Core.DTO.Responses
{
    public class AthleteSessionRepetitionSummaryDto
    {
        [RequiredNonDefault]
        public Guid Id { get; set; }

        [RequiredNonDefault]
        public Guid SessionExerciseId { get; set; }

        [RequiredNonDefault]
        public Guid ProgramExerciseId { get; set; }

        [RequiredNonDefault]
        public DateTime RepetitionDateUTC { get; set; }

        /// <summary>
        /// Repetition has no validation attribute, so 0 is accepted.
        /// </summary>
        public int Repetition { get; set; }

        /// <summary>
        /// Each metric is stored as a separate Left and Right value.
        /// </summary>
        public double TimeInZoneLeft { get; set; }

        public double TimeInZoneRight { get; set; }

        public double StabilityLeft { get; set; }

        public double StabilityRight { get; set; }

        public double ImpulseLeft { get; set; }

        public double ImpulseRight { get; set; }
    }
}
