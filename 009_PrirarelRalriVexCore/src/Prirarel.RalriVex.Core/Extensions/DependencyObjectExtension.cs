/*
 * Decides whether a WPF element and chosen kinds of its visual descendants are free of binding
 * validation errors, and treats null or invisible elements as valid.
 */
using Serilog;
using System.Linq;
using Prirarel.RalriVex.Core.Helpers;
using Prirarel.RalriVex.Core.Models;
using System.Windows;
using System.Windows.Controls;

namespace Prirarel.RalriVex.Core.Extensions
{
    public static class DependencyObjectExtension
    {
        public static bool IsValid(this DependencyObject obj, bool checkTextBox = true, bool checkComboBox = true, bool checkDatePicker = true)
        {
            if (obj == null)
            {
                return true;
            }

            // Each kind is collected only when its flag is set, so a cleared flag leaves null and
            // that kind is skipped; the lists are materialized because they are enumerated for
            // logging and again for the check.
            var textBoxes = checkTextBox ? obj.GetVisualDescendants<TextBox>()?.ToList() : null;
            var comboBoxes = checkComboBox ? obj.GetVisualDescendants<ComboBox>()?.ToList() : null;
            var datePickers = checkDatePicker ? obj.GetVisualDescendants<DatePicker>()?.ToList() : null;

            if (textBoxes?.Any() == true)
            {
                Log.Debug("{textBoxes}", textBoxes);
            }
            if (comboBoxes?.Any() == true)
            {
                Log.Debug("{comboBoxes}", comboBoxes);
            }
            if (datePickers?.Any() == true)
            {
                Log.Debug("{datePickers}", datePickers);
            }
            
            if (checkComboBox)
            {
                // When the element itself is a ComboBox with no ItemsSource, descendant combo
                // boxes are left out of the result, while the element, text boxes and date pickers
                // are still checked.
                if (obj is ComboBox comboBox && comboBox.ItemsSource == null)
                {
                    return
                        IsValidHelper(obj) &&
                        (textBoxes?.Any() != true || textBoxes.All(IsValidHelper)) &&
                        (datePickers?.Any() != true || datePickers.All(IsValidHelper));
                }
            }

            return
                IsValidHelper(obj) &&
                (textBoxes?.Any() != true || textBoxes.All(IsValidHelper)) &&
                (comboBoxes?.Any() != true || comboBoxes.All(IsValidHelper)) &&
                (datePickers?.Any() != true || datePickers.All(IsValidHelper));
        }

        private static bool IsValidHelper(DependencyObject obj)
        {
            if (obj == null)
            {
                return true;
            }

            // A hidden element counts as valid even if it carries a validation error, so errors on
            // collapsed parts of a form do not make the whole form invalid.
            if (obj is UIElement element && !element.IsVisible)
            {
                return true;
            }

            return !Validation.GetHasError(obj);
        }

    }
}
