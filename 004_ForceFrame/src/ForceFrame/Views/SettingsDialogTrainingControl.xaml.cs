namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for SettingsDialogTrainingControl.xaml
    /// </summary>
    public partial class SettingsDialogTrainingControl
    {
        public SettingsDialogTrainingControl()
        {
            InitializeComponent();
        }
    }
}
