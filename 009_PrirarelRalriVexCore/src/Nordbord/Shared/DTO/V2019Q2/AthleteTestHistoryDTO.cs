/*
 * Serializable test history row: athlete, test and test type ids, UTC test date, and left and
 * right maximum force.
 */
using System;

namespace Prirarel.Nordbord.Core.DTO.V2019Q2
{
    [Serializable]
    public class AthleteTestHistoryDTO
    {
        public Guid AthleteId { get; set; }

        public Guid TestId { get; set; }

        public Guid TestTypeId { get; set; }

        public DateTime TestDateUTC { get; set; }

        public double LeftMaxForce { get; set; }

        public double RightMaxForce { get; set; }
    }
}
