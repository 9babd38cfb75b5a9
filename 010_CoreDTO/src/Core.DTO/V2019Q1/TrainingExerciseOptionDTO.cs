/*
 * Describes a selectable training exercise by joint, movement, position and side, linked by id to
 * a test type and test position.
 */
using System;
using Prirarel.Groinbar.Core.DTO.V2019Q2;

namespace Prirarel.Groinbar.Core.DTO.V2020Q1
{
    public class TrainingExerciseOptionDTO
    {
        public Guid Id { get; set; }

        public Joint Joint { get; set; }

        public Movement Movement { get; set; }

        public Position Position { get; set; }

        public Laterality Laterality { get; set; }

        public Guid TestTypeId { get; set; }

        public Guid TestPositionId { get; set; }
    }
}
