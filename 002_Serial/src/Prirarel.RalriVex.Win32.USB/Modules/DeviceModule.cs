/*
 * Registers NordDataLogger as the single IDataLogger and USBDeviceService as the single
 * IUSBDeviceService in the Prism container; nothing runs after initialization.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prirarel.RalriVex.Win32.USB.Services;

namespace Prirarel.RalriVex.Win32.USB.Modules
{
    public class DeviceModule : IModule
    {

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IDataLogger, NordDataLogger>();
            containerRegistry.RegisterSingleton<IUSBDeviceService, USBDeviceService>();
        }
    }
}
