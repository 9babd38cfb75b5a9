namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for CulturesControl.xaml
    /// </summary>
    public partial class CulturesControl
    {
        public CulturesControl()
        {
            InitializeComponent();
        }
    }
}
