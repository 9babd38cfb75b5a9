/*
 * Plain data holder for a position, linked by id to the training type it belongs to.
 */
using System;

namespace Prirarel.Groinbar.Core.DTO.V2019Q2
{
    public class TrainingPositionDTO
    {
        public TrainingPositionDTO() { }

        /// <summary>
        /// The type id comes first and the position's own id second, and that second argument
        /// becomes Id.
        /// </summary>
        public TrainingPositionDTO(Guid trainingTypeId, Guid positionId, string name)
        {
            Id = positionId;
            Name = name;
            TrainingTypeId = trainingTypeId;
        }

        public Guid Id { get; set; }

        public string Name { get; set; }

        public Guid TrainingTypeId { get; set; }
    }
}
