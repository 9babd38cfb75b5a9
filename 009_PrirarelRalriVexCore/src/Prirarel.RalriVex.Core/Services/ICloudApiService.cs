/*
 * Feature flags per region; single-flag lookups return bool?, so null is distinct from false.
 */
using System.Threading.Tasks;

namespace Prirarel.RalriVex.Core.Services
{
    public interface ICloudApiService
    {
        Task<string[]> GetFeatureFlagsAsync(string regionCode);
        Task<bool?> GetFeatureFlagAsync(string regionCode, string feature);
        Task<bool?> GetChangedFeatureFlagAsync(string regionCode, string feature);
    }
}
