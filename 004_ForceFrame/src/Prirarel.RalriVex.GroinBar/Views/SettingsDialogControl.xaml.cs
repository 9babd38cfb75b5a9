/*
 * Code-behind for the settings dialog's WPF user control, with all layout defined in XAML.
 */
using System.Windows.Controls;

namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for SettingsDialogControl.xaml
    /// </summary>
    public partial class SettingsDialogControl : UserControl
    {
        public SettingsDialogControl()
        {
            // Loads the markup-defined content; the constructor adds no behaviour beyond that.
            InitializeComponent();
        }
    }
}
