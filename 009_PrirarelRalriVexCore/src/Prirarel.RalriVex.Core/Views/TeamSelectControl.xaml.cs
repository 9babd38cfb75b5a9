using System.Windows.Controls;

namespace Prirarel.RalriVex.Core.Views
{
    /// <summary>
    /// Interaction logic for TeamSelectControl.xaml
    /// </summary>
    public partial class TeamSelectControl : UserControl
    {
        public TeamSelectControl()
        {
            InitializeComponent();
        }
    }
}
