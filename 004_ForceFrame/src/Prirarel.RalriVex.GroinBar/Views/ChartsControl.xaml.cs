namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for ChartsControl.xaml
    /// </summary>
    public partial class ChartsControl
    {
        public ChartsControl()
        {
            InitializeComponent();
        }
    }
}
