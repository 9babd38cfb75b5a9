namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for SettingsDialogSupportControl.xaml
    /// </summary>
    public partial class SettingsDialogSupportControl
    {
        public SettingsDialogSupportControl()
        {
            InitializeComponent();
        }
    }
}
