/*
 * Contract to show a browser at a URI, returning a boolean.
 */
namespace Prirarel.RalriVex.Core.Services
{
    public interface IBrowserService
    {
        bool ShowBrowser(string uri);
    }
}
