/*
 * Reports whether two Guids are equal. The single binding takes them from the value and the
 * parameter, and the multi-binding takes the first two entries. Two nulls count as equal. A null
 * paired with a Guid, or any object that is not a Guid, counts as unequal.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;

namespace Prirarel.RalriVex.Core.Converters
{
    [ValueConversion(typeof(Guid), typeof(bool))]
    public class GuidEqualityToBoolConverter : System.Windows.Data.IValueConverter, System.Windows.Data.IMultiValueConverter
    {
        public object? Convert(object? value, System.Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // `as Guid?` yields null for anything that is not a boxed Guid, so a Guid written as a
            // string parameter is never parsed and compares unequal.
            var val = value as Guid?;
            var prm = parameter as Guid?;
            // This test uses the raw objects. Two nulls are equal, but two non-Guid objects both
            // fail the casts and give false at the next check.
            if (value == null && parameter == null)
            {
                return true;
            }

            if (!val.HasValue || !prm.HasValue)
            {
                return false;
            }
            var v1 = val;
            var v2 = prm;
            if (v1.HasValue != v2.HasValue)
            {
                if (v1.HasValue)
                {
                    return false;
                }

                return false;
            }

            // Both sides hold a value by this point, so this compares the two Guids by value.
            return !v1.HasValue || v1.GetValueOrDefault() == v2.GetValueOrDefault();
        }

        public object? Convert(object?[] values, System.Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // Fewer than two values give false, and any entries after the second are ignored.
            if (values.Length < 2)
            {
                return false;
            }

            if (values[0] == null && values[1] == null)
            {
                return true;
            }

            Guid? val = values[0] as Guid?;
            Guid? prm = values[1] as Guid?;
            if (val.HasValue && prm.HasValue)
            {
                var v1 = val;
                var v2 = prm;
                if (v1.HasValue != v2.HasValue)
                {
                    if (v1.HasValue)
                    {
                        return false;
                    }

                    return false;
                }

                return !v1.HasValue || v1.GetValueOrDefault() == v2.GetValueOrDefault();
            }

            return false;
        }

        public object? ConvertBack(object? value, System.Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object?[] ConvertBack(object? value, System.Type[] targetTypes, object? parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
