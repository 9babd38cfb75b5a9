using System.Windows.Controls;

namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for ProgramControl.xaml
    /// </summary>
    public partial class ProgramControl : UserControl
    {
        public ProgramControl()
        {
            // Loads the XAML markup; without it the control shows nothing.
            InitializeComponent();
        }
    }
}
