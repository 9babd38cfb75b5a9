/*
 * Contract for downloading from a source URI into a destination file path, awaited as a Task.
 */
using System.Threading.Tasks;

namespace Prirarel.RalriVex.Core.Services
{
    public interface IFileDownloadService
    {
        Task DownloadFile(string sourceUri, string destFilePath);
    }
}
