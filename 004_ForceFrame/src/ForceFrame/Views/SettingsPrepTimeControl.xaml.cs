namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for SettingsPrepTimeControl.xaml
    /// </summary>
    public partial class SettingsPrepTimeControl
    {
        public SettingsPrepTimeControl()
        {
            InitializeComponent();
        }
    }
}
