/*
 * Contract for looking up ExerciseConfig entries, either directly by test type and position ids or
 * step by step. The steps go from joints, to the movements for a joint, to the positions for a
 * joint and movement, to the lateralities for all three, and finally to the single config for the
 * full combination.
 */
using System.Collections.Generic;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Services
{
    public interface IGroinBarExerciseConfigFinder
    {
        IReadOnlyCollection<ExerciseConfig> FindExerciseConfigs(System.Guid testTypeId, System.Guid testPositionId);

        /// <summary>
        /// Narrows FindExerciseConfigs to one entry by adding movement and laterality to the two
        /// ids.
        /// </summary>
        ExerciseConfig FindExerciseConfig(System.Guid testTypeId, System.Guid testPositionId, Movement movement, Laterality laterality);

        ExercisePosition FindPosition(System.Guid testPositionId);

        IReadOnlyCollection<Joint> FindJoints(bool filterDynoCustom);

        IReadOnlyCollection<Movement> FindMovements(Joint joint);

        IReadOnlyCollection<ExercisePosition> FindPositions(Joint joint, Movement movement);

        IReadOnlyCollection<Laterality> FindLateralities(Joint joint, Movement movement, ExercisePosition position);

        ExerciseConfig FindExerciseConfig(Joint joint, Movement movement, ExercisePosition position, Laterality laterality);
    }
}
