/*
 * Higher-level GroinBar contract that pairs downloads with cache reads. For test types, training
 * programs, baselines and athlete test positions, a Download method and a RetrieveFromCache method
 * take the same arguments and return the same type. Adds, deletes and uploads report success as
 * Task<bool>. Test types can also be saved to the cache directly, and an offline test summary can
 * be set for a specific athlete, test type and position.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    public interface IGroinBarService
    {
        Task<bool> AddTestBaselineAsync(TeamRegion teamRegion, AthleteTestBaseline baseline);

        /// <summary>
        /// Takes the parent TestTypeItem alongside the position, whereas the api-level
        /// AddTestPositionAsync takes only the TestPositionItem.
        /// </summary>
        Task<bool> AddTestPositionAsync(
            TeamRegion teamRegion, TestTypeItem testType, TestPositionItem testPosition);

        Task<bool> AddTestTypeAsync(
            TeamRegion teamRegion, TestTypeWithPositionItem testType);

        Task<bool> DeleteTestPositionAsync(TeamRegion teamRegion, TestTypeItem testType, TestPositionItem testPosition);

        Task<bool> DeleteTestTypeAsync(TeamRegion teamRegion, TestTypeWithPositionItem testType);

        Task<bool> DeleteTrainingProgramAsync(TeamRegion teamRegion, Guid programId);

        Task<GroinBarDevicePosition> DownloadAthleteTestPositionAsync(TeamRegion teamRegion, Guid athleteId, Guid testTypeId, Guid testPositionId);
        
        Task<AthleteTestBaseline> DownloadTestBaselineAsync(
            TeamRegion teamRegion, Guid athleteId, Guid testTypeId, Guid testPositionId);

        Task<IList<TestTypeWithPositionItem>> DownloadTestTypesAsync(TeamRegion teamRegion);

        Task<IList<TrainingProgram>> DownloadTrainingProgramsAsync(TeamRegion teamRegion);

        Task<GroinBarDevicePosition> RetrieveAthleteTestPositionFromCache(TeamRegion teamRegion, Guid athleteId, Guid testTypeId, Guid testPositionId);

        Task<AthleteTestBaseline> RetrieveTestBaselineFromCache(TeamRegion teamRegion, Guid athleteId, Guid testTypeId, Guid testPositionId);

        Task<IList<TestTypeWithPositionItem>> RetrieveTestTypesFromCache(TeamRegion teamRegion);

        Task<IList<TrainingProgram>> RetrieveTrainingProgramsFromCache(TeamRegion teamRegion);

        Task<bool> SaveTestTypesToCache(TeamRegion teamRegion, IEnumerable<TestTypeWithPositionItem> testTypes);

        /// <summary>
        /// The athlete id is passed separately from the GroinBarDevicePosition object.
        /// </summary>
        Task<bool> UploadAthleteTestPosition(TeamRegion teamRegion, Guid athleteId, GroinBarDevicePosition position);
        /// <summary>
        /// queueOffline is true unless the caller passes false.
        /// </summary>
        Task<bool> UploadTrainingProgramAsync(TeamRegion teamRegion, TrainingProgram trainingProgram, bool queueOffline = true);

        /// <summary>
        /// Unlike the api-level GetTestHistoryAsync, this overload has no limit parameter.
        /// </summary>
        Task<IList<GroinBarAthleteTestHistory>> GetTestHistoryAsync(
            TeamRegion teamRegion, Guid athleteId, Guid testTypeId, Guid testPositionId, CancellationToken cancellationToken);

        /// <summary>
        /// Needs the test type and position ids as well as the test id, whereas
        /// IGroinBarApiService.GetTestSummaryAsync needs only the athlete and test ids.
        /// </summary>
        Task<GroinBarAthleteTestSummary> GetTestSummaryAsync(
            TeamRegion teamRegion, Guid athleteId, Guid testTypeId, Guid testPositionId, Guid testId, CancellationToken cancellationToken);

        /// <summary>
        /// Returns a plain Task with no success flag, unlike the other writes in this contract.
        /// </summary>
        Task SetOfflineTestSummaryAsync(TeamRegion teamRegion, Guid athleteId, Guid testTypeId, Guid testPositionId, GroinBarAthleteTestSummary summary);
    }
}
