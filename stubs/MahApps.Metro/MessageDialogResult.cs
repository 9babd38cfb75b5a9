// Stands in for MahApps.Metro: MahApps.Metro.Controls.Dialogs, a namespace three files name (with no member called).
namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogResult
    {
        Canceled = -1,
        Negative = 0,
        Affirmative = 1,
    }
}
