/*
 * WPF user control code-behind with no logic.
 */
using System.Windows.Controls;

namespace Prirarel.RalriVex.NordBord.Views
{
    /// <summary>
    /// Interaction logic for SettingsImpulseThresholdControl.xaml
    /// </summary>
    public partial class SettingsImpulseThresholdControl : UserControl
    {
        public SettingsImpulseThresholdControl()
        {
            // Loads the XAML; named elements stay null until this call.
            InitializeComponent();
        }
    }
}
