namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for DeviceControl.xaml
    /// </summary>
    public partial class DeviceControl
    {
        public DeviceControl()
        {
            InitializeComponent();
        }
    }
}
