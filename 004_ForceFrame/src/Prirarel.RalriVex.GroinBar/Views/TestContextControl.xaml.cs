using System.Windows.Controls;

namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for TestContextControl.xaml
    /// </summary>
    public partial class TestContextControl : UserControl
    {
        public TestContextControl()
        {
            // Builds the visual tree from XAML; named elements stay null otherwise.
            InitializeComponent();
        }
    }
}
