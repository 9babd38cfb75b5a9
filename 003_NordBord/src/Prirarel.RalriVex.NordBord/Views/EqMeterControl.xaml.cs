using System.Windows.Controls;

namespace Prirarel.RalriVex.NordBord.Views
{
    /// <summary>
    /// Interaction logic for EqMeterControl.xaml
    /// </summary>
    public partial class EqMeterControl : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this class holds no logic of its own.
        /// </summary>
        public EqMeterControl()
        {
            InitializeComponent();
        }
    }
}
