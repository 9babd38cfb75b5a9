/*
 * Adds numbers coming from WPF bindings. A single binding adds the converter parameter to the
 * value, and ConvertBack subtracts the same parameter, so a two-way binding gets its source value
 * back. The multi-value form adds up all the bound values. Every input first goes through
 * DoubleExtension.ExtractDouble, and a NaN or infinite result stops the arithmetic.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;
using Prirarel.RalriVex.Core.Extensions;

namespace Prirarel.RalriVex.Core.Converters
{
    using Prirarel.RalriVex.Core.Extensions;
    public class AdditionConverter : System.Windows.Data.IValueConverter, System.Windows.Data.IMultiValueConverter
    {
        #region IValueConverter メンバ

        /// <summary>
        /// パラメータにdouble値が入っていれば計算
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        public object? Convert(object? value, System.Type targetType, object? parameter, System.Globalization.CultureInfo language)
        {
            var dbl = Prirarel.RalriVex.Core.Extensions.DoubleExtension.ExtractDouble(value, true);
            var prm = Prirarel.RalriVex.Core.Extensions.DoubleExtension.ExtractDouble(parameter, true);
            // Both operands must be finite, or the result is NaN rather than the bare value. For
            // example, if ExtractDouble yields 3 for the value and 2 for the parameter, the result
            // is 5.
            if (
                !double.IsNaN(dbl) && !double.IsInfinity(dbl) &&
                !double.IsNaN(prm) && !double.IsInfinity(prm))
                return dbl + prm;
            else
                return double.NaN;
        }

        /// <summary>
        /// Undoes Convert when given the same parameter: 5 minus 2 returns 3. The same finiteness
        /// rule applies, so a bad operand gives NaN.
        /// </summary>
        public object? ConvertBack(object? value, System.Type targetType, object? parameter, System.Globalization.CultureInfo language)
        {
            var dbl = Prirarel.RalriVex.Core.Extensions.DoubleExtension.ExtractDouble(value, true);
            var prm = Prirarel.RalriVex.Core.Extensions.DoubleExtension.ExtractDouble(parameter, true);
            if (
                !double.IsNaN(dbl) && !double.IsInfinity(dbl) &&
                !double.IsNaN(prm) && !double.IsInfinity(prm))
                return dbl - prm;
            else
                return double.NaN;
        }

        #endregion

        #region IMultiValueConverter メンバ

        public object? Convert(object?[] values, System.Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // The sum starts at zero, so an empty values array gives 0.0.
            var result = 0.0;
            for (int i = 0; i < values.Length; i++)
            {
                var dbl = Prirarel.RalriVex.Core.Extensions.DoubleExtension.ExtractDouble(values[i], true);
                // The first NaN or infinite value is returned as it is, not replaced by NaN. For
                // example, 1, +Infinity, 2 gives +Infinity. The parameter plays no part in the
                // multi-value sum.
                if (double.IsNaN(dbl) || double.IsInfinity(dbl))
                    return dbl;
                result += dbl;
            }
            return result;
        }

        public object?[] ConvertBack(object? value, System.Type[] targetTypes, object? parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
