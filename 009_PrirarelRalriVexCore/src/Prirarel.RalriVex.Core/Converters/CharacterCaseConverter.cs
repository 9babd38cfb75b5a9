/*
 * Changes the letter case of bound text by a string keyword parameter and passes everything else
 * through untouched. Keywords are matched case-insensitively, mostly by prefix, and are checked in
 * a fixed order. Text with no parameter or an unknown keyword comes back unchanged, and
 * ConvertBack always returns the value as given.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;

namespace Prirarel.RalriVex.Core.Converters
{
    public class CharacterCaseConverter : System.Windows.Data.IValueConverter
    {
        public object? Convert(object? value, System.Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string text)
            {
                if (parameter is string s)
                {
                    // The invariant keywords are tested first because "upperInvariant" also starts
                    // with "upper" and would otherwise get culture-sensitive casing.
                    if (s.StartsWith("upperInvariant", StringComparison.OrdinalIgnoreCase))
                        return text.ToUpperInvariant();

                    if (s.StartsWith("lowerInvariant", StringComparison.OrdinalIgnoreCase))
                        return text.ToLowerInvariant();

                    // ToUpper uses the current thread culture, not the culture argument. "Capital"
                    // and "bigger" match by prefix, but "u" and "up" must match exactly.
                    if (s.StartsWith("upper", StringComparison.OrdinalIgnoreCase) || s.Equals("u", StringComparison.OrdinalIgnoreCase) || s.Equals("up", StringComparison.OrdinalIgnoreCase) || s.StartsWith("cap", StringComparison.OrdinalIgnoreCase) || s.StartsWith("big", StringComparison.OrdinalIgnoreCase))
                        return text.ToUpper();

                    // Matching follows the same pattern, so "smaller" matches but "lo" does not,
                    // and "lo" leaves the text unchanged.
                    if (s.StartsWith("lower", StringComparison.OrdinalIgnoreCase) || s.Equals("l", StringComparison.OrdinalIgnoreCase) || s.Equals("low", StringComparison.OrdinalIgnoreCase) || s.StartsWith("small", StringComparison.OrdinalIgnoreCase))
                        return text.ToLower();
                }
            }

            // return whatever we're handed
            return value;
        }

        public object? ConvertBack(object? value, System.Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // return whatever we're given
            return value;
        }
    }
}
