namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for ForceSetControl.xaml
    /// </summary>
    public partial class ForceSetControl
    {
        public ForceSetControl()
        {
            InitializeComponent();
        }
    }
}
