/*
 * Serializable force samples of one athlete test; Required marks every member but Device and Notes
 * as mandatory for data-annotation validation.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Prirarel.Nordbord.Core.DTO.V2019Q2
{
    [Serializable]
    public class AthleteTestForceTraceDTO
    {
        [Required]
        public Guid AthleteId { get; set; }

        [Required]
        public Guid TestId { get; set; }

        [Required]
        public Guid TestTypeId { get; set; }

        [Required]
        public ForceDTO[] Forces { get; set; }

        public string Device { get; set; }

        [Required]
        public DateTime TestDateUTC { get; set; }

        public string Notes { get; set; }
    }
}
