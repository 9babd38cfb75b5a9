/*
 * Code-behind for a WPF user control with no logic beyond loading its XAML-defined layout.
 */
using System.Windows.Controls;

namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// TrainingProgramControl.xaml の相互作用ロジック
    /// </summary>
    public partial class TrainingProgramControl : UserControl
    {
        public TrainingProgramControl()
        {
            InitializeComponent();
        }


    }
}
