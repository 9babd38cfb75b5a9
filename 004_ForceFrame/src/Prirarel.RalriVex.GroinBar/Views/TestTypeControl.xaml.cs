using System.Windows.Controls;

namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for TestTypeControl.xaml
    /// </summary>
    public partial class TestTypeControl : UserControl
    {
        public TestTypeControl()
        {
            // Loads the XAML layout; skipping it leaves the control empty.
            InitializeComponent();
        }
    }
}
