using Prism.Modularity;
using Prirarel.RalriVex.Core.Modules;
using Prirarel.RalriVex.Win32.USB.Modules;
using Xunit;
using ForceFrame = Prirarel.RalriVex.GroinBar;

namespace Prirarel.RalriVex.Tests
{
    /// <summary>
    /// The ForceFrame program (004): what its App registers and loads, and its services in the container as its
    /// modules build it. Its contexts (GroinBarTestContext, GroinBarTrainingContext), IGroinBarService and the charts
    /// view model make or load WPF objects when built, so the screens on them are not reached here.
    /// </summary>
    public class ForceFrameTests
    {
        [Fact]
        public void The_menu_and_the_settings_pages_navigate_to_views_App_registers_and_App_loads_the_four_modules()
        {
            var menu = new ForceFrame.ViewModels.MenuBarControlViewModel();
            var views = ForceFrame.AppRegistrations.NavigationViews.Keys;
            Assert.All(new[] { menu.DeviceMenu, menu.ProgramMenu, menu.AthleteMenu, menu.PositionMenu, menu.HistoryMenu, menu.AboutMenu },
                item => Assert.Contains(item.CommandParameter, views));
            Assert.All(ForceFrame.ViewModels.SettingsDialogControlViewModel.Categories, c => Assert.Contains($"SettingsDialog{c}Control", views));

            var catalog = new ModuleCatalog();
            ForceFrame.AppRegistrations.ConfigureModuleCatalog(catalog);
            Assert.Equal(new[] { typeof(CoreModule), typeof(GroinBarCoreModule), typeof(DeviceModule), typeof(DebugModule) }, catalog.Modules);
        }
    }
}
