/*
 * Opens the offline queue window, listing the Value of OfflineList; Dialog_Offline_Closed runs
 * when it closes.
 */
namespace Prirarel.RalriVex.Core.ViewModels
{
    internal partial class OfflineButtonViewModel
    {
        private void LaunchOfflineServiceWindow()
        {
            this.offlineWindowCount++;
            ToolWindow.Show<OfflineWindowViewModel>(
                "Offline Queue", nameof(OfflineWindowViewModel.OfflineList) + ".Value", null, this.Dialog_Offline_Closed);
        }
    }
}
