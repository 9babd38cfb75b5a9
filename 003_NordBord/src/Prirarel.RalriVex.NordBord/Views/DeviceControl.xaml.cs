using System.Windows.Controls;

namespace Prirarel.RalriVex.NordBord.Views
{
    /// <summary>
    /// Interaction logic for DeviceControl.xaml
    /// </summary>
    public partial class DeviceControl : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this class holds no logic of its own.
        /// </summary>
        public DeviceControl()
        {
            InitializeComponent();
        }
    }
}
