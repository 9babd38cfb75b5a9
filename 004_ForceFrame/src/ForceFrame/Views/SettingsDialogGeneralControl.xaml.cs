namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for SettingsDialogGeneralControl.xaml
    /// </summary>
    public partial class SettingsDialogGeneralControl
    {
        public SettingsDialogGeneralControl()
        {
            InitializeComponent();
        }
    }
}
