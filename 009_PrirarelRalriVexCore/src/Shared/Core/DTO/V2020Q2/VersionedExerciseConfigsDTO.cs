/*
 * Pairs a Version marked RequiredNonDefault with a required ExerciseConfigDTO array; Required
 * rejects null but accepts an empty array.
 */
using Prirarel.Cloud.Core.DataAnnotations;
using System.ComponentModel.DataAnnotations;


namespace Prirarel.Groinbar.Core.DTO.V2020Q2
{
    public class VersionedExerciseConfigsDTO
    {
        [RequiredNonDefault]
        public int Version { get; set; }

        [Required]
        public ExerciseConfigDTO[] Configs { get; set; }
    }
}
