using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Prirarel.RalriVex.Core.Converters
{
    [ValueConversion(typeof(object), typeof(bool))]
    public class StringToBoolConverter : IValueConverter
    {
        /// <summary>
        /// 指定した値が空白かどうかを bool 値にして返します
        /// </summary>
        /// <param name="value">空白かどうかを調べる値</param>
        /// <param name="targetType">バインディングターゲットの型</param>
        /// <param name="parameter">追加のパラメータ
        /// <br />　iを指定した場合は空白の時にtrue
        /// <br />　"i"以外の値を指定すると空白でない時にtrue</param>
        /// <param name="culture">カルチャ</param>
        /// <returns>変換後の値（boolean型）</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var p = parameter is string s ? s.FirstOrDefault() : (char?)null;
            var isNotNull = p.HasValue && char.ToLower(p.Value) == 'i';
            return string.IsNullOrEmpty((value as string)?.Trim()) ? isNotNull : !isNotNull;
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
