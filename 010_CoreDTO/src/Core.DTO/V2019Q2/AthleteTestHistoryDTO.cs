/*
 * Records one past test of an athlete, found by test, type and position ids and the test date. For
 * each inner/outer and left/right pair it keeps a peak force as a double and a repetition count as
 * an int.
 */
using System;

namespace Prirarel.Groinbar.Core.DTO.V2019Q2
{
    [Serializable]
    public class AthleteTestHistoryDTO
    {
        public Guid AthleteId { get; set; }

        public Guid TestId { get; set; }

        public Guid TestTypeId { get; set; }

        public Guid TestPositionId { get; set; }

        public DateTime TestDateUTC { get; set; }

        public double InnerLeftMaxForce { get; set; }

        public double InnerRightMaxForce { get; set; }

        public double OuterLeftMaxForce { get; set; }

        public double OuterRightMaxForce { get; set; }

        public int InnerLeftRepetitions { get; set; }

        public int InnerRightRepetitions { get; set; }

        public int OuterLeftRepetitions { get; set; }

        public int OuterRightRepetitions { get; set; }
    }
}
