/*
 * Prism module for the GroinBar device services. It registers the API, exercise config, uploader,
 * exporter and service singletons, plus the test history and training contexts. Once registration
 * is done, it starts the training context's asynchronous initialization.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.Core.Modules
{
    public class GroinBarCoreModule : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IGroinBarApiService, GroinBarApiService>();
            containerRegistry.RegisterSingleton<IGroinBarExerciseConfigService, GroinBarExerciseConfigService>();
            containerRegistry.RegisterSingleton<ITrainingProgramUploaderService, GroinBarTrainingProgramUploaderService>();
            containerRegistry.RegisterSingleton<IGroinBarService, GroinBarService>();
            // IDataUploaderService, ITrainingDataUploaderService and IDataExporterService are also
            // registered by the NordBord module, so which implementation they resolve to depends
            // on which modules the container loads and in what order.
            containerRegistry.RegisterSingleton<IDataUploaderService, GroinBarDataUploaderService>();
            containerRegistry.RegisterSingleton<ITrainingDataUploaderService, TrainingDataUploaderService>();
            containerRegistry.RegisterSingleton<IDataExporterService, GroinBarDataExporterService>();

            containerRegistry.RegisterSingleton<GroinBarTestHistoryContext>();
            // The training context is the test context too: one instance answers both types.
            containerRegistry.RegisterSingleton<GroinBarTrainingContext>();
            containerRegistry.Register<GroinBarTestContext, GroinBarTrainingContext>();
        }

        /// <summary>
        /// Prism does not wait for this async void method, so the initialization may still be
        /// running afterwards, and its failures are not reported back to the module loader.
        /// </summary>
        public async void OnInitialized(IContainerProvider containerProvider)
        {
            var groinBarTrainingContext = containerProvider.Resolve<GroinBarTrainingContext>();
            await groinBarTrainingContext.InitializeAsync();
        }
    }
}
