/*
 * WPF user control code-behind whose constructor only builds the elements its XAML markup
 * declares.
 */
using System.Windows.Controls;

namespace Prirarel.RalriVex.NordBord.Views
{
    /// <summary>
    /// Interaction logic for AthletePositionControl.xaml
    /// </summary>
    public partial class AthletePositionControl : UserControl
    {
        public AthletePositionControl()
        {
            InitializeComponent();
        }
    }
}
