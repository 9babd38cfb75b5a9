/*
 * Code-behind for a WPF user control; its constructor only loads the paired XAML markup.
 */
using System.Windows.Controls;

namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// TestResultsControl.xaml の相互作用ロジック
    /// </summary>
    public partial class TestResultsControl : UserControl
    {
        public TestResultsControl()
        {
            InitializeComponent();
        }
    }
}
