/*
 * Code-behind for the experimental settings UserControl, holding nothing beyond its constructor,
 * which loads the XAML layout.
 */
using System.Windows.Controls;

namespace Prirarel.RalriVex.Core.Views
{
    /// <summary>
    /// Interaction logic for SettingsDialogExperimentalControl.xaml
    /// </summary>
    public partial class SettingsDialogExperimentalControl : UserControl
    {
        public SettingsDialogExperimentalControl()
        {
            InitializeComponent();
        }
    }
}
