using System.Windows.Controls;

namespace Prirarel.RalriVex.Core.Views
{
    /// <summary>
    /// Interaction logic for SettingsThemeControl.xaml
    /// </summary>
    public partial class SettingsThemeControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsThemeControl"/> class.
        /// </summary>
        public SettingsThemeControl()
        {
            InitializeComponent();
        }
    }
}
