/*
 * Code-behind of the cultures picker: every selection change of the combo box runs the view
 * model's ChangeCultureCommand with no parameter, when the DataContext is a
 * CulturesControlViewModel.
 */
using System.Windows.Controls;
using Prirarel.RalriVex.NordBord.ViewModels;

namespace Prirarel.RalriVex.NordBord.Views
{
    /// <summary>
    /// Interaction logic for CulturesControl.xaml
    /// </summary>
    public partial class CulturesControl : UserControl
    {
        public CulturesControl()
        {
            InitializeComponent();
        }

        private void CulturesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as CulturesControlViewModel)?.ChangeCultureCommand.Execute(null);
        }
    }
}
