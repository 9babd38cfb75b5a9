namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for SettingsRepThresholdControl.xaml
    /// </summary>
    public partial class SettingsRepThresholdControl
    {
        public SettingsRepThresholdControl()
        {
            InitializeComponent();
        }
    }
}
