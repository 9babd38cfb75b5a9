/*
 * Carries one repetition's force samples, its repetition and exercise identifiers and UTC
 * timestamp; Device is the only member without a validation attribute.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Prirarel.Cloud.Core.DataAnnotations;

namespace Prirarel.Groinbar.Core.DTO.V2019Q2
{
    [Serializable]
    public class AthleteSessionRepetitionForceTraceDTO
    {
        [RequiredNonDefault]
        public Guid RepetitionId { get; set; }

        [RequiredNonDefault]
        public Guid ExerciseId { get; set; }

        /// <summary>
        /// Required rejects a null array, but an empty array of samples still passes.
        /// </summary>
        [Required]
        public ForceDTO[] Forces { get; set; }

        public string Device { get; set; }

        [RequiredNonDefault]
        public DateTime RepetitionDateUTC { get; set; }
    }
}
