/*
 * A WPF user control whose code-behind only constructs it from its XAML markup, adding nothing.
 */
using System.Windows.Controls;

namespace Prirarel.RalriVex.NordBord.Views
{
    /// <summary>
    /// Interaction logic for TrainingProgramBuilderControl.xaml
    /// </summary>
    public partial class TrainingProgramBuilderControl : UserControl
    {
        public TrainingProgramBuilderControl()
        {
            InitializeComponent();
        }
    }
}
