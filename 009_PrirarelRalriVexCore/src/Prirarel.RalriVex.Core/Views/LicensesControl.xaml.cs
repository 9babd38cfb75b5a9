/*
 * Code-behind for the licenses view that does nothing but load its markup in the constructor.
 */
using System.Windows.Controls;

namespace Prirarel.RalriVex.Core.Views
{
    /// <summary>
    ///     LicensesControl.xaml の相互作用ロジック
    /// </summary>
    public partial class LicensesControl
    {
        public LicensesControl()
        {
            InitializeComponent();
        }
    }
}
