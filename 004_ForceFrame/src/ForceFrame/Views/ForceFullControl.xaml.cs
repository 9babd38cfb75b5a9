/*
 * Code-behind for a WPF control that loads its XAML and exposes three dependency properties: a
 * nullable string, CustomText, and two booleans, NewStyle and IsTrainingMode, both defaulting to
 * false. Only CustomText has a change callback, which copies each new value into the
 * ForceLabelText element. The two booleans do nothing in this file.
 */
using System.Windows;
using System.Windows.Controls;

namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for ForceFullControl.xaml
    /// </summary>
    public partial class ForceFullControl
    {
        /// <summary>
        /// Because the default is null, the callback first runs when a non-null value is set, and
        /// until then the label keeps whatever text it already had.
        /// </summary>
        public static readonly DependencyProperty CustomTextProperty =
            DependencyProperty.Register(
                nameof(CustomText),
                typeof(string),
                typeof(ForceFullControl),
                new PropertyMetadata(null, OnCustomTextChanged)
            );

        public static readonly DependencyProperty NewStyleProperty =
            DependencyProperty.Register(
                nameof(NewStyle),
                typeof(bool),
                typeof(ForceFullControl),
                new PropertyMetadata(false)
            );

        public static readonly DependencyProperty IsTrainingModeProperty =
            DependencyProperty.Register(
                nameof(IsTrainingMode),
                typeof(bool),
                typeof(ForceFullControl),
                new PropertyMetadata(false)
            );

        public ForceFullControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting the same string twice does not raise the callback again, since WPF fires it only
        /// when the effective value changes.
        /// </summary>
        public string? CustomText
        {
            get
            {
                return (string?)GetValue(CustomTextProperty);
            }

            set
            {
                SetValue(CustomTextProperty, value);
            }
        }

        public bool NewStyle
        {
            get
            {
                return (bool)GetValue(NewStyleProperty);
            }

            set
            {
                SetValue(NewStyleProperty, value);
            }
        }

        public bool IsTrainingMode
        {
            get
            {
                return (bool)GetValue(IsTrainingModeProperty);
            }

            set
            {
                SetValue(IsTrainingModeProperty, value);
            }
        }

        /// <summary>
        /// The handler is static, as property metadata requires, so the instance comes from d.
        /// Setting CustomText to null clears the label, because e.NewValue as string yields null.
        /// </summary>
        private static void OnCustomTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((d as ForceFullControl)!).ForceLabelText.Text = e.NewValue as string;
        }
    }
}
