/*
 * Uploads ForceFrame tests through the queue of UploaderServiceBase, under the key "gb-test".
 * QueueAsync checks the summary type and stores the summary as the offline summary when the test
 * belongs to the selected team. It then queues a GroinBarTestData record. The base class hands
 * each queued item, with its team region, to UploadItemAsync. That method uploads the summary,
 * then the force trace, then an optional baseline built from the summary's four maximum forces.
 */
using Prism.Events;
using System;
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    /// <summary>
    /// Upload queue of ForceFrame tests: summary, force trace and, when asked, the test's max as the new baseline;
    /// a queued test's summary is shown (as the offline summary) until it is uploaded
    /// </summary>
    public class GroinBarDataUploaderService : UploaderServiceBase<GroinBarTestData>, IDataUploaderService
    {
        private readonly IGroinBarApiService groinBarApiService;
        private readonly IGroinBarService groinBarService;

        public GroinBarDataUploaderService(
            AthleteContext athleteContext,
            IAuthenticationService authenticationService,
            IEventAggregator eventAggregator,
            IGroinBarApiService groinBarApiService,
            IGroinBarService groinBarService)
            : base("gb-test", athleteContext, authenticationService, eventAggregator)
        {
            this.groinBarApiService = groinBarApiService;
            this.groinBarService = groinBarService;

            // This runs after both services are assigned, because uploads restarted from the queue
            // call UploadItemAsync, which uses them.
            this.RestartUploads();
        }

        public async Task<bool> QueueAsync(
            IAthleteTestForceTrace forceTrace, IAthleteTestSummary athleteTestSummary, bool useMaxAsBaseline,
            Guid teamId, Guid athleteId, Guid testId, Guid? testPositionId = null)
        {
            // A summary of any other type is logged and false is returned. Nothing is stored or
            // queued.
            if (athleteTestSummary is not GroinBarAthleteTestSummary summary)
            {
                Serilog.Log.Error("{GroinBarDataUploaderService}.QueueAsync: no ForceFrame test summary", nameof(GroinBarDataUploaderService));
                return false;
            }

            // An explicit position overrides the one in the summary. The chosen value is used for
            // the offline summary and stored in the queued record.
            var positionId = testPositionId ?? summary.TestPositionId;
            // The offline summary is written under the selected team's region, so tests for other
            // teams are only queued.
            if (teamId == this.AthleteContext.SelectedTeamId)
            {
                await this.groinBarService.SetOfflineTestSummaryAsync(this.AthleteContext.SelectedTeamRegion, athleteId, summary.TestTypeId, positionId, summary);
            }

            return await this.QueueItemAsync(teamId, testId, new GroinBarTestData
            {
                ForceTrace = forceTrace as GroinBarAthleteTestForceTrace,
                TestSummary = summary,
                TeamId = teamId,
                AthleteId = athleteId,
                TestId = testId,
                TestTypeId = summary.TestTypeId,
                TestPositionId = positionId,
                UseMaxAsBaseline = useMaxAsBaseline,
                RecordDateUtc = DateTime.UtcNow
            });
        }

        protected override async Task<bool> UploadItemAsync(TeamRegion teamRegion, GroinBarTestData item)
        {
            // Missing ids in the stored record are sent as Guid.Empty.
            var athleteId = item.AthleteId ?? Guid.Empty;
            var testId = item.TestId ?? Guid.Empty;
            var positionId = item.TestPositionId ?? Guid.Empty;
            var summary = item.TestSummary;

            // The trace is only sent after the summary succeeds. If the trace fails, false is
            // returned even though the summary is already uploaded.
            if (!await this.groinBarApiService.AddTestSummaryAsync(summary, teamRegion, athleteId, testId, positionId)
                || (item.ForceTrace != null && !await this.groinBarApiService.AddForceTraceAsync(item.ForceTrace, teamRegion, athleteId, testId, positionId)))
            {
                return false;
            }

            // UseMaxAsBaseline is nullable, so a missing value counts as false.
            if (item.UseMaxAsBaseline == true)
            {
                // The baseline call's outcome is not checked, so a failed baseline does not fail
                // the item.
                await this.groinBarService.AddTestBaselineAsync(teamRegion, new AthleteTestBaseline
                {
                    AddedDateUTC = DateTime.UtcNow,
                    AthleteId = athleteId,
                    InnerLeftForce = summary.InnerLeftMaxForce,
                    InnerRightForce = summary.InnerRightMaxForce,
                    OuterLeftForce = summary.OuterLeftMaxForce,
                    OuterRightForce = summary.OuterRightMaxForce,
                    TestTypeId = summary.TestTypeId,
                    TestPositionId = positionId
                });
            }

            return true;
        }
    }
}
