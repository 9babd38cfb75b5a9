/*
 * Declares the remote calls for NordBord data, each scoped by a TeamRegion. These cover test
 * types, baselines stored as a ForceSet, a knee position per athlete and test type, force traces,
 * summaries, history and the latest app version. Test types can be added or deleted one at a time
 * or as a sequence through overloads. Writes return Task<bool>, and every read except
 * GetLatestVersionAsync takes a CancellationToken.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    public interface INordBordApiService
    {
        /// <summary>
        /// Has the same opt-in useOfflineService flag as AddTestSummaryAsync; unlike GroinBar
        /// traces, it needs no test position id.
        /// </summary>
        Task<bool> AddForceTraceAsync(
            NordBordAthleteTestForceTrace forceTrace, TeamRegion teamRegion, Guid athleteId, Guid testId, bool useOfflineService = false);

        Task<bool> AddNordBordTestTypeAsync(TestTypeItem testType, TeamRegion teamRegion);

        Task<bool> AddNordBordTestTypeAsync(IEnumerable<TestTypeItem> testTypes, TeamRegion teamRegion);

        /// <summary>
        /// Baselines are keyed by athlete and test type only, with no position id.
        /// </summary>
        Task<bool> AddTestBaselineAsync(ForceSet forceSet, TeamRegion teamRegion, Guid athleteId, Guid testTypeId);

        /// <summary>
        /// The position is written as a single int kneePosition, but GetTestPositionAsync reads it
        /// back as a NordBordDevicePosition.
        /// </summary>
        Task<bool> AddTestPositionAsync(TeamRegion teamRegion, Guid athleteId, Guid testTypeId, int kneePosition);

        Task<bool> AddTestSummaryAsync(
            NordBordAthleteTestSummary testSummary, TeamRegion teamRegion, Guid athleteId, Guid testId, bool useOfflineService = false);

        Task<AppVersion> GetLatestVersionAsync(TeamRegion teamRegion);

        Task<bool> DeleteNordBordTestTypeAsync(TestTypeItem testType, TeamRegion teamRegion);

        Task<bool> DeleteNordBordTestTypeAsync(IEnumerable<TestTypeItem> testTypes, TeamRegion teamRegion);

        Task<NordBordAthleteTestForceTrace> GetForceTraceAsync(
            TeamRegion teamRegion, Guid athleteId, Guid testId, CancellationToken cancellationToken);

        Task<IEnumerable<TestTypeItem>> GetNordBordTestTypesAsync(
            TeamRegion teamRegion, CancellationToken cancellationToken);

        Task<ForceSet> GetTestBaselineAsync(
            TeamRegion teamRegion, Guid athleteId, Guid testTypeId, CancellationToken cancellationToken);

        /// <summary>
        /// When omitted, limit defaults to 10 history entries.
        /// </summary>
        Task<IList<NordBordAthleteTestHistory>> GetTestHistoryAsync(
            TeamRegion teamRegion, Guid athleteId, Guid testTypeId, CancellationToken cancellationToken, int limit = 10);

        Task<NordBordDevicePosition> GetTestPositionAsync(
            TeamRegion teamRegion, Guid athleteId, Guid testTypeId, CancellationToken cancellationToken);

        Task<NordBordAthleteTestSummary> GetTestSummaryAsync(
            TeamRegion teamRegion, Guid athleteId, Guid testId, CancellationToken cancellationToken);
    }
}
