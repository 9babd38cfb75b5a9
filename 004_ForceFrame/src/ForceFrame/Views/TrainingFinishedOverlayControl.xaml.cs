namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for TrainingFinishedOverlayControl.xaml
    /// </summary>
    public partial class TrainingFinishedOverlayControl
    {
        public TrainingFinishedOverlayControl()
        {
            InitializeComponent();
        }
    }
}
