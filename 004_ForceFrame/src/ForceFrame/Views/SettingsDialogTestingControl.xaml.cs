namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for SettingsDialogTestingControl.xaml
    /// </summary>
    public partial class SettingsDialogTestingControl
    {
        public SettingsDialogTestingControl()
        {
            InitializeComponent();
        }
    }
}
