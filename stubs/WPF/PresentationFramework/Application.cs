// Stands in for WPF (PresentationFramework) in the tests' process on Linux, where WPF does not run: the members the
// code below the views calls. The application is running (with no resources and no window); collections need no
// binding synchronisation without views.
using System.Collections;

namespace System.Windows
{
    public class Application : Threading.DispatcherObject
    {
        public static Application Current { get; } = new Application();

        public Window MainWindow { get; set; }

        public object TryFindResource(object resourceKey) => null;

        public void Shutdown()
        {
        }
    }

    public class Window : DependencyObject
    {
    }
}

namespace System.Windows.Data
{
    public static class BindingOperations
    {
        public static void EnableCollectionSynchronization(IEnumerable collection, object lockObject)
        {
        }
    }
}

namespace System.Windows.Interop
{
    /// <summary>The window handle of a window: none here (the tests' process has no windows).</summary>
    public sealed class WindowInteropHelper
    {
        public WindowInteropHelper(Window window)
        {
        }

        public IntPtr Handle => IntPtr.Zero;
    }
}

namespace System.Windows.Controls
{
    /// <summary>A binding's validation error (the training program builder's ErrorCommand): no view raises it here.</summary>
    public class ValidationErrorEventArgs : RoutedEventArgs
    {
    }
}
