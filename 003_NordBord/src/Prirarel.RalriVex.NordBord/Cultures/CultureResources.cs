using System.Collections.Generic;
using System.Globalization;
using Prirarel.RalriVex.NordBord.Properties;

namespace Prirarel.RalriVex.NordBord.Cultures
{
    /// <summary>
    /// The cultures the program's resources are read in, and the switch of that culture: the program's resources and
    /// (through the core's CultureResources) the threads'.
    /// </summary>
    public static class CultureResources
    {
        public static IReadOnlyList<CultureInfo> SupportedCultures => Core.Cultures.CultureResources.SupportedCultures;

        public static void ChangeCulture(CultureInfo cultureInfo)
        {
            if (cultureInfo == null)
            {
                return;
            }

            Resources.Culture = cultureInfo;
            Core.Cultures.CultureResources.ChangeCulture(cultureInfo);
        }
    }
}
