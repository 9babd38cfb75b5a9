/*
 * Contract for obtaining an IGroinBarExerciseConfigFinder for a region; forceDownload is false
 * unless the caller passes true.
 */
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    public interface IGroinBarExerciseConfigService
    {
        Task<IGroinBarExerciseConfigFinder> GetExerciseConfigFinder(TeamRegion teamRegion, bool forceDownload = false);
    }
}
