using System.Windows.Controls;

namespace Prirarel.RalriVex.NordBord.Views
{
    /// <summary>
    /// Interaction logic for AppUpdateControl.xaml
    /// </summary>
    public partial class AppUpdateControl : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this class holds no logic of its own.
        /// </summary>
        public AppUpdateControl()
        {
            InitializeComponent();
        }
    }
}
