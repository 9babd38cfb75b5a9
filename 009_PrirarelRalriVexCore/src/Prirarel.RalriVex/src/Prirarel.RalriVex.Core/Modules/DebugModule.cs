using Prism.Ioc;
using Prism.Modularity;
using Prirarel.RalriVex.Core.ViewModels;

namespace Prirarel.RalriVex.Core.Modules
{
    public class DebugModule : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // The data uploader's charts: the one view model the data uploader draws in (ICharts) and shows.
            containerRegistry.RegisterSingleton<DataUploaderChartsControlViewModel>();
            containerRegistry.Register<ICharts, DataUploaderChartsControlViewModel>();
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            containerProvider.Resolve<DataUploaderChartsControlViewModel>();
        }
    }
}
