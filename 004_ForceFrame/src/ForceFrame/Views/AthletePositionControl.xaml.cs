/*
 * Code-behind for a WPF user control whose content is defined entirely in its XAML.
 */
using System.Windows.Controls;

namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// AthletePositionControl.xaml の相互作用ロジック
    /// </summary>
    public partial class AthletePositionControl : UserControl
    {
        public AthletePositionControl()
        {
            InitializeComponent();
        }
     
    }
}
