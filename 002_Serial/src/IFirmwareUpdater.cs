/*
 * Describes a firmware updater that compares board and local versions and, if needed, enters boot
 * mode and installs from a file path, reporting integer percent progress.
 */
using System;
using Prirarel.RalriVex.Win32.USB.Services;

namespace Prirarel.RalriVex.Win32.USB
{
    public interface IFirmwareUpdater
    {
        IVersionInfo BoardVerison { get; }
        IVersionInfo LocalVersion { get; }

        bool UpdateRequired();

        bool CanAutomaticallyEnterBootmode();

        void EnterBootmode();

        void InstallUpdate(Action<int> percentProgress, string filePath);

        void InstallUpdateFailed();
    }

    public interface IVersionInfo
    {
        string HardwareVersion { get; }
        string FirmwareVerison { get; }
    }
}
