/*
 * Stores the setup an athlete uses for one test type and test position. Bar height and rotation
 * are ints, and paddle and foot positions are enums rather than the strings of the V2019Q2 type.
 */
using System;

using Prirarel.Cloud.Core.DataAnnotations;

namespace Prirarel.Groinbar.Core.DTO.V2020Q2
{
    public class AthleteTestPositionDTO
    {
        public AthleteTestPositionDTO()
        {
        }

        /// <summary>
        /// barRotation sits between barHeight and paddlePosition, so calls written against the
        /// V2019Q2 constructor need the extra argument.
        /// </summary>
        public AthleteTestPositionDTO(Guid athleteId, Guid testTypeId, Guid testPositionId, int barHeight, int barRotation, PaddlePosition paddlePosition, FootPosition footPosition)
        {
            AthleteId = athleteId;
            TestTypeId = testTypeId;
            TestPositionId = testPositionId;
            BarHeight = barHeight;
            BarRotation = barRotation;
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
        /// Only the three ids carry a validation attribute, so the setup values may stay at their
        /// defaults of 0 or the enum's zero value.
        /// </summary>
        public int BarHeight { get; set; }

        public int BarRotation { get; set; }

        public PaddlePosition PaddlePosition { get; set; }

        public FootPosition FootPosition { get; set; }
    }
}
