namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for SettingsDialogDeviceControl.xaml
    /// </summary>
    public partial class SettingsDialogDeviceControl
    {
        public SettingsDialogDeviceControl()
        {
            InitializeComponent();
        }
    }
}
