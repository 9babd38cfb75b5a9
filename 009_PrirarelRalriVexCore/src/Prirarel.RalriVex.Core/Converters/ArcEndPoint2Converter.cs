/*
 * Computes the end point of a gauge arc for a multi-binding, mapping the bound value onto a fixed
 * 180-degree sweep between Minimum and Maximum and placing it on the circle inscribed in a square
 * of the given size.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Prirarel.RalriVex.Core.Extensions;

/// 円弧の終点
namespace Prirarel.RalriVex.Core.Converters
{
    public class ArcEndPoint2Converter : System.Windows.Data.IMultiValueConverter
    {
        /// <summary>
        /// MultiConvert
        /// </summary>
        /// <param name="values">[0]:円弧を書く領域のサイズ,[1]:円弧の中心から時計回りの割合,[2]:Minimum値,[3]:Maximum値</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        public object? Convert(object?[] values, System.Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            var box_size = Prirarel.RalriVex.Core.Extensions.DoubleExtension.ExtractDouble(values[0], true);
            var number = Prirarel.RalriVex.Core.Extensions.DoubleExtension.ExtractDouble(values[1], true);
            var min = Prirarel.RalriVex.Core.Extensions.DoubleExtension.ExtractDouble(values[2], true);
            var max = Prirarel.RalriVex.Core.Extensions.DoubleExtension.ExtractDouble(values[3], true);
            var angle = 180.0; // 終点の角度。SemiCircularGaugeBar では 180 度固定。
            // A NaN among the four inputs leaves the target unchanged via Binding.DoNothing;
            // values[0] to values[3] are read unconditionally, so at least four values must be
            // bound.
            if (Prirarel.RalriVex.Core.Extensions.DoubleExtension.AnyNan(new[] { box_size, number, min, max }))
            {
                return System.Windows.Data.Binding.DoNothing;
            }
            if (values.Length == 5)
            {
                var percentage = Prirarel.RalriVex.Core.Extensions.DoubleExtension.ExtractDouble(values[4], true);
                // A fifth value above zero overrides values[1] so that ratio below equals that
                // value, e.g. 0.25 gives 45 degrees; a zero, negative or NaN fifth value is
                // ignored.
                if (!Double.IsNaN(percentage) && percentage > 0)
                {
                    number = min + (max - min) * percentage;
                }
            }
            // ratio is not clamped, so numbers outside min..max give angles outside 0 to 180; an
            // empty or inverted range draws the full 180 degrees.
            var ratio = (max <= min) ? 1.0 : (number - min) / (max - min); // 全角度に対する割合
            var radian = angle * ratio * (Math.PI / 180); // SemiCircularGaugeBar での角度はラジアン
            var center = new System.Windows.Point(box_size / 2, box_size / 2); // 円の中心が中央になるように
            var radius = box_size / 2; // 半径
            // With box_size 100 and range 0 to 100: number 0 gives (50,0) at top centre, 50 gives
            // radian π/2 and (100,50) at right centre, and 100 gives (50,100) at bottom centre,
            // since screen y grows downward.
            var y = Math.Cos(radian) * radius; // SemiCircularGaugeBar では角度 0 が正面、反時計回りに回る
            var x = Math.Sin(radian) * radius;
            return new Point(center.X + x, center.Y - y); // 点が少数以下まで必要と
        }

        public object?[] ConvertBack(object? value, System.Type[] targetTypes, object? parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
