/*
 * Holds an athlete's baseline force for one test type and position, one double for each
 * inner/outer and left/right pair, plus when it was added.
 */
using System;

namespace Prirarel.Groinbar.Core.DTO.V2019Q2
{
    public class AthleteTestBaselineDTO
    {
        public Guid AthleteId { get; set; }

        public Guid TestTypeId { get; set; }

        public Guid TestPositionId { get; set; }

        public DateTime AddedDateUTC { get; set; }

        public double InnerLeftForce { get; set; }

        public double InnerRightForce { get; set; }

        public double OuterLeftForce { get; set; }

        public double OuterRightForce { get; set; }
    }
}
