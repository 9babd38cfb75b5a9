using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    /// <summary>
    /// Training sessions of NordBord: the NordBord API (<see cref="INordBordApiService"/>) has no route for them,
    /// so none is queued: <see cref="QueueAsync"/> answers false and the queue stays empty.
    /// </summary>
    public class NordBordTrainingDataUploaderService : BindableBase, ITrainingDataUploaderService
    {
        private UploadStatus currentStatus;

        public UploadStatus CurrentStatus
        {
            get => this.currentStatus;
            set => this.SetProperty(ref this.currentStatus, value);
        }

        public int UploadCount => 0;

        public Task<bool> QueueAsync(
            TrainingSessionSummary summary, IEnumerable<TrainingSessionRepetitionForceTrace> forceTraces, Guid teamId, Guid athleteId, Guid programId)
        {
            Serilog.Log.Warning("{NordBordTrainingDataUploaderService}.QueueAsync: the NordBord API takes no training session ({sessionId})", nameof(NordBordTrainingDataUploaderService), summary?.SessionId);
            return Task.FromResult(false);
        }

        public void RestartUploads()
        {
        }

        public void CancelAllUploads()
        {
        }

        public Task DeletePendingUploads(Guid teamId) => Task.CompletedTask;
    }
}
