/*
 * Code-behind for a history view that only loads its markup in the constructor.
 */
using System.Windows.Controls;

namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    ///     HistoryControl.xaml の相互作用ロジック
    /// </summary>
    public partial class HistoryControl
    {
        public HistoryControl()
        {
            InitializeComponent();
        }
    }
}
