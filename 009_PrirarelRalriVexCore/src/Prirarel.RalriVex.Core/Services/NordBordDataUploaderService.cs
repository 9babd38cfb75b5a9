/*
 * Queues NordBord test results and uploads them later through the shared uploader base, under the
 * "nb-test" name. QueueAsync accepts only a NordBord summary and packs it into a NordBordTestData,
 * keyed by team and test, with the force trace, the ids and the UTC time of queueing.
 * UploadItemAsync sends that item's summary first, then its force trace if there is one, and
 * finally, when asked, stores the summary's left and right max forces as the athlete's baseline.
 * The constructor sets both API services before calling RestartUploads.
 */
using Prism.Events;
using System;
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    /// <summary>
    /// Upload queue of NordBord tests: summary, force trace and, when asked, the test's max as the new baseline
    /// </summary>
    public class NordBordDataUploaderService : UploaderServiceBase<NordBordTestData>, IDataUploaderService
    {
        private readonly INordBordApiService nordBordApiService;
        private readonly INordBordService nordBordService;

        public NordBordDataUploaderService(
            AthleteContext athleteContext,
            IAuthenticationService authenticationService,
            IEventAggregator eventAggregator,
            INordBordApiService nordBordApiService,
            INordBordService nordBordService)
            : base("nb-test", athleteContext, authenticationService, eventAggregator)
        {
            this.nordBordApiService = nordBordApiService;
            this.nordBordService = nordBordService;

            // This runs after both services are assigned, so any upload it resumes finds them set.
            this.RestartUploads();
        }

        public async Task<bool> QueueAsync(
            IAthleteTestForceTrace forceTrace, IAthleteTestSummary athleteTestSummary, bool useMaxAsBaseline,
            Guid teamId, Guid athleteId, Guid testId, Guid? testPositionId = null)
        {
            // A summary of any other type is logged and rejected with false, and nothing is
            // queued.
            if (athleteTestSummary is not NordBordAthleteTestSummary summary)
            {
                Serilog.Log.Error("{NordBordDataUploaderService}.QueueAsync: no NordBord test summary", nameof(NordBordDataUploaderService));
                return false;
            }

            // The `as` cast turns a trace of another type into null, and the upload then sends the
            // summary alone.
            return await this.QueueItemAsync(teamId, testId, new NordBordTestData
            {
                ForceTrace = forceTrace as NordBordAthleteTestForceTrace,
                TestSummary = summary,
                TeamId = teamId,
                AthleteId = athleteId,
                TestId = testId,
                TestTypeId = summary.TestTypeId,
                UseMaxAsBaseline = useMaxAsBaseline,
                RecordDateUtc = DateTime.UtcNow
            });
        }

        protected override async Task<bool> UploadItemAsync(TeamRegion teamRegion, NordBordTestData item)
        {
            // A missing athlete or test id is sent as Guid.Empty.
            var athleteId = item.AthleteId ?? Guid.Empty;
            var testId = item.TestId ?? Guid.Empty;

            // The summary must succeed before the trace is tried; the || short-circuit skips the
            // trace when the summary fails, and either failure returns false before any baseline
            // is written.
            if (!await this.nordBordApiService.AddTestSummaryAsync(item.TestSummary, teamRegion, athleteId, testId)
                || (item.ForceTrace != null && !await this.nordBordApiService.AddForceTraceAsync(item.ForceTrace, teamRegion, athleteId, testId)))
            {
                return false;
            }

            // `== true` treats a null flag as false; the baseline call's result does not change
            // the true returned below.
            if (item.UseMaxAsBaseline == true)
            {
                await this.nordBordService.AddTestBaselineAsync(
                    teamRegion, athleteId, item.TestSummary.TestTypeId,
                    new ForceSet(item.TestSummary.LeftMaxForce, item.TestSummary.RightMaxForce));
            }

            return true;
        }
    }
}
