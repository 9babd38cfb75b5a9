/*
 * WPF user control code-behind whose constructor does nothing but load the elements declared in
 * markup.
 */
using System.Windows.Controls;

namespace Prirarel.RalriVex.NordBord.Views
{
    /// <summary>
    /// Interaction logic for TrainingProgressControl.xaml
    /// </summary>
    public partial class TrainingProgressControl : UserControl
    {
        public TrainingProgressControl()
        {
            InitializeComponent();
        }
    }
}
