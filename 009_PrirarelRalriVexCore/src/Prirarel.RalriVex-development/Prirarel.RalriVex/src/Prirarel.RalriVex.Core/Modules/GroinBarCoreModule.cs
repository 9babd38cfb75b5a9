using Prism.Ioc;
using Prism.Modularity;
using Prirarel.RalriVex.Core.Contexts;

namespace Prirarel.RalriVex.Core.Modules
{
    public class GroinBarCoreModule : IModule
    {
        public async void OnInitialized(IContainerProvider containerProvider)
        {
            var groinBarTrainingContext = containerProvider.Resolve<GroinBarTrainingContext>();
            await groinBarTrainingContext.InitializeAsync();
        }
    }
}
