using System.Windows.Controls;

namespace Prirarel.RalriVex.NordBord.Views
{
    /// <summary>
    /// Interaction logic for DeviceAddControl.xaml
    /// </summary>
    public partial class DeviceAddControl : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this class holds no logic of its own.
        /// </summary>
        public DeviceAddControl()
        {
            InitializeComponent();
        }
    }
}
