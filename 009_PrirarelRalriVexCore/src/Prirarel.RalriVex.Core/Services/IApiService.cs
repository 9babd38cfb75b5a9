/*
 * Contract for API calls addressed by request URI: delete, get, post, and post-with-response
 * variants, each of which can be aimed at a region by code. Boolean results report success, the
 * Try methods return an ApiResponse, and the generic methods return the typed result.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    public interface IApiService
    {
        /// <summary>
        /// Because of [CallerMemberName], the compiler fills callingMethod with the calling
        /// member's name when the argument is left out.
        /// </summary>
        Task<bool> DeleteAsync(string requestUri, bool useOfflineService = true, [CallerMemberName] string callingMethod = null, string regionCode = null);
        Task<ApiResponse> TryGetResultAsync(string requestUri, [CallerMemberName] string callingMethod = null, string regionCode = null);
        Task<T> GetAsync<T>(string requestUri, ApiResponse apiResponse = null, [CallerMemberName] string callingMethod = null, string regionCode = null, string responseMessage = null);
        /// <summary>
        /// This GetAsync overload differs only by taking a CancellationToken before the optional
        /// arguments.
        /// </summary>
        Task<T> GetAsync<T>(string requestUri, System.Threading.CancellationToken cancellationToken, ApiResponse apiResponse = null, [CallerMemberName] string callingMethod = null, string regionCode = null, string responseMessage = null);
        Task<bool> PostAsync<T>(string requestUri, T dto, bool useOfflineService = true, [CallerMemberName] string callingMethod = null, string regionCode = null);
        Task<bool> PostContentAsync(string requestUri, string content, [CallerMemberName] string callingMethod = null, string regionCode = null);
        Task<TResult> PostAndGetResponseAsync<TRequest, TResult>(string requestUri, TRequest dto, bool ignoreError, [CallerMemberName] string callingMethod = null, string regionCode = null);
        Task<ApiResponse> TryPostResultAsync<T>(string requestUri, T dto, bool useOfflineService = true, [CallerMemberName] string callingMethod = null, string regionCode = null);
    }
}
