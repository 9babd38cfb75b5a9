/*
 * Code-behind for a UserControl whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Prirarel.RalriVex.Core.Views
{
    public partial class AthleteEditorControl : UserControl
    {
        public AthleteEditorControl()
        {
            InitializeComponent();
        }
    }
}
