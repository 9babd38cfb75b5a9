/*
 * Contract for queueing raw HTTP requests, each given as a method, a URI and string content, and
 * for starting or cancelling their upload.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace Prirarel.RalriVex.Core.Services
{
    public interface IOfflineService
    {
        void CancelUpload();

        void StartUpload();

        Task QueueAsync(HttpMethod httpMethod, string requestUri, string content);
    }
}
