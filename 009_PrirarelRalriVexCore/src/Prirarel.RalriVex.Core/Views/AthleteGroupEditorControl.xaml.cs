/*
 * Code-behind for a UserControl whose constructor only loads its XAML layout and has no logic of
 * its own.
 */
using System.Windows.Controls;

namespace Prirarel.RalriVex.Core.Views
{
    /// <summary>
    /// AthleteGroupEditorControl.xaml 的交互逻辑
    /// </summary>
    public partial class AthleteGroupEditorControl : UserControl
    {
        public AthleteGroupEditorControl()
        {
            InitializeComponent();
        }
    }
}
