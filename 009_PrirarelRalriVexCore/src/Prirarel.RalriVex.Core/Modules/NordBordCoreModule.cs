/*
 * Prism module for the NordBord device services, built like the GroinBar module. It registers the
 * API, service, uploader and exporter singletons and the test history and training contexts, then
 * starts the training context's initialization.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.Core.Modules
{
    public class NordBordCoreModule : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<INordBordApiService, NordBordApiService>();
            containerRegistry.RegisterSingleton<INordBordService, NordBordService>();
            // The GroinBar module also registers these three interfaces, so the implementation a
            // resolve returns depends on which module's registration the container keeps.
            containerRegistry.RegisterSingleton<IDataUploaderService, NordBordDataUploaderService>();
            containerRegistry.RegisterSingleton<ITrainingDataUploaderService, NordBordTrainingDataUploaderService>();
            containerRegistry.RegisterSingleton<IDataExporterService, NordBordDataExporterService>();

            containerRegistry.RegisterSingleton<NordBordTestHistoryContext>();
            // The training context is the test context too: one instance answers both types.
            containerRegistry.RegisterSingleton<NordBordTrainingContext>();
            containerRegistry.Register<NordBordTestContext, NordBordTrainingContext>();
        }

        /// <summary>
        /// Prism does not await this async void method, so the training context may still be
        /// initializing while later modules load.
        /// </summary>
        public async void OnInitialized(IContainerProvider containerProvider)
        {
            var nordBordTrainingContext = containerProvider.Resolve<NordBordTrainingContext>();
            await nordBordTrainingContext.InitializeAsync();
        }
    }
}
