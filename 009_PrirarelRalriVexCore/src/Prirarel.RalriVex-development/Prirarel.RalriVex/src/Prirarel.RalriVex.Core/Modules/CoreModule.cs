using Prism.Ioc;
using Prism.Modularity;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.Core.Modules
{
    public class CoreModule : IModule
    {
        public async void OnInitialized(IContainerProvider containerProvider)
        {
            var athleteContext = containerProvider.Resolve<AthleteContext>();
            await athleteContext.InitializeAsync();

            containerProvider.Resolve<IOfflineService>();
        }
    }
}
