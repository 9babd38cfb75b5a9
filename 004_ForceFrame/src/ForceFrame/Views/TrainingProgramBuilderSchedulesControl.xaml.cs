/*
 * Code-behind for a WPF control with no logic of its own: the constructor only loads the
 * associated XAML through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for TrainingProgramBuilderSchedulesControl.xaml
    /// </summary>
    public partial class TrainingProgramBuilderSchedulesControl
    {
        public TrainingProgramBuilderSchedulesControl()
        {
            InitializeComponent();
        }
    }
}
