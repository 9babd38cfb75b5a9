namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for AppUpdateControl.xaml
    /// </summary>
    public partial class AppUpdateControl
    {
        public AppUpdateControl()
        {
            InitializeComponent();
        }
    }
}
