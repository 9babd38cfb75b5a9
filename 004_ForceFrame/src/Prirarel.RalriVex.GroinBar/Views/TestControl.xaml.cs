using System.Windows.Controls;

namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for TestControl.xaml
    /// </summary>
    public partial class TestControl : UserControl
    {
        public TestControl()
        {
            // Must run first; it creates the elements declared in XAML.
            InitializeComponent();
        }
    }
}
