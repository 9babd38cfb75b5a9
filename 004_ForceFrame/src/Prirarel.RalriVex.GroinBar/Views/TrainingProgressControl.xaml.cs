namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for TrainingProgressControl.xaml
    /// </summary>
    public partial class TrainingProgressControl
    {
        public TrainingProgressControl()
        {
            InitializeComponent();
        }
    }
}
