/*
 * Code-behind of the environment settings control; it only loads its XAML layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Prirarel.RalriVex.Core.Views
{
    /// <summary>
    /// Interaction logic for EnvironmentSettingsControl.xaml
    /// </summary>
    public partial class EnvironmentSettingsControl : UserControl
    {
        public EnvironmentSettingsControl()
        {
            InitializeComponent();
        }
    }
}
