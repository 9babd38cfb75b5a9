/*
 * Contract for showing a view by name as a dialog, optionally with Prism NavigationParameters, and
 * for closing it. Dialogs are closable and not full size unless the caller says otherwise.
 */
using Prism.Regions;

namespace Prirarel.RalriVex.Core.Services
{
    public interface IDialogService
    {
        void ShowDialog(string view, bool isClosable = true, bool isFullSize = false);

        void ShowDialog(
            string view, NavigationParameters navigationParameters, bool isClosable = true, bool isFullSize = false);

        void CloseDialog();
    }
}
