/*
 * Queues training sessions under the "gb-session" name and uploads them through the groin bar API.
 * QueueAsync keys each item by team and session id and copies the repetition traces into a list at
 * queue time. UploadItemAsync sends the session summary, then each repetition trace in list order,
 * and stops with false at the first failure. The constructor assigns the API service before
 * calling RestartUploads.
 */
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    /// <summary>
    /// Upload queue of ForceFrame training sessions: the session summary, then each repetition's force trace
    /// </summary>
    public class TrainingDataUploaderService : UploaderServiceBase<TrainingDataUploaderService.TrainingSessionData>, ITrainingDataUploaderService
    {
        private readonly IGroinBarApiService groinBarApiService;

        public TrainingDataUploaderService(
            AthleteContext athleteContext,
            IAuthenticationService authenticationService,
            IEventAggregator eventAggregator,
            IGroinBarApiService groinBarApiService)
            : base("gb-session", athleteContext, authenticationService, eventAggregator)
        {
            // This is assigned before RestartUploads below, so resumed uploads can use it.
            this.groinBarApiService = groinBarApiService;

            this.RestartUploads();
        }

        public async Task<bool> QueueAsync(
            TrainingSessionSummary summary, IEnumerable<TrainingSessionRepetitionForceTrace> forceTraces, Guid teamId, Guid athleteId, Guid programId)
        {
            // The session id is logged as null when no summary is given.
            Serilog.Log.Information("{TrainingDataUploaderService}.QueueAsync: session {sessionId} of program {programId}", nameof(TrainingDataUploaderService), summary?.SessionId, programId);

            // A null summary gives the key Guid.Empty and a null item. A null trace sequence
            // becomes an empty list, and ToList copies the traces, so later changes to the
            // caller's sequence do not reach the queue.
            return await this.QueueItemAsync(teamId, summary?.SessionId ?? Guid.Empty, summary == null ? null : new TrainingSessionData
            {
                Summary = summary,
                ForceTraces = forceTraces?.ToList() ?? new List<TrainingSessionRepetitionForceTrace>(),
                AthleteId = athleteId
            });
        }

        protected override async Task<bool> UploadItemAsync(TeamRegion teamRegion, TrainingSessionData item)
        {
            // If the summary fails, no trace is sent.
            if (!await this.groinBarApiService.AddTrainingSessionSummaryAsync(item.Summary, teamRegion, item.AthleteId))
            {
                return false;
            }

            // Traces go one at a time in list order. A failure returns false at once, so later
            // traces are not tried, while earlier ones have already been sent.
            foreach (var forceTrace in item.ForceTraces)
            {
                if (!await this.groinBarApiService.AddTrainingRepetitionForceTraceAsync(forceTrace, teamRegion, item.AthleteId, item.Summary.SessionId))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A queued session
        /// </summary>
        public class TrainingSessionData
        {
            /// <summary>
            /// Its SessionId ties every repetition trace upload to this session.
            /// </summary>
            public TrainingSessionSummary Summary { get; set; }

            /// <summary>
            /// Never null when built by QueueAsync; it may be empty.
            /// </summary>
            public List<TrainingSessionRepetitionForceTrace> ForceTraces { get; set; }

            public Guid AthleteId { get; set; }
        }
    }
}
