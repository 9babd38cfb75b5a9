/*
 * NordBord counterpart of the higher-level service. For test types, training programs, baselines
 * and athlete test positions, a Download method and a RetrieveFromCache method take matching
 * arguments and return the same type. Adds, deletes and the training program upload report success
 * as Task<bool>.
 */
namespace Prirarel.RalriVex.Core.Services
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Prirarel.RalriVex.Core.Models;

    public interface INordBordService
    {
        /// <summary>
        /// Takes the baseline ForceSet last, after the keys, whereas
        /// INordBordApiService.AddTestBaselineAsync takes it first.
        /// </summary>
        Task<bool> AddTestBaselineAsync(TeamRegion teamRegion, Guid athleteId, Guid testTypeId, ForceSet baseline);

        Task<bool> AddTestTypeAsync(TeamRegion teamRegion, TestTypeItem testType);

        Task<bool> DeleteTestTypeAsync(TeamRegion teamRegion, TestTypeItem testType);

        Task<bool> DeleteTrainingProgramAsync(TeamRegion teamRegion, Guid programId);

        /// <summary>
        /// Positions here are keyed by athlete and test type only, with no position id.
        /// </summary>
        Task<NordBordDevicePosition> DownloadAthleteTestPositionAsync(
            TeamRegion teamRegion, Guid athleteId, Guid testTypeId);

        Task<ForceSet> DownloadTestBaselineAsync(TeamRegion teamRegion, Guid athleteId, Guid testTypeId);

        Task<IEnumerable<TestTypeItem>> DownloadTestTypesAsync(TeamRegion teamRegion);

        Task<IEnumerable<TrainingProgram>> DownloadTrainingProgramsAsync(TeamRegion teamRegion);

        Task<NordBordDevicePosition> RetrieveAthleteTestPositionFromCache(
            TeamRegion teamRegion, Guid athleteId, Guid testTypeId);

        Task<ForceSet> RetrieveTestBaselineFromCache(TeamRegion teamRegion, Guid athleteId, Guid testTypeId);

        Task<IEnumerable<TestTypeItem>> RetrieveTestTypesFromCache(TeamRegion teamRegion);

        Task<IEnumerable<TrainingProgram>> RetrieveTrainingProgramsFromCache(TeamRegion teamRegion);

        Task<bool> UploadTrainingProgramAsync(TeamRegion teamRegion, TrainingProgram trainingProgram);
    }
}
