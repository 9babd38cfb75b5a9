using Prism.Ioc;
using Prism.Modularity;
using Prirarel.RalriVex.Core.ViewModels;

namespace Prirarel.RalriVex.Core.Modules
{
    public class DebugModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            containerProvider.Resolve<DataUploaderChartsControlViewModel>();
        }
    }
}
