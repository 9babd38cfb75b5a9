/*
 * Holds the online state as a nullable bool, so callers must handle null as well as true and
 * false.
 */
namespace Prirarel.RalriVex.Core.Services
{
    public interface IConnectivityService
    {
        bool? IsOnline { get; set; }
    }
}
