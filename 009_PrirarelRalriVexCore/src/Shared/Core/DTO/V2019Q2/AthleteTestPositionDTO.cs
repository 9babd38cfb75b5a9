/*
 * Describes an athlete's bar height and paddle and foot settings for one test type and position,
 * with both positions held as free strings.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Prirarel.Cloud.Core.DataAnnotations;


namespace Prirarel.Groinbar.Core.DTO.V2019Q2
{
    public class AthleteTestPositionDTO
    {
        /// <summary>
        /// Leaves the Guids empty and the strings null until they are set.
        /// </summary>
        public AthleteTestPositionDTO() { }

        public AthleteTestPositionDTO(Guid athleteId, Guid testTypeId, Guid testPositionId, int barHeight, string paddlePosition, string footPosition)
        {
            AthleteId = athleteId;
            TestTypeId = testTypeId;
            TestPositionId = testPositionId;
            BarHeight = barHeight;
            PaddlePosition = paddlePosition;
            FootPosition = footPosition;
        }

        [RequiredNonDefault]
        public Guid AthleteId { get; set; }

        [RequiredNonDefault]
        public Guid TestTypeId { get; set; }

        [RequiredNonDefault]
        public Guid TestPositionId { get; set; }

        /// <summary>
        /// Required rejects null, empty or whitespace strings, but on an int it never fails, so a
        /// BarHeight of 0 passes.
        /// </summary>
        [Required]
        public int BarHeight { get; set; }

        [Required]
        public string PaddlePosition { get; set; }

        [Required]
        public string FootPosition { get; set; }
    }
}
