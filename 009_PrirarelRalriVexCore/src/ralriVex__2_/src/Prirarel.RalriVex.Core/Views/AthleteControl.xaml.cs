/*
 * Code-behind for a UserControl that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Prirarel.RalriVex.Core.Views
{
    public partial class AthleteControl : UserControl
    {
        public AthleteControl()
        {
            InitializeComponent();
        }
    }
}
