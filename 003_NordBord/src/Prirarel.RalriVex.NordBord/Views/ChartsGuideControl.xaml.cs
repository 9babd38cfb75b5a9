using System.Windows.Controls;

namespace Prirarel.RalriVex.NordBord.Views
{
    /// <summary>
    /// Interaction logic for ChartsGuideControl.xaml
    /// </summary>
    public partial class ChartsGuideControl : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this class holds no logic of its own.
        /// </summary>
        public ChartsGuideControl()
        {
            InitializeComponent();
        }
    }
}
