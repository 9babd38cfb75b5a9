/*
 * Merges every ICommand among the multi-binding's values into one Prism CompositeCommand, so a
 * single control can run them together; values that are not commands, including null, are skipped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Data;
using System.Windows.Input;
using Prism.Commands;

namespace Prirarel.RalriVex.Core.Converters
{
    [ValueConversion(typeof(IEnumerable<ICommand>), typeof(ICommand))]
    public class MultiCommandConverter : System.Windows.Data.IMultiValueConverter
    {
        #region IMultiValueConverter メンバ

        public object? Convert(object?[] value, System.Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // Multiple COmmandsをひとつにまとめる
            var command = new CompositeCommand();
            foreach (var v in value)
            {
                if (v is ICommand c) command.RegisterCommand(c);
            }
            return command;
        }

        public object?[] ConvertBack(object? value, System.Type[] targetTypes, object? parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }

        #endregion
    }
}
