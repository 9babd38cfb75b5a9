/*
 * Compares two bound numbers with an operator named by the string parameter and returns the
 * outcome as a bool for a multi-binding. Each value is widened to double from common numeric types
 * or parsed from a string. Any other type becomes NaN. A wrong value count, a missing or
 * non-string parameter, or an unknown operator gives false.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;

namespace Prirarel.RalriVex.Core.Converters
{
    [ValueConversion(typeof(double), typeof(bool))]
    public class ComparisonToBoolConverter : System.Windows.Data.IMultiValueConverter
    {
        public object? Convert(object?[] values, System.Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // Exactly two values are required, so a third value makes the result false.
            if (values != null && values.Length == 2 && parameter != null && parameter is string)
            {
                // Each boxed number is unboxed as its own type before it is widened, because a
                // boxed int cannot be unboxed directly to double. Types such as uint or bool
                // become NaN. NaN compares false with everything except under "!=" or "<>", which
                // give true.
                var v1 = values[0] is double ? (double)values[0]
                    : values[0] is int ? (int)values[0]
                    : values[0] is decimal ? (double)(decimal)values[0]
                    : values[0] is float ? (float)values[0]
                    : values[0] is long ? (long)values[0]
                    : values[0] is short ? (short)values[0]
                    : values[0] is byte ? (byte)values[0]
                    : double.NaN;
                // double.TryParse uses the current culture and sets v1 to 0 when parsing fails. An
                // unparsable string therefore compares as zero, so "abc" and 0 under "==" gives
                // true.
                if (values[0] is string)
                    double.TryParse((string)values[0], out v1);
                var v2 = values[1] is double ? (double)values[1]
                    : values[1] is int ? (int)values[1]
                    : values[1] is decimal ? (double)(decimal)values[1]
                    : values[1] is float ? (float)values[1]
                    : values[1] is long ? (long)values[1]
                    : values[1] is short ? (short)values[1]
                    : values[1] is byte ? (byte)values[1]
                    : double.NaN;
                if (values[1] is string)
                    double.TryParse((string)values[1], out v2);
                // Operators must match exactly. " <" with a space falls to default and yields
                // false.
                switch ((string)parameter)
                {
                    case "==":
                    case "=":
                        return v1 == v2;
                    case "<":
                        return v1 < v2;
                    case "<=":
                        return v1 <= v2;
                    case ">":
                        return v1 > v2;
                    case ">=":
                        return v1 >= v2;
                    case "!=":
                    case "<>":
                        return v1 != v2;
                    default:
                        break;

                }
            }
            return false;
        }

        public object?[] ConvertBack(object? value, System.Type[] targetTypes, object? parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
