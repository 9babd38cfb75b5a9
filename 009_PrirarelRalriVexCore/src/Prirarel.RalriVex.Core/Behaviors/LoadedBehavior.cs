/*
 * Attached properties that run an ICommand when a FrameworkElement raises Loaded (Command) or
 * Unloaded (UnloadedCommand). Setting either property first hooks the event once; the handler
 * reads the property's value at event time, so a later rebinding changes which command runs
 * without adding handlers. The command runs with a null parameter and only when CanExecute(null)
 * is true.
 */
using System.Windows;
using System.Windows.Input;

namespace Prirarel.RalriVex.Core.Behaviors
{
    /// <summary>
    /// Runs a command of the view model when its view is loaded (behaviors:LoadedBehavior.Command="{Binding
    /// LoadedCommand}"): the views' Loaded/Initialize commands; and when it is unloaded
    /// (behaviors:LoadedBehavior.UnloadedCommand="{Binding UnloadedCommand}").
    /// </summary>
    public static class LoadedBehavior
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached(
            "Command", typeof(ICommand), typeof(LoadedBehavior), new PropertyMetadata(null, CommandChanged));

        public static readonly DependencyProperty UnloadedCommandProperty = DependencyProperty.RegisterAttached(
            "UnloadedCommand", typeof(ICommand), typeof(LoadedBehavior), new PropertyMetadata(null, UnloadedCommandChanged));

        public static ICommand GetCommand(DependencyObject obj) => (ICommand)obj.GetValue(CommandProperty);

        public static void SetCommand(DependencyObject obj, ICommand value) => obj.SetValue(CommandProperty, value);

        public static ICommand GetUnloadedCommand(DependencyObject obj) => (ICommand)obj.GetValue(UnloadedCommandProperty);

        public static void SetUnloadedCommand(DependencyObject obj, ICommand value) => obj.SetValue(UnloadedCommandProperty, value);

        private static void CommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Subscribes only on a change from null, e.g. when a binding first supplies a command;
            // a change from one command to another keeps the one existing handler, and targets
            // that are not FrameworkElements are ignored.
            if (d is FrameworkElement element && e.OldValue == null)
            {
                element.Loaded += (sender, args) => Execute(GetCommand(element));
            }
        }

        private static void UnloadedCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement element && e.OldValue == null)
            {
                element.Unloaded += (sender, args) => Execute(GetUnloadedCommand(element));
            }
        }

        private static void Execute(ICommand command)
        {
            // A null command does nothing.
            if (command?.CanExecute(null) == true)
            {
                command.Execute(null);
            }
        }
    }
}
