using System.Windows.Controls;

namespace Prirarel.RalriVex.NordBord.Views
{
    /// <summary>
    /// Interaction logic for TestTypeAddControl.xaml
    /// </summary>
    public partial class TestTypeAddControl : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this class holds no logic of its own.
        /// </summary>
        public TestTypeAddControl()
        {
            InitializeComponent();
        }
    }
}
