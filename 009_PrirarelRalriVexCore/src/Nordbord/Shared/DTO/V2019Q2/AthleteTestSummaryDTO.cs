/*
 * Serializable summary of one athlete test: left and right maximum and average force, torque,
 * impulse, repetitions and calibration, plus team, device and notes. Data-annotation validation
 * marks the athlete, test and test type ids and the test date as Required; TeamId and AddedUTC are
 * not.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Prirarel.Nordbord.Core.DTO.V2019Q2
{
    [Serializable]
    public class AthleteTestSummaryDTO
    {
        public Guid TeamId { get; set; }

        [Required]
        public Guid AthleteId { get; set; }

        [Required]
        public Guid TestId { get; set; }

        [Required]
        public Guid TestTypeId { get; set; }

        [Required]
        public DateTime TestDateUTC { get; set; }

        public DateTime AddedUTC { get; set; }

        public double LeftMaxForce { get; set; }

        public double LeftAvgForce { get; set; }

        public double LeftTorque { get; set; }

        public double LeftImpulse { get; set; }

        public double RightMaxForce { get; set; }

        public double RightAvgForce { get; set; }

        public double RightTorque { get; set; }

        public double RightImpulse { get; set; }

        public int LeftRepetitions { get; set; }

        public int RightRepetitions { get; set; }

        public double LeftCalibration { get; set; }

        public double RightCalibration { get; set; }

        public string Device { get; set; }

        public string Notes { get; set; }
    }
}
