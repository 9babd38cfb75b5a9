/*
 * Extends IUploaderService with queueing of one training session summary together with its
 * repetition force traces, tagged with team, athlete and program ids.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    public interface ITrainingDataUploaderService : IUploaderService
    {
        Task<bool> QueueAsync(
            TrainingSessionSummary summary, IEnumerable<TrainingSessionRepetitionForceTrace> forceTraces, Guid teamId, Guid athleteId, Guid programId);
    }
}
