using System.Windows.Controls;

namespace Prirarel.RalriVex.NordBord.Views
{
    /// <summary>
    /// Interaction logic for ChartsControl.xaml
    /// </summary>
    public partial class ChartsControl : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this class holds no logic of its own.
        /// </summary>
        public ChartsControl()
        {
            InitializeComponent();
        }
    }
}
