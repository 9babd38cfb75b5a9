/*
 * Declares the remote calls for GroinBar data, each scoped by a TeamRegion. These cover test types
 * and positions, athlete test positions, force traces, summaries, baselines, history, training
 * programs, exercise configs and the latest app version. Writes return Task<bool> and take no
 * CancellationToken, while most reads take one, so through this interface only reads can be
 * cancelled by the caller. The two test-result writes have a flag for the offline service, and the
 * list reads accept an optional ApiResponse.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    public interface IGroinBarApiService
    {
        /// <summary>
        /// Stores an athlete's setup for one test type and position as four separate parts: bar,
        /// paddle, foot (with image) and rotation.
        /// </summary>
        Task<bool> AddAthleteTestPositionAsync(
            TeamRegion teamRegion, Guid athleteId, Guid testTypeId, Guid testPositionId, BarPosition barPosition, PaddlePosition paddlePosition, FootPositionWithImage footPosition, RotationPosition rotationPosition);

        /// <summary>
        /// useOfflineService defaults to false, so a caller must pass true to use the offline
        /// service; AddTestSummaryAsync has the same flag.
        /// </summary>
        Task<bool> AddForceTraceAsync(
            GroinBarAthleteTestForceTrace forceTrace, TeamRegion teamRegion, Guid athleteId, Guid testId, Guid testPositionId, bool useOfflineService = false);

        Task<bool> AddGroinBarTestTypeAsync(TestTypeWithPositionItem testType, TeamRegion teamRegion);

        Task<bool> AddTestBaselineAsync(
            AthleteTestBaseline baseline, TeamRegion teamRegion);

        Task<bool> AddTestPositionAsync(TestPositionItem testPosition, TeamRegion teamRegion);

        Task<bool> AddTestSummaryAsync(
            GroinBarAthleteTestSummary testSummary, TeamRegion teamRegion, Guid athleteId, Guid testId, Guid testPositionId, bool useOfflineService = false);

        Task<bool> AddTrainingProgramAsync(TeamRegion teamRegion, TrainingProgram trainingProgram);

        /// <summary>
        /// Training force traces are keyed by athlete and session id, whereas test traces also need
        /// test and position ids.
        /// </summary>
        Task<bool> AddTrainingRepetitionForceTraceAsync(
            TrainingSessionRepetitionForceTrace forceTrace, TeamRegion teamRegion, Guid athleteId, Guid sessionId);

        Task<bool> AddTrainingSessionSummaryAsync(
            TrainingSessionSummary summary, TeamRegion teamRegion, Guid athleteId);

        Task<AppVersion> GetLatestVersionAsync(TeamRegion teamRegion);

        Task<bool> DeleteGroinBarTestTypeAsync(TestTypeItem testType, TeamRegion teamRegion);

        Task<bool> DeleteTestPositionAsync(Guid testPositionId, Guid testTypeId, TeamRegion teamRegion);

        Task<bool> DeleteTrainingProgramAsync(TeamRegion teamRegion, Guid programId);

        /// <summary>
        /// Returns a GroinBarDevicePosition for the same athlete, test type and test position key
        /// that AddAthleteTestPositionAsync takes.
        /// </summary>
        Task<GroinBarDevicePosition> GetAthleteTestPositionAsync(
            TeamRegion teamRegion, Guid athleteId, Guid testTypeId, Guid testPositionId, CancellationToken cancellationToken);

        Task<GroinBarAthleteTestForceTrace> GetForceTraceAsync(
            TeamRegion teamRegion, Guid athleteId, Guid testId, CancellationToken cancellationToken);

        Task<IList<TestPositionItem>> GetGroinBarTestPositionsAsync(
            TeamRegion teamRegion, Guid testTypeId, CancellationToken cancellationToken, ApiResponse apiResponse = null);

        Task<IList<TestTypeWithPositionItem>> GetGroinBarTestTypesAsync(
            TeamRegion teamRegion, CancellationToken cancellationToken, ApiResponse apiResponse = null);

        /// <summary>
        /// Marked Obsolete, so every use draws a warning. GetTestBaselineAsync returns one baseline
        /// for a specific test position instead of a list for the whole test type.
        /// </summary>
        [Obsolete]
        Task<IList<AthleteTestBaseline>> GetTestBaselinesAsync(
            TeamRegion teamRegion, Guid athleteId, Guid testTypeId, CancellationToken cancellationToken);

        Task<AthleteTestBaseline> GetTestBaselineAsync(
            TeamRegion teamRegion, Guid athleteId, Guid testTypeId, Guid testPositionId, CancellationToken cancellationToken);

        /// <summary>
        /// When the caller gives no limit, it defaults to 10, which bounds how many history entries
        /// are requested.
        /// </summary>
        Task<IList<GroinBarAthleteTestHistory>> GetTestHistoryAsync(
            TeamRegion teamRegion, Guid athleteId, Guid testTypeId, Guid testPositionId, CancellationToken cancellationToken, int limit = 10);

        Task<GroinBarAthleteTestSummary> GetTestSummaryAsync(
            TeamRegion teamRegion, Guid athleteId, Guid testId, CancellationToken cancellationToken);

        /// <summary>
        /// Needs an IGroinBarExerciseConfigFinder as well as the region, so a finder must be
        /// obtained first, for example from IGroinBarExerciseConfigService.GetExerciseConfigFinder.
        /// </summary>
        Task<IList<TrainingProgram>> GetTrainingProgramsAsync(
            TeamRegion teamRegion, CancellationToken cancellationToken, IGroinBarExerciseConfigFinder exerciseConfigFinder, ApiResponse apiResponse = null);

        Task<ExerciseConfigs> GetGroinBarExerciseConfigsAsync(TeamRegion teamRegion);

        /// <summary>
        /// Returns only an int version for the exercise configs, separate from the full
        /// ExerciseConfigs that GetGroinBarExerciseConfigsAsync returns.
        /// </summary>
        Task<int> GetGroinBarExerciseConfigsVersionAsync(TeamRegion teamRegion);
    }
}
