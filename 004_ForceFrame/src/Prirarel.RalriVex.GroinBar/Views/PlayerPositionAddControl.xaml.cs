namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for PlayerPositionAddControl.xaml
    /// </summary>
    public partial class PlayerPositionAddControl
    {
        public PlayerPositionAddControl()
        {
            InitializeComponent();
        }
    }
}
