// Stands in for WPF (PresentationCore) in the tests' process on Linux, where WPF does not run: the event arguments that
// view models' handlers take (the training program builder's drag and drop); no view raises them here.
namespace System.Windows
{
    public class RoutedEventArgs : EventArgs
    {
    }

    public sealed class DragEventArgs : RoutedEventArgs
    {
    }
}
