/*
 * Chains IValueConverters: each converter in list order receives the previous converter's output,
 * starting from the bound value, and an empty list returns the value unchanged. The parameter is
 * spread over the chain, one item per converter, when it is a numeric sequence, a string sequence
 * or a delimited string; any other parameter, null included, is passed whole to every converter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Windows.Data;
using Prirarel.RalriVex.Core.Extensions;

namespace Prirarel.RalriVex.Core.Converters
{
    [ValueConversion(typeof(IEnumerable<IValueConverter>), typeof(IValueConverter))]
    public class MultiConverters : List<IValueConverter>, IValueConverter
    {

        /// <summary>
        /// A plain string parameter is split on either character, e.g. "a|b,c" gives a, b and c to
        /// the first three converters; empty entries, as in "a||b", stay as empty strings.
        /// </summary>
        static readonly char[] Delimiter = new[] { '|', ',' };

        #region IValueConverter メンバ

        public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            object? result = value;
            // Numeric sequences of the listed element types are widened to double, so a converter
            // handed 3 from an int array receives the boxed double 3.0. A string is not one of
            // these sequences and falls through to the string branch.
            IEnumerable<double> enumParamDouble =
                parameter is IEnumerable<double> doubles ? doubles
                : parameter is IEnumerable<int> ints ? ints.Select(x => (double)x)
                : parameter is IEnumerable<decimal> decimals ? decimals.Select(x => (double)x)
                : parameter is IEnumerable<float> floats ? floats.Select(x => (double)x)
                : parameter is IEnumerable<long> longs ? longs.Select(x => (double)x)
                : parameter is IEnumerable<short> shorts ? shorts.Select(x => (double)x)
                : parameter is IEnumerable<byte> bytes ? bytes.Select(x => (double)x)
                : null;
            if (enumParamDouble != null)
            {
                var enumerator = enumParamDouble.GetEnumerator();
                foreach (var converter in this)
                {
                    // Converters beyond the end of the numeric sequence get a null parameter.
                    var prm = enumerator.MoveNext() ? (object?)enumerator.Current : null;
                    result = converter.Convert(result, targetType, prm, culture);
                }
            }
            else if (parameter is IEnumerable<string> enumParamStr)
            {
                var enumerator = enumParamStr.GetEnumerator();
                foreach (var converter in this)
                {
                    enumerator.MoveNext();
                    result = converter.Convert(result, targetType, enumerator.Current, culture);
                }
            }
            else if (parameter is string strParam)
            {
                var parameters = strParam.Split(Delimiter);
                int i = 0;
                foreach (var converter in this)
                {
                    var prm = i < parameters.Length ? parameters[i++] : null;
                    result = converter.Convert(result, targetType, prm, culture);
                }
            }
            else
            {
                result = this.Aggregate(value, (current, converter) => converter.Convert(current, targetType, parameter, culture));
            }

            return result;
        }

        public object? ConvertBack(object? value, System.Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
