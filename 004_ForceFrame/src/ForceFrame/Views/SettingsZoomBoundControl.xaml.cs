namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for SettingsZoomBoundControl.xaml
    /// </summary>
    public partial class SettingsZoomBoundControl
    {
        public SettingsZoomBoundControl()
        {
            InitializeComponent();
        }
    }
}
