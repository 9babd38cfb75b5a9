using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using Akavache;
using Akavache.Sqlite3;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Reactive.Bindings;
using Prirarel.RalriVex.Core.Constants;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;
using Prirarel.RalriVex.Core.Modules;
using Prirarel.RalriVex.Core.Services;
using Prirarel.RalriVex.DeviceStandIn;
using Prirarel.RalriVex.NordBord.ViewModels;
using Prirarel.RalriVex.Win32.USB.Modules;
using Prirarel.RalriVex.Win32.USB.Services;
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
        /// <summary>
        /// Unique per test instance: the Guid is formatted without hyphens. It holds secret.db and,
        /// in the export test, the Documents folder, and Dispose deletes it with everything in it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ralrivex-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Set only by SelectDeviceAsync, so it stays null in tests that never select a device.
        /// </summary>
        private StandInDevice device;
        /// <summary>
        /// Assigned after the device in SelectDeviceAsync, so whenever it is non-null the device is
        /// too, which Dispose relies on.
        /// </summary>
        private IDataLogger dataLogger;

        public NordBordTests()
        {
            // With the immediate scheduler, a ReactiveProperty change propagates at once on the
            // test's thread, so an assertion right after setting a Value already sees its effect.
            ReactivePropertyScheduler.SetDefault(ImmediateScheduler.Instance);
            // BlobCache.Secure is one for the process; pointing it at a file in this instance's
            // folder keeps settings stored by one test from being read by the next.
            BlobCache.Secure = new SQLiteEncryptedBlobCache(Path.Combine(this.folder, "secret.db"));
        }

        public void Dispose()
        {
            this.dataLogger?.GetOpenPort(this.device.PortName).Close();
            this.device?.Dispose();
            // The cache is pointed away from secret.db before the folder that holds it is deleted.
            BlobCache.Secure = new SQLiteEncryptedBlobCache(":memory:");
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public void Menu_and_settings_pages_name_views_the_program_registers_for_navigation()
        {
            // App registers every class of the core's and the program's Views namespaces under its name.
            var views = new[] { typeof(CoreModule).Assembly, typeof(MenuBarControlViewModel).Assembly }.SelectMany(TestHost.ViewNames).ToList();
            var menu = new MenuBarControlViewModel();
            // Each menu's CommandParameter, each settings category as "SettingsDialog{c}Control"
            // (category "General" would have to match a view class named
            // SettingsDialogGeneralControl), and five pages reached in other ways must all be view
            // class names.
            var targets = new[] { menu.DeviceMenu, menu.ProgramMenu, menu.AthleteMenu, menu.PositionMenu, menu.HistoryMenu, menu.AboutMenu }
                .Select(m => m.Value.CommandParameter)
                .Concat(SettingsDialogControlViewModel.Categories.Select(c => $"SettingsDialog{c}Control"))
                .Concat(new[] { "SettingsDialogControl", "TestControl", "TestTypeControl", "TeamSelectControl", "AthleteEditorControl" });

            // Assert.All checks every target, so the failure names each one that has no view.
            Assert.All(targets, target => Assert.Contains(target, views));
        }

        [Fact]
        public async Task Environment_chosen_on_the_settings_page_is_stored_and_read_back()
        {
            // Two separate containers, here and for the read-back, share only the process-wide
            // cache, so the read-back shows the environment was stored and not just held in
            // memory.
            var settings = TestHost.Container(new NordBordCoreModule()).Resolve<Core.ViewModels.EnvironmentSettingsControlViewModel>();
            settings.LoadedCommand.Execute(null);
            // LoadedCommand fills the list in the background, so it is polled.
            await TestHost.Until(() => settings.Environments.Any(e => e.Name == Environment.Local));

            // Only setting the property stores the choice; no save command is run.
            settings.SelectedEnvironment = settings.Environments.Single(e => e.Name == Environment.Local);

            Assert.Equal(Environment.Local, (await TestHost.Container(new NordBordCoreModule()).Resolve<IConfigurationService>().CurrentEnvironmentAsync()).Name);
        }

        [Fact]
        public async Task Sample_rate_and_repetition_threshold_set_on_the_settings_pages_are_stored_and_read_back()
        {
            var container = NordBordContainer();
            var general = container.Resolve<SettingsDialogGeneralControlViewModel>();
            var repThreshold = container.Resolve<SettingsRepThresholdControlViewModel>();

            // Both pages come from one container; the context that reads the values back comes
            // from a fresh one, so the values must come from storage.
            general.DeviceFrequency.Value = 200;
            repThreshold.AddRepThresholdCommand.Execute(50d);
            repThreshold.AddRepThresholdCommand.Execute(-10d);

            var context = NordBordContainer().Resolve<NordBordTestContext>();
            await context.InitializeAsync();
            // The expected 190 is 150 + 50 − 10: both calls add their argument, the negative one
            // lowering the threshold.
            Assert.Equal((200, 190), (context.Frequency, context.RepThreshold));

            container.Resolve<IStorageService>().SetSettings("Culture", "tlh"); // stored, but not one the program offers
            var cultures = container.Resolve<CulturesControlViewModel>();
            // Initialisation runs in the background; the stored "tlh" is not offered, so the page
            // is expected to fall back to an English culture.
            cultures.InitializeCommand.Execute(null);
            await TestHost.Until(() => cultures.SelectedCulture != null);
            Assert.StartsWith("en", cultures.SelectedCulture.Name);
        }

        [Fact]
        public async Task Test_on_the_device_for_the_chosen_athlete_gives_results_and_is_uploaded()
        {
            await using var cloud = await TestHost.StartCloudAsync();
            var (container, buttons, charts, results) = await this.FinishedTestAsync();

            // One repetition from the device gives one force per side and a count of one on each
            // side.
            Assert.Equal((1, 1, 1, 1), (results.RepLeftResults.Value.Count, results.RepRightResults.Value.Count, results.LeftRep.Value, results.RightRep.Value));
            var left = results.RepLeftResults.Value.Single().Value; // the device pulls up to 300 N, the repetition threshold is 150 N
            Assert.InRange(left, 150, 300);
            // The chart can update after the results do, so its maximum is polled rather than
            // asserted.
            await TestHost.Until(() => charts.MaxLeft >= left);
            Assert.True(buttons.UploadButton.Command.CanExecute());
            var context = container.Resolve<NordBordTestContext>();
            // Read before the upload because, once the queue empties, the context reloads the
            // athlete's last test from the cloud and the id is compared with it.
            var testId = context.TestId;
            buttons.UploadButton.Command.Execute();

            // Once the queue is empty, the program shows the athlete's last test as the cloud holds it: this one.
            await TestHost.Until(() => context.IsDataFromApi && context.TestId == testId);
            // Nothing is left waiting in the upload queue.
            Assert.Equal(0, buttons.UploadCount.Value);
        }

        [Fact]
        public async Task Finished_test_is_exported_to_the_csv_and_json_files_the_user_accepts()
        {
            await using var cloud = await TestHost.StartCloudAsync();
            var (container, buttons, _, _) = await this.FinishedTestAsync();

            var home = System.Environment.GetEnvironmentVariable("HOME"); // the dialogs open in Personal: $HOME/Documents
            // HOME is process-wide, so it is pointed at the test folder only for the two exports
            // and restored in the finally block even if one of them throws.
            System.Environment.SetEnvironmentVariable("HOME", this.folder);
            var documents = Directory.CreateDirectory(Path.Combine(this.folder, "Documents")).FullName;
            try
            {
                buttons.ExportToCsvCommand.Execute(null);
                buttons.ExportToJsonCommand.Execute(null);
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("HOME", home);
            }

            var testId = container.Resolve<NordBordTestContext>().TestId;
            // Single requires exactly one file per format, named with the NB- prefix.
            Assert.Contains(testId.ToString(), File.ReadAllText(Directory.GetFiles(documents, "NB-*.csv").Single()));
            // The JSON export must deserialise back to the test's data with its id and a non-empty
            // force trace.
            var exported = JsonConvert.DeserializeObject<NordBordTestData>(File.ReadAllText(Directory.GetFiles(documents, "NB-*.json").Single()));
            Assert.Equal(testId, exported.TestId);
            Assert.NotEmpty(exported.ForceTrace.Forces);
        }

        [Fact]
        public async Task History_shows_the_personal_best_and_the_baseline_which_is_edited_in_the_cloud()
        {
            await using var cloud = await TestHost.StartCloudAsync();
            var container = NordBordContainer();
            await TestHost.SignInAsync(container);
            var context = container.Resolve<NordBordTrainingContext>();
            await context.InitializeAsync();
            var history = container.Resolve<HistoryControlViewModel>();
            history.InitializeCommand.Execute(null);
            // Must follow history's InitializeCommand so the page already listens when the
            // athlete's last test loads.
            await ChooseNordicTestAndAthleteAsync(container);

            // Marks the next upload as the athlete's baseline.
            history.UseNextTestAsBaseline.Value = true;
            history.IsBaselineSelected.Value = true; // featured before the baseline is there
            // Results are added straight to the context rather than recorded on a device: 310 N
            // left, 295 N right.
            context.RepLeftResults.Add(new Force(310, "1", true));
            context.RepRightResults.Add(new Force(295, "1", true));
            Assert.True(await context.UploadData());
            var uploader = (NordBordDataUploaderService)container.Resolve<IDataUploaderService>();
            // Waits until the uploader has emptied its queue and gone idle before reloading.
            await TestHost.Until(() => uploader.UploadCount == 0 && uploader.CurrentStatus == UploadStatus.None);
            await context.LoadAthleteTestInformationAsync(); // as the test buttons do once the queue is empty

            // The single uploaded test is both the personal best and the baseline.
            Assert.Equal((310, 295), (history.PersonalBestForceSet.Value.Left.Value, history.PersonalBestForceSet.Value.Right.Value));
            var baseline = history.BaselineForceSet.Value;
            Assert.Equal(310, baseline.Left.Value);
            Assert.Equal(310, container.Resolve<NordBordTestHistoryContext>().Featured.Left);
            // Edit, change, then Set: the value only counts once SetLeftCommand runs.
            baseline.EditLeftCommand.Execute(null);
            baseline.EditableLeft.Value = 250;
            baseline.SetLeftCommand.Execute(null);

            var athletes = container.Resolve<AthleteContext>();
            ForceSet stored = null;
            // Polls the cloud for up to 600 tries 50 ms apart; stored starts null, and
            // stored?.Left is then null, so the loop runs at least once.
            for (var i = 0; i < 600 && stored?.Left != 250; i++)
            {
                await Task.Delay(50);
                stored = await container.Resolve<INordBordService>().DownloadTestBaselineAsync(athletes.SelectedTeamRegion, athletes.SelectedAthlete.Id, context.TestType.Id);
            }

            // Right stays 295, so only the edited side changed.
            Assert.Equal((250, 295), (stored.Left, stored.Right));
        }

        [Fact]
        public async Task Test_type_added_on_the_test_type_page_is_in_the_cloud_and_the_list_and_an_empty_name_is_refused()
        {
            await using var cloud = await TestHost.StartCloudAsync();
            var container = NordBordContainer();
            await TestHost.SignInAsync(container);
            var testTypes = container.Resolve<TestTypeControlViewModel>();
            // Passing null navigation context starts the list's background load.
            testTypes.OnNavigatedTo(null);
            await TestHost.Until(() => testTypes.AvailableTestTypes.Value?.Any() == true);
            var add = container.Resolve<TestTypeAddControlViewModel>(); // the page's Add, in the left side bar

            // Prism's NavigationContext needs a navigation service; it comes from the left side
            // bar region of the singleton region manager.
            add.OnNavigatedTo(new NavigationContext(container.Resolve<IRegionManager>().Regions["LeftSideBarRegion"].NavigationService, new Uri("TestTypeAddControl", UriKind.Relative), null));
            Assert.True(add.SaveCommand.CanExecute(null));
            // Save stays enabled with an empty name; executing it sets EmptyNameTestTypes instead
            // of saving.
            add.SaveCommand.Execute(null);
            Assert.NotNull(add.EmptyNameTestTypes);
            add.TestType.Name = "Single leg Nordic";
            add.SaveCommand.Execute(null);

            await TestHost.Until(() => testTypes.AvailableTestTypes.Value?.Any(t => t.Name == "Single leg Nordic") == true);
            var inCloud = await container.Resolve<INordBordApiService>().GetNordBordTestTypesAsync(container.Resolve<AthleteContext>().SelectedTeamRegion, default);
            // Assert.Single shows the named type was created once, and the first save added
            // nothing under that name.
            Assert.Single(inCloud, t => t.Name == "Single leg Nordic");
        }

        [Fact]
        public async Task Calibration_value_entered_on_the_device_page_comes_back_in_the_table_the_page_shows()
        {
            var container = NordBordContainer();
            await this.SelectDeviceAsync(container);
            var calibration = container.Resolve<Core.ViewModels.CalibrationControlViewModel>();
            // Set before navigation, as the Device settings page does.
            calibration.IsNordBord = true; // as the Device settings page sets it
            calibration.OnNavigatedFrom(null); // the page left and shown again
            calibration.OnNavigatedTo(null);

            calibration.InnerLeftValue = 1.5; // mV/V of the left load cell (channel 0)
            // The command's argument is an array of the paddle side and null.
            calibration.ShowConfirmationCommand.Execute(new object[] { PaddleSide.InnerLeft, null });
            Assert.True(calibration.CalibrateCommand.CanExecute(null));
            calibration.CalibrateCommand.Execute(null);

            // The table is waited for until it reaches channel 3, so all channels' rows are there
            // before they are read.
            await TestHost.Until(() => calibration.IsInnerLeftCalibrationSucceeded == true && calibration.IsDataShowing && calibration.Data.Contains("Channel=3"));
            // Splitting on "Channel=" gives one piece per channel; the piece starting with "0" is
            // the left load cell's, and it must carry the rounded 1.5.
            Assert.Contains("MvvRounded=1.5", calibration.Data.Split("Channel=").Single(table => table.StartsWith("0")));
        }

        [Fact]
        public async Task Support_file_holds_the_logs()
        {
            var container = NordBordContainer();
            var support = container.Resolve<SettingsDialogSupportControlViewModel>();
            support.LogSeverity = "Debug"; // the log is started again at the level chosen on the page, and written
            support.LogSeverity = "Normal";
            // The log folder's file names are taken before the support file is written.
            var logs = Directory.GetFiles(Path.GetDirectoryName(FileLocations.LoggingPath)).Select(Path.GetFileName).ToHashSet();

            var zip = await container.Resolve<ISupportService>().SaveSupportFileAsync("coach"); // as the page's command, which then opens its folder
            try
            {
                using var archive = ZipFile.OpenRead(zip);
                Assert.NotEmpty(logs);
                // xUnit's Subset checks that the second set lies within the first: every log file
                // name must be a top-level entry of the zip.
                Assert.Subset(archive.Entries.Select(e => e.FullName).ToHashSet(), logs);
            }
            finally
            {
                // The zip is deleted here even when an assertion fails.
                File.Delete(zip);
            }
        }

        /// <summary>The container as NordBord's modules build it (their services; the device's).</summary>
        private static IContainerExtension NordBordContainer()
        {
            var container = TestHost.Container(new NordBordCoreModule());
            // The device module's registrations are added after the core's and NordBord's, so the
            // device's services join the same container.
            new DeviceModule().RegisterTypes(container);
            // A singleton region manager lets the test and the view models see the same regions.
            container.RegisterSingleton<IRegionManager, RegionManager>();
            return container;
        }

        /// <summary>
        /// Signed in, the (stand-in) device found at its port and selected, an athlete, the Nordic test and a knee position chosen
        /// on their pages: the test buttons are enabled; Start, a repetition on the device, Finish.
        /// </summary>
        private async Task<(IContainerExtension, TestButtonsControlViewModel, ChartsControlViewModel, TestResultsControlViewModel)> FinishedTestAsync()
        {
            var container = NordBordContainer();
            await TestHost.SignInAsync(container);
            await container.Resolve<NordBordTrainingContext>().InitializeAsync();
            var buttons = container.Resolve<TestButtonsControlViewModel>();
            var charts = container.Resolve<ChartsControlViewModel>();
            var results = container.Resolve<TestResultsControlViewModel>();
            // Start is disabled until the device and the choices below are made.
            Assert.False(buttons.StartPauseButton.Command.CanExecute());

            await this.SelectDeviceAsync(container);
            await ChooseNordicTestAndAthleteAsync(container);
            var positions = container.Resolve<AthletePositionControlViewModel>();
            // Knee position 3 is picked from those the page offers for the athlete.
            positions.SelectedPosition.Value = positions.FilteredPositions.Value.First(p => p.KneePositionID == 3);
            await TestHost.Until(() => buttons.StartPauseButton.Command.CanExecute());

            buttons.StartPauseButton.Command.Execute();
            await TestHost.Until(() => results.RepLeftResults.Value.Any() && results.RepRightResults.Value.Any());
            Assert.True(buttons.FinishButton.Command.CanExecute());
            buttons.FinishButton.Command.Execute();
            return (container, buttons, charts, results);
        }

        /// <summary>The stand-in NordBord found at its port and, alone, selected on the device page.</summary>
        private async Task SelectDeviceAsync(IContainerProvider container)
        {
            this.device = new StandInDevice(false, "1234", 1);
            ConfigurationManager.AppSettings.Set("DevicePorts", this.device.PortName);
            // Resolved so Dispose can close the port it opens.
            this.dataLogger = container.Resolve<IDataLogger>();
            var devices = container.Resolve<DeviceControlViewModel>();
            devices.InitializeCommand.Execute(null);
            await TestHost.Until(() => devices.SelectedDevice.Value != null);
        }

        /// <summary>
        /// The Nordic test chosen on the test type page, then an athlete: the athlete's last test and knee position
        /// load in the background, then they are shown.
        /// </summary>
        private static async Task ChooseNordicTestAndAthleteAsync(IContainerProvider container)
        {
            var testTypes = container.Resolve<TestTypeControlViewModel>();
            testTypes.OnNavigatedTo(null);
            await TestHost.Until(() => testTypes.AvailableTestTypes.Value?.Any() == true);
            testTypes.SelectedTestType.Value = testTypes.AvailableTestTypes.Value.First(t => t.Name == "Nordic");
            // Subscribed before the athlete is chosen, so the position event cannot fire before
            // anyone listens.
            var positionLoaded = new TaskCompletionSource();
            // TrySetResult lets a repeated event pass without throwing.
            Action<string> onPositionLoaded = _ => positionLoaded.TrySetResult();
            container.Resolve<IEventAggregator>().GetEvent<AthleteTestPositionChangedEvent>().Subscribe(onPositionLoaded);
            var athletes = container.Resolve<AthleteContext>();
            await TestHost.Until(() => athletes.AthleteList.Any());
            athletes.SelectedAthlete = athletes.AthleteList.First();
            // WaitAsync throws a TimeoutException if the position has not loaded within 30
            // seconds.
            await positionLoaded.Task.WaitAsync(TimeSpan.FromSeconds(30));
        }
    }
}
