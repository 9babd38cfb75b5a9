/*
 * Summarizes one athlete test. For each inner/outer and left/right pair it holds the max force,
 * average force and impulse as doubles and a repetition count, plus the test type and position,
 * free-text notes, the device and two timestamps.
 */
using System;
using Prirarel.Cloud.Core.DataAnnotations;

namespace Prirarel.Groinbar.Core.DTO.V2019Q2
{
    [Serializable]
    public class AthleteTestSummaryDTO
    {
        [RequiredNonDefault]
        public Guid AthleteId { get; set; }

        [RequiredNonDefault]
        public Guid TestId { get; set; }
        public double InnerLeftMaxForce { get; set; }
        public double InnerRightMaxForce { get; set; }
        public double InnerLeftAvgForce { get; set; }
        public double InnerRightAvgForce { get; set; }
        public double InnerLeftImpulse { get; set; }
        public double InnerRightImpulse { get; set; }
        
        public double OuterLeftMaxForce { get; set; }
        public double OuterRightMaxForce { get; set; }
        public double OuterLeftAvgForce { get; set; }
        public double OuterRightAvgForce { get; set; }
        public double OuterLeftImpulse { get; set; }
        public double OuterRightImpulse { get; set; }

        public int InnerLeftRepetitions { get; set; }
        public int InnerRightRepetitions { get; set; }
        public int OuterLeftRepetitions { get; set; }
        public int OuterRightRepetitions { get; set; }

        [RequiredNonDefault]
        public Guid TestTypeId { get; set; }

        /// <summary>
        /// TestPositionId has no annotation, unlike TestTypeId, so attribute-based validation does
        /// not check it and an empty Guid can pass.
        /// </summary>
        public Guid TestPositionId { get; set; }

        public string Notes { get; set; }

        [RequiredNonDefault]
        public DateTime TestDateUTC { get; set; }

        /// <summary>
        /// AddedUTC is a separate value from TestDateUTC and is not annotated.
        /// </summary>
        public DateTime AddedUTC { get; set; }

        public string Device { get; set; }
    }
}
