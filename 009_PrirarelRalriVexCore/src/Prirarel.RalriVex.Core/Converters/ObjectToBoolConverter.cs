using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Prirarel.RalriVex.Core.Converters
{
    [ValueConversion(typeof(object), typeof(bool))]
    public class ObjectToBoolConverter : IValueConverter
    {
        /// <summary>
        /// 指定した値が null かどうかを bool 値にして返します
        /// </summary>
        /// <param name="value">null かどうかを調べる値</param>
        /// <param name="targetType">バインディングターゲットの型</param>
        /// <param name="parameter">追加のパラメータ
        /// <br />　n（null）を指定した場合はnullの時にtrue
        /// <br />　他の値を指定するとnullでない時にtrue</param>
        /// <param name="culture">カルチャ</param>
        /// <returns>変換後の値（boolean型）</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var p = parameter is string s ? s.FirstOrDefault() : (char?)null;
            var isNotNull = p.HasValue && char.ToLower(p.Value) == 'n';
            return value == null ? isNotNull : !isNotNull;
        }

        /// <summary>
        /// どんな文字列でも生成できない（nullの可能性も）ので未実装
        /// </summary>
        /// <param name="value">バインディングターゲットの値</param>
        /// <param name="targetType">変換する型</param>
        /// <param name="parameter">コンバーターパラメータ</param>
        /// <param name="culture">コンバータの使用先バインディングに割り当てられたCultureInfo</param>
        /// <returns>常に例外</returns>
        /// <exception cref="NotSupportedException">常に発生</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
