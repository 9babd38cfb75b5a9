/*
 * Contract for authority identity settings and per-region API configuration;
 * SetupAuthorityEndpoints takes the token and user-info endpoints, and regions are looked up by a
 * string code.
 */
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    public interface IApiConfigurationService
    {
        string ClientId { get; }
        string Scopes { get; }
        string AuthorityUri { get; }
        string AuthorityTokenEndpoint { get; }
        string AuthorityUserInfoEndpoint { get; }

        void SetupAuthorityEndpoints(string tokenEndpoint, string userInfoEndpoint);
        Task SetupApiConfigAsync();
        Task<ApiRegionConfig[]> GetConfigForAllRegionsAsync();
        Task<ApiRegionConfig> GetConfigForRegionAsync(string regionCode);
    }
}
