/*
 * Converts extended force readings to a list of RawForceData by calling each item's
 * SimplifyToRawForceData. Null or empty input returns null, not an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Extensions
{
    public static class RawForceDataExtendedExtension
    {
        public static IList<RawForceData> SimplifyToRawForceData(this IEnumerable<RawForceDataExtended> list)
        {
            if (list != null && list.Any())
            {
                return list.Select(f => f.SimplifyToRawForceData()).ToList();
            }

            return null;
        }
    }
}
