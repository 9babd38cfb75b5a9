/*
 * Builds a WPF Thickness from a comma-separated string, a sequence of strings, a single double or
 * a sequence of doubles. Each form is first turned into a list of doubles, and that list is passed
 * to Convert_Helper together with the parameter as a side name. Convert_Helper maps one, two or
 * four values to a Thickness. Any other count, an unsupported value type, or a target type other
 * than Thickness gives an all-zero Thickness. Converting back is not supported and throws.
 */
using Prirarel.RalriVex.Core.Extensions;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Prirarel.RalriVex.Core.Converters
{
    [ValueConversion(typeof(double), typeof(Thickness))]
    public class ThicknessConverter : IValueConverter
    {
        /// <summary>
        /// 与えられた距離を基に、Thickness構造体を作成します
        /// </summary>
        /// <param name="value">数値、寸法指定を表す文字列、または各要素に距離が与えられた配列 / リスト</param>
        /// <param name="targetType">バインディングターゲットの型</param>
        /// <param name="parameter">位置指定文字列
        /// <br />対象となる寸法指定の個所を距離が決まっている寸法にすることができる位置指定記号を指定
        /// <br />　left：左寸法
        /// <br />　top：上寸法
        /// <br />　right：右寸法
        /// <br />　bottom：下寸法</param>
        /// <param name="culture">カルチャ</param>
        /// <returns>作成されたThicknessオブジェクト</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var ret = new Thickness();
            // Only an exact Thickness target is handled; any other target type gets the default
            // zero Thickness.
            if (targetType == typeof(Thickness))
            {
                if (value is string)
                {
                    // "10,20" splits into "10" and "20", which become the two-value form handled
                    // by Convert_Helper.
                    var vs = ((string)value).Split(new char[] { ',' });
                    var points = new List<double>(vs.Length);
                    foreach (var v in vs)
                    {
                        if (double.TryParse(v, out var point))
                        {
                            points.Add(point);
                        }
                        else
                        {
                            // An unparseable piece still adds 0, so the count stays intact:
                            // "5,,5,5" becomes 5, 0, 5, 5 and is still read as four sides.
                            points.Add(0d);
                        }
                    }

                    ret = Convert_Helper(points, parameter as string);
                }
                else if (value is IEnumerable<string>)
                {
                    var vs = (IEnumerable<string>)value;
                    // The capacity of 4 is only an initial size; the sequence may hold any number
                    // of strings.
                    var points = new List<double>(4);
                    foreach (var v in vs)
                    {
                        if (double.TryParse(v, out var point))
                        {
                            points.Add(point);
                        }
                        else
                        {
                            points.Add(0d);
                        }
                    }

                    ret = Convert_Helper(points, parameter as string);
                }
                else if (value is double)
                {
                    var vd = new List<double>(1) { (double)value };
                    ret = Convert_Helper(vd, parameter as string);
                }
                else if (value is IEnumerable<double>)
                {
                    // A List<double> is used as it is, and any other double sequence is first
                    // copied with ToList.
                    var vd = value is List<double> ? (List<double>)value : ((IEnumerable<double>)value).ToList();
                    ret = Convert_Helper(vd, parameter as string);
                }
            }

            return ret;
        }

        /// <summary>
        /// どんなThicknessに対しても設定できる距離数は不定であるため、サポートしていません
        /// </summary>
        /// <param name="value">Thicknessデータ</param>
        /// <param name="targetType">変換する型</param>
        /// <param name="parameter">追加パラメータ</param>
        /// <param name="culture">カルチャ</param>
        /// <returns>常に例外</returns>
        /// <exception cref="NotSupportedException">常に発生</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private Thickness Convert_Helper(IEnumerable<double> values, string position = null)
        {
            var result = new Thickness();
            // Count() enumerates the sequence, and the number of values alone decides the layout.
            switch (values.Count())
            {
            case 1:
                if (string.IsNullOrEmpty(position))
                {
                    result = new Thickness(values.ElementAt(0));
                }
                else
                {
                    // ToLower makes the side name case-insensitive, so "Left" and "LEFT" both
                    // match.
                    switch (position.ToLower())
                    {
                    case "left":
                        // The value 8 with "left" gives (8, 0, 0, 0).
                        result = new Thickness(values.ElementAt(0), 0, 0, 0);
                        break;
                    case "top":
                        result = new Thickness(0, values.ElementAt(0), 0, 0);
                        break;
                    case "right":
                        result = new Thickness(0, 0, values.ElementAt(0), 0);
                        break;
                    case "bottom":
                        result = new Thickness(0, 0, 0, values.ElementAt(0));
                        break;
                    default:
                        // An unknown side name falls back to the same uniform thickness as no
                        // name.
                        result = new Thickness(values.ElementAt(0));
                        break;
                    }
                }

                break;

            case 2:
                // Two values mean horizontal, then vertical: (4, 8) gives left 4, top 8, right 4,
                // bottom 8.
                result = new Thickness(values.ElementAt(0), values.ElementAt(1), values.ElementAt(0), values.ElementAt(1));
                break;

            case 4:
                // Four values map in the order left, top, right, bottom.
                result = new Thickness(values.ElementAt(0), values.ElementAt(1), values.ElementAt(2), values.ElementAt(3));
                break;

            // Counts of 0, 3, or 5 and more leave the zero Thickness, and the position is used
            // only when there is a single value.
            default:
                break;
            }

            return result;
        }
    }
}
