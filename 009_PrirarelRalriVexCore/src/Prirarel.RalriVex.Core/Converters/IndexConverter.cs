/*
 * Turns a ListBoxItem container into its position within its owning ListBox, shifted by an
 * optional numeric parameter. For example, a parameter of 1 turns the first item's 0 into 1.
 */
using Prirarel.RalriVex.Core.Extensions;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Prirarel.RalriVex.Core.Converters
{
    [ValueConversion(typeof(ListBoxItem), typeof(double))]
    public class IndexConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var item = (ListBoxItem)value;
            var i = ItemsControl.ItemsControlFromItemContainer(item) as ListBox;
            // IndexFromContainer returns -1 for a container the generator does not hold.
            var index = i.ItemContainerGenerator.IndexFromContainer(item);
            var prm = parameter.ExtractDouble(true);
            // The offset is rounded to the nearest integer, with halves going to even, so 1.5 adds
            // 2. A NaN offset leaves the index unchanged.
            if (!double.IsNaN(prm))
                index += (int)Math.Round(prm);
            return index;
        }

        public object? ConvertBack(object? value, System.Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
