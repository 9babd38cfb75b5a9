/*
 * Serializable knee position an athlete uses for a test type.
 */
using System;

namespace Prirarel.Nordbord.Core.DTO.V2019Q2
{
    [Serializable]
    public class AthleteTestPositionDTO
    {
        public Guid AthleteId { get; set; }

        public Guid TestTypeId { get; set; }

        public int KneePosition { get; set; }
    }
}
