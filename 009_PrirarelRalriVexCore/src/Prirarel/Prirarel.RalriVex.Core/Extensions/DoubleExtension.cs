/*
 * Turns loosely typed values into doubles and makes NaN or infinite results harmless. Missing or
 * invalid input becomes NaN in ExtractDouble and 0 in Mean and ZeroIfInvalid.
 */
using System.Collections.Generic;
using System.Linq;

namespace Prirarel.RalriVex.Core.Extensions
{
    public static class DoubleExtension
    {
        /// <summary>
        /// Boxed numeric types are widened to double, and any other non-string value, including
        /// null, becomes NaN.
        /// </summary>
        public static double ExtractDouble(this object value, bool convertInfinityToNaN = true)
        {
            var convert = value is double d
                              ? d
                              : value is int i
                                  ? i
                                  : value is decimal dec
                                      ? (double) dec
                                      : value is float f
                                          ? f
                                          : value is long l
                                              ? l
                                              : value is short s
                                                  ? s
                                                  : value is byte b
                                                      ? b
                                                      : double.NaN;

            if (value is string str)
            {
                // double.TryParse uses the current culture and sets the result to 0 on failure, so
                // an unparseable string such as "abc" yields 0, not NaN.
                double.TryParse(str, out convert);
            }

            // Infinity, for example from a parsed "1e400", becomes NaN unless convertInfinityToNaN
            // is false.
            return convertInfinityToNaN && double.IsInfinity(convert) ? double.NaN : convert;
        }

        public static bool AnyNan(this IEnumerable<double> vals)
        {
            return vals.Any(double.IsNaN);
        }

        public static double Mean(this IEnumerable<double> values)
        {
            var valuesList = values?.ToList();
            if (valuesList != null && valuesList.Any())
            {
                return valuesList.Average();
            }

            return 0d;
        }

        /// <summary>
        /// Null, NaN, positive and negative infinity all become 0; other values pass through
        /// unchanged.
        /// </summary>
        public static double ZeroIfInvalid(this double? number)
        {
            if (!number.HasValue)
            {
                return 0d;
            }

            return number.Value.ZeroIfInvalid();
        }

        public static double ZeroIfInvalid(this double number)
        {
            if (double.IsNaN(number) || double.IsInfinity(number))
            {
                return 0d;
            }

            return number;
        }
    }
}
