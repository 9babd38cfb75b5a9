/*
 * Code-behind for a WPF user control, holding nothing but the constructor that loads its XAML.
 */
using System.Windows.Controls;

namespace Prirarel.RalriVex.NordBord.Views
{
    /// <summary>
    /// Interaction logic for TrainingCountDownOverlayControl.xaml
    /// </summary>
    public partial class TrainingCountDownOverlayControl : UserControl
    {
        public TrainingCountDownOverlayControl()
        {
            InitializeComponent();
        }
    }
}
