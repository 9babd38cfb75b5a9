using System.Windows.Controls;

namespace Prirarel.RalriVex.NordBord.Views
{
    /// <summary>
    /// Interaction logic for DebugControl.xaml
    /// </summary>
    public partial class DebugControl : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this class holds no logic of its own.
        /// </summary>
        public DebugControl()
        {
            InitializeComponent();
        }
    }
}
