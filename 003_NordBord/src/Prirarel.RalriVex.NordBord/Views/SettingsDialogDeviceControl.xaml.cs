/*
 * A WPF user control with no code logic here: its constructor only loads the layout from XAML.
 */
using System.Windows.Controls;

namespace Prirarel.RalriVex.NordBord.Views
{
    /// <summary>
    /// Interaction logic for SettingsDialogDeviceControl.xaml
    /// </summary>
    public partial class SettingsDialogDeviceControl : UserControl
    {
        public SettingsDialogDeviceControl()
        {
            InitializeComponent();
        }
    }
}
