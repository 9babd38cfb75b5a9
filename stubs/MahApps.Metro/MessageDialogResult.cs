// Stands in for MahApps.Metro: MahApps.Metro.Controls.Dialogs, a namespace three files name (with no member called);
// it holds MahApps' MessageDialogResult, with none of its values.
namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogResult
    {
    }
}
