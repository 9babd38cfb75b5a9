/*
 * Code-behind of a WPF user control; beyond loading its XAML markup, it adds no code.
 */
using System.Windows.Controls;

namespace Prirarel.RalriVex.NordBord.Views
{
    /// <summary>
    /// Interaction logic for SettingsRepThresholdControl.xaml
    /// </summary>
    public partial class SettingsRepThresholdControl : UserControl
    {
        public SettingsRepThresholdControl()
        {
            InitializeComponent();
        }
    }
}
