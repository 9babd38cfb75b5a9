namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for DataPairControl.xaml
    /// </summary>
    public partial class DataPairControl
    {
        public DataPairControl()
        {
            InitializeComponent();
        }
    }
}
