/*
 * Multiplies bound numbers for WPF bindings: the single-value path multiplies the value by the
 * converter parameter and divides it by the parameter on the way back. The multi-value path
 * multiplies every bound value from left to right. Each operand is read through ExtractDouble and
 * checked for NaN or infinity before any arithmetic is done. Converting a multi-value result back
 * is not supported and throws.
 */
using Prirarel.RalriVex.Core.Extensions;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Prirarel.RalriVex.Core.Converters
{
    [ValueConversion(typeof(double), typeof(double))]
    public class MultiplicationConverter : IValueConverter, IMultiValueConverter
    {
        /// <summary>
        /// ２つの引数を乗算して返します
        /// </summary>
        /// <param name="value">乗数</param>
        /// <param name="targetType">乗算結果のデータタイプ</param>
        /// <param name="parameter">被乗数</param>
        /// <param name="language">カルチャー</param>
        /// <returns>乗算結果</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo language)
        {
            var v = value.ExtractDouble(true);
            var p = parameter.ExtractDouble(true);

            // いずれかの値が不定の場合は非数を返す
            if(!double.IsNaN(v) && !double.IsInfinity(v) && !double.IsNaN(p) && !double.IsInfinity(p))
            {
                // Both operands are finite here, so value 2.5 with parameter 4 gives 10.
                return v * p;
            }

            return double.NaN;
        }

        /// <summary>
        /// ２つの引数を除算して返します
        /// </summary>
        /// <param name="value">被除数</param>
        /// <param name="targetType">除算結果のデータタイプ</param>
        /// <param name="parameter">除数</param>
        /// <param name="language">カルチャー</param>
        /// <returns>除算結果</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo language)
        {
            var v = value.ExtractDouble(true);
            var p = parameter.ExtractDouble(true);

            // いずれかの値が不定の場合は非数を返す
            if(!double.IsNaN(v) && !double.IsInfinity(v) && !double.IsNaN(p) && !double.IsInfinity(p))
            {
                // A zero parameter passes the finiteness check, so 6 divided by 0 gives positive
                // infinity and 0 divided by 0 gives NaN.
                return v / p;
            }

            return double.NaN;
        }

        /// <summary>
        /// 複数の引数を乗算して返します（乗算結果は引数の末尾に左から順に乗算します）
        /// </summary>
        /// <param name="values">被乗数　乗数　乗数　…</param>
        /// <param name="targetType">乗算結果のデータタイプ</param>
        /// <param name="parameter">追加のパラメータ</param>
        /// <param name="culture">カルチャー</param>
        /// <returns>乗算結果</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Starting from 1.0, the multiplicative identity, means an empty values array returns
            // 1.0.
            var ret = 1.0;
            for(int i=0; i<values.Length; i++)
            {
                var v = values[i].ExtractDouble(true);

                // 値が不定の場合は非数を返す
                if(double.IsNaN(v) || double.IsInfinity(v))
                {
                    // The offending value itself is returned, so an infinite input comes back as
                    // infinity rather than NaN, unlike the single-value paths.
                    return v;
                }

                // For values 2, 3 and 0.5 the running product goes 1 to 2, then 6, then 3.
                ret *= v;
            }

            return ret;
        }

        /// <summary>
        /// 乗算結果の値を複数の数値に分解することはできないため、サポートしていません
        /// </summary>
        /// <param name="value">乗算された結果</param>
        /// <param name="targetTypes">乗算結果の数値個数<br />（targetTypesの配列要素数分の乗算結果の値を返します）</param>
        /// <param name="parameter">追加のパラメータ</param>
        /// <param name="culture">カルチャー</param>
        /// <returns>常に例外</returns>
        /// <exception cref="NotSupportedException">常に発生</exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
