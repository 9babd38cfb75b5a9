using System.Collections.Generic;
using System.Globalization;
using Prirarel.RalriVex.GroinBar.Properties;

namespace Prirarel.RalriVex.GroinBar.Cultures
{
    /// <summary>
    /// The cultures the program's resources are read in, and the switch of that culture.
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
