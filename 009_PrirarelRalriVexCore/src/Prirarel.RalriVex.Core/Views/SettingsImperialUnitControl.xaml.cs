/*
 * Code-behind of the imperial unit settings control; it only loads its XAML layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Prirarel.RalriVex.Core.Views
{
    /// <summary>
    /// Interaction logic for SettingsImperialUnitControl.xaml
    /// </summary>
    public partial class SettingsImperialUnitControl : UserControl
    {
        public SettingsImperialUnitControl()
        {
            InitializeComponent();
        }
    }
}
