/*
 * Code-behind for a WPF user control whose constructor only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Prirarel.RalriVex.Core.Views
{
    public partial class ExerciseConfigVideoControl : UserControl
    {
        public ExerciseConfigVideoControl()
        {
            InitializeComponent();
        }
    }
}
