/*
 * Code-behind for the training progress result summary view, with no logic beyond loading its
 * markup.
 */
using System.Windows.Controls;

namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// TrainingProgressResultSummaryControl.xaml の相互作用ロジック
    /// </summary>
    public partial class TrainingProgressResultSummaryControl : UserControl
    {
        public TrainingProgressResultSummaryControl()
        {
            InitializeComponent();
        }
    }
}
