namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for TestButtonsControl.xaml
    /// </summary>
    public partial class TestButtonsControl
    {
        public TestButtonsControl()
        {
            InitializeComponent();
        }
    }
}
