/*
 * Turns a bound value and the converter parameter into doubles and returns whether they are equal,
 * so a binding can get a bool from a numeric match. Converting back throws because a bool cannot
 * be turned back into a number.
 */
using Prirarel.RalriVex.Core.Extensions;

using System;
using System.Globalization;
using System.Windows.Data;

namespace Prirarel.RalriVex.Core.Converters
{
    [ValueConversion(typeof(double), typeof(bool))]
    public class NumberEqualityToBoolConverter : IValueConverter
    {
        /// <summary>
        /// 値比較結果（一致するかどうか）を返します
        /// </summary>
        /// <param name="value">比較値</param>
        /// <param name="targetType">生成データタイプ</param>
        /// <param name="parameter">被比較値</param>
        /// <param name="culture">カルチャー</param>
        /// <returns>一致する場合はtrue、一致しない場合はfalse</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A boxed number must be unboxed to its exact type before it can widen to double,
            // hence the chain of type tests; any other type, including null, becomes NaN.
            var v = value is double ? (double)value : value is int ? (int)value : value is decimal ? (double)(decimal)value : value is float ? (float)value : value is long ? (long)value : value is short ? (short)value : value is byte ? (byte)value : double.NaN;
            // double.TryParse without a provider uses the current culture and writes 0 on failure,
            // so "abc" compares as 0.
            if (value is string) double.TryParse((string)value, out v);

            var p = parameter is double ? (double)parameter : parameter is int ? (int)parameter : parameter is decimal ? (double)(decimal)parameter : parameter is float ? (float)parameter : parameter is long ? (long)parameter : parameter is short ? (short)parameter : parameter is byte ? (byte)parameter : double.NaN;
            if (parameter is string) double.TryParse((string)parameter, out p);

            // NaN never equals anything, so an unsupported value or parameter type always gives
            // false, even when both sides are NaN.
            return v == p;
        }

        /// <summary>
        /// 与値が一致するかどうかを示すbool状態から値を求めるのは無理なので、サポートしていません
        /// </summary>
        /// <param name="value">与値</param>
        /// <param name="targetType">生成データタイプ</param>
        /// <param name="parameter">追加パラメータ</param>
        /// <param name="culture">カルチャー</param>
        /// <returns>常に例外</returns>
        /// <exception cref="NotSupportedException">常に発生</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
