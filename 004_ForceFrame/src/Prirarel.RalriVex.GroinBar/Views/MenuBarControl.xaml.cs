namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for MenuBarControl.xaml
    /// </summary>
    public partial class MenuBarControl
    {
        public MenuBarControl()
        {
            InitializeComponent();
        }
    }
}
