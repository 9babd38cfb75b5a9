namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for TrainingCountDownOverlayControl.xaml
    /// </summary>
    public partial class TrainingCountDownOverlayControl
    {
        public TrainingCountDownOverlayControl()
        {
            InitializeComponent();
        }
    }
}
