/*
 * Inverts a bound value in whichever of four forms applies, tried in order: bool, nullable bool,
 * Visibility, then any value ExtractDouble turns into a number, which is negated. Each check
 * accepts either the runtime type of the value or the requested target type, so the target type
 * alone can select a branch even when the value is null or of another type, and the earlier
 * branches win. ConvertBack repeats the same steps for the other direction.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Prirarel.RalriVex.Core.Extensions;

namespace Prirarel.RalriVex.Core.Converters
{
    using Extensions;

    public class InverseConverter : System.Windows.Data.IValueConverter
    {
        public object? Convert(object? value, System.Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // convert bool by simply inverting it!!
            if (value is bool || targetType == typeof(bool))
                return !(value is bool bv && bv);

            if (value is bool? || targetType == typeof(bool?))
            {
                bool? b = (bool?)value;
                // A null value gives true; a true value gives null, or false when the parameter
                // starts with 'n' or 'N'.
                if (b != null && b.GetValueOrDefault())
                {
                    var param = parameter as string;
                    return (string.IsNullOrEmpty(param) || !char.ToLower(param[0]).Equals('n')) ? new bool?() : new bool?(false);
                }
                else
                    return true;
            }

            if (value is Visibility || targetType == typeof(Visibility))
            {
                // A value that is not a Visibility, such as null, is treated as Collapsed and so
                // becomes Visible; Visible becomes Collapsed, or Hidden when the parameter starts
                // with 'h' or 'H'.
                switch (value as Visibility? ?? Visibility.Collapsed)
                {
                    case Visibility.Visible:
                        var param = parameter as string;
                        return (string.IsNullOrEmpty(param) || char.ToLower(param[0]) != 'h') ? Visibility.Collapsed : Visibility.Hidden;
                    case Visibility.Hidden:
                    case Visibility.Collapsed:
                        return Visibility.Visible;
                }
            }
            var dbl = Prirarel.RalriVex.Core.Extensions.DoubleExtension.ExtractDouble(value, true);
            // Numbers are negated, e.g. 2.5 becomes -2.5; a NaN from ExtractDouble means no branch
            // applied, and the call throws.
            if (!double.IsNaN(dbl))
                return -dbl;
            throw new InvalidOperationException("Unknown target type");
        }

        /// <summary>
        /// Same branches, order and parameter rules as Convert, applied to the value coming back
        /// from the target.
        /// </summary>
        public object? ConvertBack(object? value, System.Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // convert bool by simply inverting it!!
            if (value is bool || targetType == typeof(bool))
                return !(value is bool bv && bv);

            if (value is bool? || targetType == typeof(bool?))
            {
                bool? b = (bool?)value;
                if (b != null && b.GetValueOrDefault())
                {
                    var param = parameter as string;
                    return (string.IsNullOrEmpty(param) || !char.ToLower(param[0]).Equals('n')) ? new bool?() : new bool?(false);
                }
                else
                    return true;
            }

            if (value is Visibility || targetType == typeof(Visibility))
            {
                switch (value as Visibility? ?? Visibility.Collapsed)
                {
                    case Visibility.Visible:
                        var param = parameter as string;
                        return (string.IsNullOrEmpty(param) || char.ToLower(param[0]) != 'h') ? Visibility.Collapsed : Visibility.Hidden;
                    case Visibility.Hidden:
                    case Visibility.Collapsed:
                        return Visibility.Visible;
                }
            }
            var dbl = Prirarel.RalriVex.Core.Extensions.DoubleExtension.ExtractDouble(value, true);
            if (!double.IsNaN(dbl))
                return -dbl;
            throw new InvalidOperationException("Unknown target type");
        }
    }
}
