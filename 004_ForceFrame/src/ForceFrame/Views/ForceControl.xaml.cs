namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for ForceControl.xaml
    /// </summary>
    public partial class ForceControl
    {
        public ForceControl()
        {
            InitializeComponent();
        }
    }
}
