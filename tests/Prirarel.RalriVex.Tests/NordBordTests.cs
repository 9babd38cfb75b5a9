using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using Akavache;
using Akavache.Sqlite3;
using Prism.Ioc;
using Reactive.Bindings;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Modules;
using Prirarel.RalriVex.Core.Services;
using Prirarel.RalriVex.NordBord.ViewModels;
using Prirarel.RalriVex.Win32.USB.Modules;
using Xunit;
using Environment = Prirarel.RalriVex.Core.Models.Environment;

namespace Prirarel.RalriVex.Tests
{
    /// <summary>
    /// The NordBord program's view models as its App and modules join them (the views themselves are WPF: only their
    /// names are read, from the assemblies' metadata).
    /// </summary>
    [Collection("BlobCache")]
    public class NordBordTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ralrivex-tests-" + Guid.NewGuid().ToString("N"));

        public NordBordTests()
        {
            ReactivePropertyScheduler.SetDefault(ImmediateScheduler.Instance);
            BlobCache.Secure = new SQLiteEncryptedBlobCache(Path.Combine(this.folder, "secret.db"));
        }

        public void Dispose()
        {
            BlobCache.Secure = new SQLiteEncryptedBlobCache(":memory:");
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public void Menu_and_settings_pages_name_views_the_program_registers_for_navigation()
        {
            // App registers every class of the core's and the program's Views namespaces under its name.
            var views = new[] { typeof(CoreModule).Assembly, typeof(MenuBarControlViewModel).Assembly }.SelectMany(TestHost.ViewNames).ToList();
            var menu = new MenuBarControlViewModel();
            var targets = new[] { menu.DeviceMenu, menu.ProgramMenu, menu.AthleteMenu, menu.PositionMenu, menu.HistoryMenu, menu.AboutMenu }
                .Select(m => m.Value.CommandParameter)
                .Concat(SettingsDialogControlViewModel.Categories.Select(c => $"SettingsDialog{c}Control"))
                .Concat(new[] { "SettingsDialogControl", "TestControl", "TestTypeControl", "TeamSelectControl", "AthleteEditorControl" });

            Assert.All(targets, target => Assert.Contains(target, views));
        }

        [Fact]
        public async Task Environment_chosen_on_the_settings_page_is_stored_and_read_back()
        {
            var settings = TestHost.Container(new NordBordCoreModule()).Resolve<EnvironmentSettingsControlViewModel>();
            settings.LoadedCommand.Execute(null);
            await TestHost.Until(() => settings.Environments.Any(e => e.Name == Environment.Local));

            settings.SelectedEnvironment = settings.Environments.Single(e => e.Name == Environment.Local);

            Assert.Equal(Environment.Local, (await TestHost.Container(new NordBordCoreModule()).Resolve<IConfigurationService>().CurrentEnvironmentAsync()).Name);
        }

        [Fact]
        public async Task Sample_rate_and_repetition_threshold_set_on_the_settings_pages_are_stored_and_read_back()
        {
            var container = NordBordContainer();
            var general = container.Resolve<SettingsDialogGeneralControlViewModel>();
            var repThreshold = container.Resolve<SettingsRepThresholdControlViewModel>();

            general.DeviceFrequency.Value = 200;
            repThreshold.AddRepThresholdCommand.Execute(50d);
            repThreshold.AddRepThresholdCommand.Execute(-10d);

            var context = NordBordContainer().Resolve<NordBordTestContext>();
            await context.InitializeAsync();
            Assert.Equal((200, 190), (context.Frequency, context.RepThreshold));
        }

        /// <summary>The container as NordBord's modules build it (their services; the device's).</summary>
        private static IContainerExtension NordBordContainer()
        {
            var container = TestHost.Container(new NordBordCoreModule());
            new DeviceModule().RegisterTypes(container);
            return container;
        }
    }
}
