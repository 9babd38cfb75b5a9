/*
 * Code-behind of the left side bar popup control; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Prirarel.RalriVex.Core.Views
{
    /// <summary>
    /// Interaction logic for LeftSideBarPopupControl.xaml
    /// </summary>
    public partial class LeftSideBarPopupControl : UserControl
    {
        public LeftSideBarPopupControl()
        {
            InitializeComponent();
        }
    }
}
