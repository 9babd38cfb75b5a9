/*
 * Gives the offline service window the same setup as the data uploader button: a launch command
 * gated by a can-execute check that returns false, and a count of open offline windows that the
 * Closed handler decrements.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;

namespace Prirarel.RalriVex.Core.ViewModels
{
    /// <summary>
    /// GPSオフラインサービスボタンViewModel
    /// </summary>
    [SuppressMessage(
        "Microsoft.Naming",
        "CA1710:IdentifiersShouldHaveCorrectSuffix",
        Justification = "Warning CA1710 : The type name OfflineButtonViewModel should not contain Collection")]
    internal partial class OfflineButtonViewModel : BindableBase
    {
        private int offlineWindowCount;

        public OfflineButtonViewModel()
        {
            // 本仕様や表示要件が固まってないので当面はUIに出ないようにして先行実装のみ(CWY2-1624 仕様または表示要件未決)
            this.LaunchOfflineServiceWindowCommand = new DelegateCommand(this.LaunchOfflineServiceWindow, this.CanLaunchOfflineServiceWindow);
        }

        public ICommand LaunchOfflineServiceWindowCommand { get; }

        private bool CanLaunchOfflineServiceWindow()
        {
            return false;
        }

        /// <summary>
        /// Runs once for each closed offline window and lowers offlineWindowCount by one, with no
        /// floor at zero.
        /// </summary>
        private void Dialog_Offline_Closed(object o, EventArgs e)
        {
            this.offlineWindowCount--;
        }
    }
}
