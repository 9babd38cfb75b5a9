namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for EqMeterControl.xaml
    /// </summary>
    public partial class EqMeterControl
    {
        public EqMeterControl()
        {
            InitializeComponent();
        }
    }
}
