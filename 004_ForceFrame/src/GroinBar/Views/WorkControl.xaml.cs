/*
 * User control with two string dependency properties whose change callbacks copy each new value
 * into the LeftForceLabelText and RightForceLabelText elements from this control's markup. It
 * follows the same pattern as the force set control, without the boolean properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace Prirarel.RalriVex.GroinBar.Views
{
    public partial class WorkControl : UserControl
    {
        /// <summary>
        /// With a null default, the callback first runs when a non-null value is set, so the labels
        /// show their markup text until then.
        /// </summary>
        public static readonly DependencyProperty CustomLeftTextProperty =
            DependencyProperty.Register("CustomLeftText", typeof(string), typeof(WorkControl),
                new PropertyMetadata(default(string), OnCustomLeftTextChanged));

        public static readonly DependencyProperty CustomRightTextProperty =
            DependencyProperty.Register("CustomRightText", typeof(string), typeof(WorkControl),
                new PropertyMetadata(default(string), OnCustomRightTextChanged));

        public WorkControl()
        {
            InitializeComponent();
        }

        public string CustomLeftText
        {
            get => (string) GetValue(CustomLeftTextProperty);
            set => SetValue(CustomLeftTextProperty, value);
        }

        public string CustomRightText
        {
            get => (string) GetValue(CustomRightTextProperty);
            set => SetValue(CustomRightTextProperty, value);
        }

        private static void OnCustomLeftTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as WorkControl;
            // A null new value becomes null Text through "as string", which empties the label.
            control.LeftForceLabelText.Text = e.NewValue as string;
        }

        private static void OnCustomRightTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as WorkControl;
            control.RightForceLabelText.Text = e.NewValue as string;
        }
    }
}
