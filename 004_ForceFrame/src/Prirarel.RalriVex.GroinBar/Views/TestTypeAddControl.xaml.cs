namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for TestTypeAddControl.xaml
    /// </summary>
    public partial class TestTypeAddControl
    {
        public TestTypeAddControl()
        {
            InitializeComponent();
        }
    }
}
