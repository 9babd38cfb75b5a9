using Prism.Ioc;
using Prism.Modularity;
using Prirarel.RalriVex.Core.Contexts;

namespace Prirarel.RalriVex.Core.Modules
{
    public class NordBordCoreModule : IModule
    {
        public async void OnInitialized(IContainerProvider containerProvider)
        {
            var nordBordTrainingContext = containerProvider.Resolve<NordBordTrainingContext>();
            await nordBordTrainingContext.InitializeAsync();
        }
    }
}
