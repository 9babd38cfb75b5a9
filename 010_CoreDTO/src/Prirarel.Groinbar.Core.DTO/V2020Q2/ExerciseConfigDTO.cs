/*
 * Describes how one exercise is set up: its joint, movement, position and laterality, the test
 * type and test position it maps to, and its display text and video references. For each of the
 * four setup values (bar height, bar rotation, paddle position and foot position) it says whether
 * the value is shown, whether it is required, and what its default is. VersionedExerciseConfigsDTO
 * wraps an array of these configs under a version number.
 */
using System;
using System.ComponentModel.DataAnnotations;

using Prirarel.Cloud.Core.DataAnnotations;
using Prirarel.Groinbar.Core.DTO.V2019Q2;

namespace Prirarel.Groinbar.Core.DTO.V2020Q2
{
    [Serializable]
    public class ExerciseConfigDTO
    {
        [RequiredNonDefault]
        public Joint Joint { get; set; }
        [RequiredNonDefault]
        public Movement Movement { get; set; }
        [RequiredNonDefault]
        public Position Position { get; set; }
        [RequiredNonDefault]
        public Laterality Laterality { get; set; }
        [RequiredNonDefault]
        public Guid TestTypeId { get; set; }
        [RequiredNonDefault]
        public Guid TestPositionId { get; set; }

        /// <summary>
        /// The text and video fields carry no validation attribute and may be null.
        /// </summary>
        public string Name { get; set; }
        public string Instructions { get; set; }
        public string StreamingLocator { get; set; }
        public string VideoThumbnail { get; set; }

        /// <summary>
        /// Required cannot reject a bool, so false passes, and each Visible and Required flag below
        /// is a plain on or off setting.
        /// </summary>
        [Required]
        public bool BarHeightVisible { get; set; }

        [Required]
        public bool BarHeightRequired { get; set; }

        public int BarHeightDefaultValue { get; set; }

        [Required]
        public bool BarRotationVisible { get; set; }

        [Required]
        public bool BarRotationRequired { get; set; }

        public int BarRotationDefaultValue { get; set; }

        [Required]
        public bool PaddlePositionVisible { get; set; }

        [Required]
        public bool PaddlePositionRequired { get; set; }

        public PaddlePosition PaddlePositionDefaultValue { get; set; }

        [Required]
        public bool FootPositionVisible { get; set; }

        [Required]
        public bool FootPositionRequired { get; set; }

        public FootPosition FootPositionDefaultValue { get; set; }
    }

    public class VersionedExerciseConfigsDTO
    {
        [RequiredNonDefault]
        public int Version { get; set; }

        [Required]
        public ExerciseConfigDTO[] Configs { get; set; }
    }
}
