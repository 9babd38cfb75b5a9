/*
 * Code-behind for a WPF user control; its constructor does nothing but load the paired XAML
 * markup.
 */
using System.Windows.Controls;

namespace Prirarel.RalriVex.NordBord.Views
{
    /// <summary>
    /// Interaction logic for SettingsDialogTestingControl.xaml
    /// </summary>
    public partial class SettingsDialogTestingControl : UserControl
    {
        public SettingsDialogTestingControl()
        {
            InitializeComponent();
        }
    }
}
