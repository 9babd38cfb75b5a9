/*
 * WPF user control code-behind with no behaviour in code.
 */
using System.Windows.Controls;

namespace Prirarel.RalriVex.NordBord.Views
{
    /// <summary>
    /// Interaction logic for TrainingFinishedOverlayControl.xaml
    /// </summary>
    public partial class TrainingFinishedOverlayControl : UserControl
    {
        public TrainingFinishedOverlayControl()
        {
            // Builds the elements from the paired markup.
            InitializeComponent();
        }
    }
}
