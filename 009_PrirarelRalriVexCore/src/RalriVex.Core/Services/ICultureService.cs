/*
 * Contract for setting up a culture by name or by CultureInfo and changing it later; the string
 * overload uses "en-AU" when no name is given.
 */
using System.Globalization;
using System.Threading.Tasks;

namespace Prirarel.RalriVex.Core.Services
{
    public interface ICultureService
    {
        Task Initialize(string preferredCulture = "en-AU");

        Task Initialize(CultureInfo preferredCulture);

        void ChangeCulture(CultureInfo cultureInfo);
    }
}
