using System.Windows;
using System.Windows.Input;

namespace Prirarel.RalriVex.Core.Behaviors
{
    /// <summary>
    /// Runs a command of the view model when its view is loaded (behaviors:LoadedBehavior.Command="{Binding
    /// LoadedCommand}"): the views' Loaded/Initialize commands.
    /// </summary>
    public static class LoadedBehavior
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached(
            "Command", typeof(ICommand), typeof(LoadedBehavior), new PropertyMetadata(null, CommandChanged));

        public static ICommand GetCommand(DependencyObject obj) => (ICommand)obj.GetValue(CommandProperty);

        public static void SetCommand(DependencyObject obj, ICommand value) => obj.SetValue(CommandProperty, value);

        private static void CommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement element && e.OldValue == null)
            {
                element.Loaded += Element_Loaded;
            }
        }

        private static void Element_Loaded(object sender, RoutedEventArgs e)
        {
            var command = GetCommand((DependencyObject)sender);
            if (command?.CanExecute(null) == true)
            {
                command.Execute(null);
            }
        }
    }
}
