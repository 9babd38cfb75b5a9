using System.Windows.Controls;

namespace Prirarel.RalriVex.NordBord.Views
{
    /// <summary>
    /// Interaction logic for TestButtonsControl.xaml
    /// </summary>
    public partial class TestButtonsControl : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this class holds no logic of its own.
        /// </summary>
        public TestButtonsControl()
        {
            InitializeComponent();
        }
    }
}
