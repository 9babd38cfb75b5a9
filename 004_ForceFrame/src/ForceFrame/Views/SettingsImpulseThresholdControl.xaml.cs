namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for SettingsImpulseThresholdControl.xaml
    /// </summary>
    public partial class SettingsImpulseThresholdControl
    {
        public SettingsImpulseThresholdControl()
        {
            InitializeComponent();
        }
    }
}
