/*
 * User control whose code-behind exposes two string dependency properties and two boolean ones.
 * The string values are pushed into the LeftForceLabelText and RightForceLabelText elements
 * declared in its markup. A value set by code or by binding goes through SetValue, and WPF then
 * calls the registered static callback when the value changes. That callback writes the new string
 * straight into the matching label.
 */
using System.Windows;
using System.Windows.Controls;

namespace Prirarel.RalriVex.GroinBar.Views
{
    public partial class ForceSetFullControl : UserControl
    {
        /// <summary>
        /// The default is null, and WPF runs the callback only when the value changes, so the label
        /// keeps its markup text until CustomLeftText is first set to a non-null string.
        /// </summary>
        public static readonly DependencyProperty CustomLeftTextProperty =
            DependencyProperty.Register("CustomLeftText", typeof(string), typeof(ForceSetFullControl),
                new PropertyMetadata(default(string), OnCustomLeftTextChanged));

        public static readonly DependencyProperty CustomRightTextProperty =
            DependencyProperty.Register("CustomRightText", typeof(string), typeof(ForceSetFullControl),
                new PropertyMetadata(default(string), OnCustomRightTextChanged));

        /// <summary>
        /// NewStyle and IsTrainingMode register no change callback, so nothing in this code reacts
        /// when they change; both default to false.
        /// </summary>
        public static readonly DependencyProperty NewStyleProperty =
            DependencyProperty.Register("NewStyle", typeof(bool), typeof(ForceSetFullControl),
                new PropertyMetadata(false));

        public static readonly DependencyProperty IsTrainingModeProperty =
            DependencyProperty.Register("IsTrainingMode", typeof(bool), typeof(ForceSetFullControl),
                new PropertyMetadata(false));


        public ForceSetFullControl()
        {
            InitializeComponent();
        }

        #region プロパティ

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

        public bool NewStyle
        {
            get => (bool) GetValue(NewStyleProperty);
            set => SetValue(NewStyleProperty, value);
        }

        public bool IsTrainingMode
        {
            get => (bool) GetValue(IsTrainingModeProperty);
            set => SetValue(IsTrainingModeProperty, value);
        }

        #endregion

        #region イベント

        /// <summary>
        /// A static callback shared by every instance reaches that instance's label through the
        /// object passed in as d.
        /// </summary>
        private static void OnCustomLeftTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ForceSetFullControl;
            // Because of "as string", a null new value becomes null Text, which clears the label.
            control.LeftForceLabelText.Text = e.NewValue as string;
        }

        private static void OnCustomRightTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ForceSetFullControl;
            control.RightForceLabelText.Text = e.NewValue as string;
        }

        #endregion
    }
}
