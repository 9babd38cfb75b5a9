// Stands in for WPF (PresentationCore) in the tests' process on Linux, where WPF does not run: the window message hook
// of the USB device service (System.Windows.Interop.HwndSource). There are no windows here: no source, no hook.
namespace System.Windows.Interop
{
    public delegate IntPtr HwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled);

    public class HwndSource
    {
        public IntPtr Handle { get; }

        public static HwndSource FromHwnd(IntPtr hwnd) => null;

        public void AddHook(HwndSourceHook hook)
        {
        }

        public void RemoveHook(HwndSourceHook hook)
        {
        }
    }
}
