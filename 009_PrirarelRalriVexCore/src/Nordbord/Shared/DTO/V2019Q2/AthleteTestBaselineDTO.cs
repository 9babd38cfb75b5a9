/*
 * Data carrier for an athlete's baseline left and right force on one test type, with its UTC added
 * time.
 */
using System;

namespace Prirarel.Nordbord.Core.DTO.V2019Q2
{
    public class AthleteTestBaselineDTO
    {
        public Guid AthleteId { get; set; }

        public Guid TestTypeId { get; set; }

        public DateTime AddedDateUTC { get; set; }

        public double LeftForce { get; set; }

        public double RightForce { get; set; }
    }
}
