/*
 * Extends IUploaderService with a queueing call that takes a test's force trace and summary along
 * with team, athlete and test ids. The testPositionId parameter is optional and defaults to null.
 */
using System;
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    public interface IDataUploaderService : IUploaderService
    {
        Task<bool> QueueAsync(
            IAthleteTestForceTrace forceTrace, IAthleteTestSummary athleteTestSummary, bool useMaxAsBaseline,
            Guid teamId, Guid athleteId, Guid testId, Guid? testPositionId = null);
    }
}
