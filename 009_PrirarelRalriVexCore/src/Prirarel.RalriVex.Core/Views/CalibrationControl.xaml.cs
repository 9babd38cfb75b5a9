/*
 * Code-behind for a calibration UserControl that exposes a nullable IsNordBord property and
 * forwards each change of it to its CalibrationControlViewModel. The forwarding happens only
 * inside the change callback.
 */
using System.Windows;
using System.Windows.Controls;
using Prirarel.RalriVex.Core.ViewModels;

namespace Prirarel.RalriVex.Core.Views
{
    /// <summary>
    /// A UserControl for the CalibrationControl view.
    /// </summary>
    public partial class CalibrationControl : UserControl
    {
        /// <summary>
        /// Identifies the <see cref="IsNordBord" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsNordBordProperty = DependencyProperty.Register(
            "IsNordBord", typeof(bool?), typeof(CalibrationControl), new PropertyMetadata((o, e) =>
            {
                // The value is pushed only when the DataContext is already a
                // CalibrationControlViewModel at the moment of the change; a null value is passed
                // on as false.
                if (((o as FrameworkElement)?.DataContext is CalibrationControlViewModel viewmodel)) 
                    viewmodel.IsNordBord = e.NewValue as bool? ?? false;
                
            }));

        /// <summary>
        /// Setting this from XAML or a binding triggers the callback above.
        /// </summary>
        public bool? IsNordBord
        {
            get => (bool?) GetValue(IsNordBordProperty);
            set => SetValue(IsNordBordProperty, value);
        }

        public CalibrationControl()
        {
            InitializeComponent();
        }
    }
}
