/*
 * Identifies one session, with its team and athlete, by Guid; each of the three Guids is marked
 * RequiredNonDefault.
 */
using System;
using Prirarel.Cloud.Core.DataAnnotations;


namespace Prirarel.Groinbar.Core.DTO.V2019Q2
{
    public class DeleteSessionDTO
    {
        [RequiredNonDefault]
        public Guid SessionId { get; set; }

        [RequiredNonDefault]
        public Guid TeamId { get; set; }

        [RequiredNonDefault]
        public Guid AthleteId { get; set; }
    }
}
