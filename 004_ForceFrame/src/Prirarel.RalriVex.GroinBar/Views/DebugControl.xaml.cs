namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for DebugControl.xaml
    /// </summary>
    public partial class DebugControl
    {
        public DebugControl()
        {
            InitializeComponent();
        }
    }
}
