/*
 * Converts strings to Guids and numbers without throwing on bad input: each single-value parser
 * falls back to Guid.Empty or zero, and each array variant applies those parsers to every piece.
 */
using System;
using System.Linq;

namespace Prirarel.Cloud.Core.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Null, blank or malformed text yields Guid.Empty, the same result as a real empty Guid.
        /// </summary>
        public static Guid ToGuid(this string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                if (Guid.TryParse(value, out Guid guidValue))
                {
                    return guidValue;
                }
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Empty pieces are kept, so text ending in a comma gives a trailing Guid.Empty element; a
        /// null string throws.
        /// </summary>
        public static Guid[] ToGuidArray(this string value, char separator = ',')
        {
            return value.Split(separator).Select(x => x.ToGuid()).ToArray();
        }

        /// <summary>
        /// Parses with the current culture; unparsable or out-of-range text returns zero.
        /// </summary>
        public static decimal ToDecimal(this string value)
        {
            if (decimal.TryParse(value, out decimal result))
            {
                return result;
            }
            return Decimal.Zero;
        }

        /// <summary>
        /// Text beyond the long range, such as 10^20, returns 0 rather than throwing.
        /// </summary>
        public static long ToLong(this string value)
        {
            if (long.TryParse(value, out long result))
            {
                return result;
            }
            return 0;
        }

        public static long[] ToLongArray(this string value, char separator = ',')
        {
            return value.Split(separator).Select(x => x.ToLong()).ToArray();
        }

        public static int ToInt(this string value)
        {
            if (int.TryParse(value, out int result))
            {
                return result;
            }
            return 0;
        }

        public static int[] ToIntArray(this string[] values)
        {
            return values.Select(x => x.ToInt()).ToArray();
        }

        public static int[] ToIntArray(this string value, char separator = ',')
        {
            return value.Split(separator).Select(x => x.ToInt()).ToArray();
        }
    }
}
