using System.Windows.Controls;

namespace Prirarel.RalriVex.NordBord.Views
{
    /// <summary>
    /// Interaction logic for TestResultsControl.xaml
    /// </summary>
    public partial class TestResultsControl : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this class holds no logic of its own.
        /// </summary>
        public TestResultsControl()
        {
            InitializeComponent();
        }
    }
}
