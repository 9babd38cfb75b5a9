/*
 * Catches validation errors that bubble up from bindings inside the control and asks the save
 * command to re-evaluate whether it can execute. Nothing happens if the DataContext is not the
 * builder view model or the command is not a DelegateCommand<DependencyObject>.
 */
using System.Windows;
using System.Windows.Controls;
using Prism.Commands;
using Prirarel.RalriVex.GroinBar.ViewModels;

namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// TrainingProgramBuilderControl.xaml の相互作用ロジック
    /// </summary>
    public partial class TrainingProgramBuilderControl : UserControl
    {
        public TrainingProgramBuilderControl()
        {
            InitializeComponent();
            // Handling the event at the control level catches errors raised by any descendant
            // binding.
            AddHandler(Validation.ErrorEvent, new RoutedEventHandler(OnErrorEvent));
        }

      
        private void OnErrorEvent(object sender, RoutedEventArgs e)
        {
            // Validation.HasErrorプロパティの変更を通知する
            var args = e as ValidationErrorEventArgs;

            if (args == null)
            {
                return;
            }


            ((this.DataContext as TrainingProgramBuilderControlViewModel)?.SaveTrainingProgramCommand as DelegateCommand<DependencyObject>)?.RaiseCanExecuteChanged();
        }
    }
}
