/*
 * WPF user control code-behind whose constructor only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for TrainingContextControl.xaml
    /// </summary>
    public partial class TrainingContextControl : UserControl
    {
        public TrainingContextControl()
        {
            // Without this generated call, none of the XAML content gets built.
            InitializeComponent();
        }
    }
}
