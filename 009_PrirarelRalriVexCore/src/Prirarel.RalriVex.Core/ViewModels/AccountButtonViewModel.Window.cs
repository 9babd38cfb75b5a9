/*
 * Opens the response log window, counting open windows and raising IsLogShown, which depends on
 * that count; ResponseLogWindowClosed runs on close.
 */
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.ViewModels
{
    internal partial class AccountButtonViewModel
    {
        private void ShowResponseLog()
        {
            this.responseLogWindowCount++;
            this.RaisePropertyChanged(nameof(this.IsLogShown));
            ToolWindow.Show<ResponseLogWindowViewModel>(
                "Response Log", nameof(ResponseLogWindowViewModel.ResponseLog), nameof(IResponseLogItem.Message), this.ResponseLogWindowClosed);
        }
    }
}
