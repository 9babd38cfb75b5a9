/*
 * Converts WPF binding values between numbers and display text, for both single and multi-value
 * bindings. Convert formats doubles with a "0.##" pattern and shows fallback text such as "Auto"
 * when there is no value. ConvertBack parses text into int, long or double (nullable or not)
 * through the ExtractDouble extension, then through ToTargetType, and falls back to GetDefault
 * when parsing is not possible. The multi-value ConvertBack sets only the first element.
 */
using Prirarel.RalriVex.Core.Extensions;

using System;
using System.Globalization;
using System.Windows.Data;

namespace Prirarel.RalriVex.Core.Converters
{
    [ValueConversion(typeof(double?), typeof(string))]
    public class NumberConverter : IValueConverter, IMultiValueConverter
    {
        /// <summary>
        /// 数値データを文字列に変換します
        /// </summary>
        /// <param name="value">数値データ（double、double?）</param>
        /// <param name="targetType">生成データタイプ</param>
        /// <param name="parameter">既定値（missingDefault）</param>
        /// <param name="culture">カルチャー</param>
        /// <returns>変換後の結果</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null)
            {
                // A null value shows the binding's ConverterParameter, or "Auto" when no parameter
                // is given.
                return parameter ?? "Auto";
            }
            else if(value is double || value is double?)
            {
                // "0.##" keeps at most two decimals and drops trailing zeros, so 3.14159 gives
                // "3.14" and 2.0 gives "2". The current culture is used, not the culture argument.
                return value.ExtractDouble(true).ToString("0.##");
            }
            else
            {
                return value.ToString();
            }
        }

        /// <summary>
        /// 文字列を数値データに変換します
        /// </summary>
        /// <param name="value">文字列値</param>
        /// <param name="targetType">生成データタイプ（int、int?、long、long?、double、double?）</param>
        /// <param name="parameter">既定値の指定は不可
        /// <br />（targetTypeが示すデータタイプのデフォルト値（int = 0、double = null、など）を返します）</param>
        /// <param name="culture">カルチャー</param>
        /// <returns>変換後の値</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // For any other target type, GetDefault returns null if the type is a reference type.
            if (targetType != typeof(int) &&
                targetType != typeof(int?) &&
                targetType != typeof(long) &&
                targetType != typeof(long?) &&
                targetType != typeof(double) &&
                targetType != typeof(double?))
            {
                return GetDefault(targetType);
            }

            var v = value as string;
            if (v == null)
            {
                return GetDefault(targetType);
            }
            else if (v.Equals("null", StringComparison.OrdinalIgnoreCase) || v.Equals("auto", StringComparison.OrdinalIgnoreCase))
            {
                // Case-insensitive "null" or "auto" clears the value, so int gets 0 and int? or
                // double? gets null.
                return GetDefault(targetType);
            }

            // NaN is passed on here, so a double target receives NaN while integer targets get
            // their default.
            return ToTargetType(v.ExtractDouble(true), targetType);
        }

        /// <summary>
        /// 数値データを文字列に変換します
        /// </summary>
        /// <param name="values">数値データ、欠損時の表示文字列、書式（省略可）</param>
        /// <param name="targetType">生成データタイプ</param>
        /// <param name="parameter">追加のパラメータ</param>
        /// <param name="culture">カルチャー</param>
        /// <returns>変換後の結果</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var target = values[0].ExtractDouble(true);
            var missingValue = values[1] as string;
            var format = "0.##";
            if(3 <= values.Length)
            {
                format = values[2] as string ?? "0.##";
            }

            // Missing input is either a null value or a double that is NaN; both show values[1],
            // or "Auto" when that is not a string.
            if(values[0] == null || ((values[0] is double || values[0] is double?) && double.IsNaN(target)))
            {
                return missingValue ?? "Auto";
            }
            else if(!double.IsNaN(target))
            {
                // The optional third binding supplies the format, for example "0.0" turns 2 into
                // "2.0".
                return target.ToString(format);
            }
            else
            {
                // Reached when a non-double input yields NaN; the text is the culture's NaN
                // symbol.
                return target.ToString();
            }
        }

        /// <summary>
        /// 文字列を数値データに変換します（先頭の要素のみ設定します）
        /// </summary>
        /// <param name="value">文字列値</param>
        /// <param name="targetTypes">生成データタイプ（先頭：int、int?、long、long?、double、double?）</param>
        /// <param name="parameter">追加のパラメータ</param>
        /// <param name="culture">カルチャー</param>
        /// <returns>変換後の値</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Only index 0 is assigned, so any further source bindings receive null.
            var values = new object[targetTypes.Length];

            var targetType = targetTypes[0];
            if (targetType != typeof(int) &&
                targetType != typeof(int?) &&
                targetType != typeof(long) &&
                targetType != typeof(long?) &&
                targetType != typeof(double) &&
                targetType != typeof(double?))
            {
                values[0] = GetDefault(targetType);
                return values;
            }

            var v = value as string;
            if (v == null)
            {
                values[0] = GetDefault(targetType);
            }
            else if (v.Equals("null", StringComparison.OrdinalIgnoreCase) || v.Equals("auto", StringComparison.OrdinalIgnoreCase))
            {
                values[0] = GetDefault(targetType);
            }
            else
            {
                var r = v.ExtractDouble(true);
                // Unlike the single-value ConvertBack, NaN becomes the default here even for
                // double targets.
                values[0] = double.IsNaN(r) ? GetDefault(targetType) : ToTargetType(r, targetType);
            }

            return values;
        }

        private static object ToTargetType(double d, Type type)
        {
            // Unwraps int? to int so that ChangeType gets a concrete numeric type.
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (t == typeof(double))
            {
                return d;
            }
            if (double.IsNaN(d))
            {
                return GetDefault(type);
            }
            // Convert.ChangeType rounds to the nearest even number (2.5 gives 2, 3.5 gives 4). It
            // throws OverflowException when the value is outside the range of int or long.
            return System.Convert.ChangeType(d, t, CultureInfo.InvariantCulture);
        }

        private static object GetDefault(Type type)
        {
            // A nullable type yields null, while int and long yield 0.
            return type.IsValueType ? Activator.CreateInstance(type) : default;
        }
    }
}
