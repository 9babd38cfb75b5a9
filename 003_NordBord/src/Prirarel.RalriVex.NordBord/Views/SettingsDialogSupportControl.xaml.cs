/*
 * WPF user control code-behind holding no behaviour of its own.
 */
using System.Windows.Controls;

namespace Prirarel.RalriVex.NordBord.Views
{
    /// <summary>
    /// Interaction logic for SettingsDialogSupportControl.xaml
    /// </summary>
    public partial class SettingsDialogSupportControl : UserControl
    {
        public SettingsDialogSupportControl()
        {
            // Builds the element tree from the markup.
            InitializeComponent();
        }
    }
}
