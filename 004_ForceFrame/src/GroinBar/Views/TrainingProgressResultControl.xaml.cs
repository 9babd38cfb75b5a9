/*
 * Code-behind for the training progress result view, with no logic beyond loading its markup.
 */
using System.Windows.Controls;

namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// TrainingProgressResultControl.xaml の相互作用ロジック
    /// </summary>
    public partial class TrainingProgressResultControl : UserControl
    {
        public TrainingProgressResultControl()
        {
            InitializeComponent();
        }
    }
}
