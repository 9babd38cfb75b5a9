/*
 * Code-behind for the training progress result view; it only loads the layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Prirarel.RalriVex.NordBord.Views
{
    /// <summary>
    /// Interaction logic for TrainingProgressResultControl.xaml
    /// </summary>
    public partial class TrainingProgressResultControl : UserControl
    {
        public TrainingProgressResultControl()
        {
            InitializeComponent();
        }
    }
}
