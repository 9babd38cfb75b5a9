/*
 * Contract for queueing a training program for a team, or unqueueing it; unqueueing needs only the
 * program's id.
 */
using System;
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    public interface ITrainingProgramUploaderService
    {
        Task<bool> QueueTrainingProgram(
            Guid teamId, TrainingProgram trainingProgram);

        Task<bool> UnqueueTrainingProgram(Guid teamId, Guid trainingProgramId);
    }
}
