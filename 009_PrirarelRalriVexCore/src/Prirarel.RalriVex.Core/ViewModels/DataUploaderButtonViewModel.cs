/*
 * Exposes a launch command for a data uploader window and keeps a count of such windows, which the
 * window's Closed handler lowers. The command's can-execute check returns false, so the command
 * stays disabled and any control bound to it shows as unavailable.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;
using Prirarel.RalriVex.Core.Services;
using Prirarel.RalriVex.Core.Views;

namespace Prirarel.RalriVex.Core.ViewModels
{
    [SuppressMessage(
        "Microsoft.Naming",
        "CA1710:IdentifiersShouldHaveCorrectSuffix",
        Justification = "Warning CA1710 : The type name DataUploaderButtonViewModel should not contain Collection")]
    internal partial class DataUploaderButtonViewModel : BindableBase
    {
        private int windowCount;

        public DataUploaderButtonViewModel()
        {
            // 本仕様や表示要件が固まってないので当面はUIに出ないようにして先行実装のみ(CWY2-1624 仕様または表示要件未決)
            this.LaunchDataUploaderWindowCommand = new DelegateCommand(this.LaunchDataUploaderWindow, this.CanLaunchDataUploaderWindow);
        }

        public ICommand LaunchDataUploaderWindowCommand { get; }

        private bool CanLaunchDataUploaderWindow()
        {
            // DelegateCommand consults this method for CanExecute, so returning false means the
            // command never runs.
            return false;
        }

        private void DataUploader_Closed(object o, EventArgs e)
        {
            this.windowCount--;
        }
    }
}
