/*
 * Maps a check state to a label: true becomes "ON", or "入" under ja-JP, and anything else becomes
 * "OFF" or "切". ConvertBack turns a label back into a bool by comparing it only with the "on"
 * label of the current culture.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;

namespace Prirarel.RalriVex.Core.Converters
{
    [ValueConversion(typeof(bool?), typeof(string))]
    public class CheckBoxContentConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// The Japanese labels are chosen only when the effective culture equals this one.
        /// </summary>
        static readonly CultureInfo JaJp = new CultureInfo("ja-jp");

        #region IValueConverter メンバ

        public object? Convert(object? value, System.Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // The thread's current culture replaces the binding's culture argument unless the
            // current culture is invariant. In that case the argument decides the language.
            if (!System.Globalization.CultureInfo.CurrentCulture.Equals(CultureInfo.InvariantCulture))
                culture = System.Globalization.CultureInfo.CurrentCulture;
            // A boxed bool? and a boxed bool are the same object, so this test matches every bool.
            // Null, strings and other types fall through to the "off" label.
            if (value is bool?)
            {
                bool? nullable = (bool?)value;
                if (nullable != null && nullable.HasValue && nullable.Value == true)
                {
                    if (!culture.Equals(JaJp))
                        return "ON";
                    else
                        return "入";
                }
            }
            else if (value is bool && (bool)value == true)
            {
                if (!culture.Equals(JaJp))
                    return "ON";
                else
                    return "入";
            }
            if (!culture.Equals(JaJp))
                return "OFF";
            else
                return "切";
        }

        public object? ConvertBack(object? value, System.Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // Unlike Convert, this always uses the current culture, even when it is invariant.
            // Only the exact "on" label for a bool target gives true. "OFF", other text,
            // non-strings or other target types all give false.
            culture = System.Globalization.CultureInfo.CurrentCulture;
            if (value is string s)
            {
                if (targetType == typeof(bool?) || targetType == typeof(bool))
                {
                    if (s.Equals(culture.Equals(JaJp) ? "入" : "ON", StringComparison.CurrentCulture))
                        return true;
                }
            }
            return false;
        }

        #endregion
    }
}
