/*
 * Contract for saving a support file for a given user and returning a string, awaited as a task.
 */
using System.Threading.Tasks;

namespace Prirarel.RalriVex.Core.Services
{
    public interface ISupportService
    {
        Task<string> SaveSupportFileAsync(string user);
    }
}
