/*
 * Constructor-only code-behind that loads the markup for the training program start overlay.
 */
using System.Windows.Controls;

namespace Prirarel.RalriVex.GroinBar.Views
{
    public partial class TrainingProgramStartOverlayControl : UserControl
    {
        public TrainingProgramStartOverlayControl()
        {
            InitializeComponent();
        }
    }
}
