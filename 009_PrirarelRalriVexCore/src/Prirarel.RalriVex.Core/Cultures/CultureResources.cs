/*
 * Lists the cultures matching the Language enum and switches the culture used to read resources
 * and format values. ChangeCulture sets both the defaults for other threads and the calling
 * thread's own cultures.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Cultures
{
    /// <summary>
    /// The cultures of the programs' languages, and the switch of the culture their resources are read in.
    /// </summary>
    public static class CultureResources
    {
        public static IReadOnlyList<CultureInfo> SupportedCultures { get; } =
            Enum.GetValues(typeof(Language)).Cast<Language>().Select(l => l.ToCultureInfo()).Distinct().ToList();

        public static void ChangeCulture(CultureInfo cultureInfo)
        {
            // A null culture leaves every current culture unchanged.
            if (cultureInfo == null)
            {
                return;
            }

            CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
            CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
            // The calling thread already has its cultures, so the defaults above do not reach it
            // and it is set directly.
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
        }
    }
}
