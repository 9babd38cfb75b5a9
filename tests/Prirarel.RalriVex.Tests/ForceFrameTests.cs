/*
 * Runs the ForceFrame program end to end through its view models, with an in-memory encrypted blob
 * cache, a cloud simulator started for each test, and, where needed, a simulated ForceFrame.
 * InitializeAsync prepares the cache and the cloud, StartAsync builds the container, signs in and
 * optionally connects the device, and DisposeAsync closes the port, disposes the device and stops
 * the cloud. The tests cover menu and settings navigation targets, a full adduction/abduction test
 * with its ratios and upload, a built training program stepping through its states, adding and
 * deleting test types and positions, and the About page's update check and licence texts.
 * Asynchronous results are awaited with TestHost.Until.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using Akavache;
using Akavache.Sqlite3;
using Microsoft.AspNetCore.Builder;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;
using Prirarel.RalriVex.Core.Modules;
using Prirarel.RalriVex.Core.Services;
using Prirarel.RalriVex.DeviceStandIn;
using Prirarel.RalriVex.GroinBar.ViewModels;
using Prirarel.RalriVex.Win32.USB.Modules;
using Prirarel.RalriVex.Win32.USB.Services;
using Xunit;

namespace Prirarel.RalriVex.Tests
{
    /// <summary>
    /// The ForceFrame program (004) through the view models its views bind, in the container as App's modules build it,
    /// signed in at the cloud stand-in; the stand-in ForceFrame is the device.
    /// </summary>
    [Collection("BlobCache")]
    public class ForceFrameTests : IAsyncLifetime
    {
        private WebApplication cloud;
        private StandInDevice device;
        private IDataLogger dataLogger;

        public async Task InitializeAsync()
        {
            // BlobCache.Secure is static, so the class belongs to the "BlobCache" collection;
            // xUnit does not run tests of one collection in parallel, which keeps them from
            // overwriting each other's cache.
            BlobCache.Secure = new SQLiteEncryptedBlobCache(":memory:");
            this.cloud = await TestHost.StartCloudAsync();
        }

        public async Task DisposeAsync()
        {
            // Both fields are null when StartAsync ran without a device.
            this.dataLogger?.GetOpenPort(this.device.PortName).Close(); // kept open by name: a later stand-in may get the name
            this.device?.Dispose();
            await this.cloud.DisposeAsync();
        }

        [Fact]
        public void The_menu_and_the_settings_pages_navigate_to_views_of_the_program_or_the_core()
        {
            // App registers each class of the core's and the program's Views namespaces under its name (RalriVexApplication)
            var views = new[] { typeof(CoreModule).Assembly, typeof(MenuBarControlViewModel).Assembly }.SelectMany(TestHost.ViewNames).ToList();
            var menu = new MenuBarControlViewModel();
            Assert.All(new[] { menu.DeviceMenu, menu.ProgramMenu, menu.AthleteMenu, menu.PositionMenu, menu.HistoryMenu, menu.AboutMenu },
                item => Assert.Contains(item.CommandParameter, views));
            Assert.All(SettingsDialogControlViewModel.Categories, c => Assert.Contains($"SettingsDialog{c}Control", views));
        }

        [Fact]
        public async Task A_test_started_and_finished_gives_adduction_abduction_and_their_ratio()
        {
            var container = await this.StartAsync(withDevice: true);
            var context = container.Resolve<GroinBarTrainingContext>();
            var charts = container.Resolve<ChartsControlViewModel>();
            var buttons = container.Resolve<TestButtonsControlViewModel>();
            var ratio = container.Resolve<AdAbRatioControlViewModel>();
            var athletes = container.Resolve<AthleteContext>();
            // A test needs a selected athlete and test type before start; the first athlete in the
            // list is enough.
            athletes.SelectedAthlete = athletes.AthleteList.First();
            container.Resolve<TestTypeControlViewModel>().SelectedTestType.Value = context.FlattenedTestTypes.First(t => t.ToString() == "Hip AD/AB - Supine (Knee)");
            container.Resolve<AthletePositionControlViewModel>().DefaultPositionCommand.Execute(null); // foot, bar, paddles, rotation

            buttons.StartPauseButton.Command1.Execute();
            // Finishing is triggered only after both sides have results, so the test has
            // repetitions to summarise.
            await TestHost.Until(() => context.RepLeftAdductionResults.Any() && context.RepRightAbductionResults.Any());
            buttons.FinishButton.Command.Execute();
            // Waits for the finished state and for the charts' left minimum to pass -290, so the
            // left squeeze has reached the chart before the values are read.
            await TestHost.Until(() => context.IsTestFinished && charts.MinLeft < -290);

            // the stand-in squeezes 300 N (left) and 280 N (right) and pushes out 200 N and 220 N
            var forces = new[] { context.MaxAdduction.Left, context.MaxAdduction.Right, context.MaxAbduction.Left, context.MaxAbduction.Right };
            // Each force is rounded to the nearest 5 N to absorb sampling noise, e.g. 298.7 / 5 =
            // 59.74, rounded to 60, times 5 = 300.
            Assert.Equal(new[] { 300, 280, 200, 220 }, forces.Select(f => (int)Math.Round(f / 5) * 5));
            // Left ratio 300 / 200 = 1.5, checked to one decimal place.
            Assert.Equal(1.5, ratio.LeftRatio2.Value, 1);
            // Right ratio 280 / 220 ≈ 1.2727, which rounds to 1.27 at two decimal places.
            Assert.Equal(1.27, ratio.RightRatio2.Value, 2);

            // finish events that arrive while the upload is awaited are ignored, however many come
            var events = container.Resolve<IEventAggregator>();
            var pressed = new ConcurrentQueue<TestButtonId>();
            events.GetEvent<TestButtonEvent>().Subscribe(pressed.Enqueue);
            // While the Upload popup is up, two extra finish events are published to check that
            // they are ignored.
            events.GetEvent<TestButtonsPopupEvent>().Subscribe(popup =>
            {
                if (popup.Item1 == TestButtonId.Upload)
                {
                    events.GetEvent<FinishTestEvent>().Publish();
                    events.GetEvent<FinishTestEvent>().Publish();
                }
            });
            buttons.UploadButton.Command.Execute();
            await TestHost.Until(() => pressed.Contains(TestButtonId.Discard));
            // None of the extra finish events may have produced a Finish button event before the
            // Discard event was seen.
            Assert.DoesNotContain(TestButtonId.Finish, pressed);
        }

        [Fact]
        public async Task A_training_program_built_runs_through_its_states_and_its_session_is_queued_for_upload()
        {
            var container = await this.StartAsync(withDevice: true);
            var context = container.Resolve<GroinBarTrainingContext>();
            var charts = container.Resolve<ChartsControlViewModel>();
            var buttons = container.Resolve<TestButtonsControlViewModel>();
            var startOverlay = container.Resolve<TrainingProgramStartOverlayControlViewModel>();
            var states = new ConcurrentQueue<TrainingState>();
            // Records every change of training state in order, for the exact sequence checked
            // after the run.
            context.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(context.CurrentTrainingState))
                {
                    states.Enqueue(context.CurrentTrainingState);
                }
            };
            var athletes = container.Resolve<AthleteContext>();
            athletes.SelectedAthlete = athletes.AthleteList.First();
            // A one-second preparation time keeps the run short.
            context.PrepTimeInSeconds = 1;
            container.Resolve<ProgramControlViewModel>().IsProgramTrainingOrTest.Value = true;
            // the program built on the builder page (the training programs' Add, in the left side bar): its new exercise, edited, and a copy
            var builder = container.Resolve<TrainingProgramBuilderControlViewModel>();
            // Navigates to the builder as the left side bar would, giving it a new program that
            // holds a single exercise item.
            builder.OnNavigatedTo(new NavigationContext(container.Resolve<IRegionManager>().Regions["LeftSideBarRegion"].NavigationService, new Uri("TrainingProgramBuilderControl", UriKind.Relative), null));
            var adduction = builder.ExerciseItems.Single();
            (adduction.Joint, adduction.Movement, adduction.Position) = (Joint.Hip, Movement.Adduction, ExercisePosition.SupineKnee);
            (adduction.ForceGoal, adduction.Tolerance) = (110, 100); // a target zone of 0 to 220 N (100 %), which the stand-in's pushing out keeps
            (adduction.ContractionTime, adduction.RestTime, adduction.RestAfterSet) = (TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
            // The copy keeps every setting of the edited exercise; only its movement is then
            // changed to abduction.
            builder.CopyExerciseItemCommand.Execute(adduction);
            builder.ExerciseItems.Last().Movement = Movement.Abduction;
            builder.TrainingProgram.Name = "Hip block";
            builder.SaveTrainingProgramCommand.Execute(null);
            // Saving runs asynchronously, so it waits until the program shows up in the context's
            // list.
            await TestHost.Until(() => context.TrainingPrograms.Any(p => p.Name == "Hip block"));
            var program = context.TrainingPrograms.Single(p => p.Name == "Hip block"); // in the programs list
            Assert.Equal(new[] { Movement.Adduction, Movement.Abduction }, program.Exercises.Select(e => e.Movement));
            container.Resolve<TrainingProgramControlViewModel>().SelectedTrainingProgram.Value = program;

            buttons.StartPauseButton.Command1.Execute();
            await TestHost.Until(() => context.CurrentTrainingState == TrainingState.ProgramStart);
            // The first start confirms the program, and the second start, at ProgramStartNext,
            // begins the second exercise.
            startOverlay.StartTrainingCommand.Execute(null);
            await TestHost.Until(() => context.CurrentTrainingState == TrainingState.ProgramStartNext);
            startOverlay.StartTrainingCommand.Execute(null);
            await TestHost.Until(() => states.Contains(TrainingState.Finished));
            Assert.Equal(new[]
            {
                TrainingState.ProgramStart, TrainingState.GetReady, TrainingState.Ramp, TrainingState.Training, TrainingState.RestSet,
                TrainingState.ProgramStartNext, TrainingState.GetReady, TrainingState.Ramp, TrainingState.Training, TrainingState.Finished,
            }, states);
            var finished = container.Resolve<TrainingFinishedOverlayControlViewModel>(); // the overlay shown on Finished
            finished.OnNavigatedTo(null);
            // Two exercises with one repetition each, so the average is 1.
            Assert.Equal((2, 1d), (finished.ExercisesCount, finished.RepPerExercisesAverage));

            var uploader = (TrainingDataUploaderService)container.Resolve<ITrainingDataUploaderService>();
            var queued = new ConcurrentQueue<int>();
            // Records the upload count at every property change, so the brief value 1 is seen even
            // though the cloud takes the session away.
            uploader.PropertyChanged += (sender, e) => queued.Enqueue(uploader.UploadCount);
            await TestHost.Until(() => buttons.UploadButton.Command.CanExecute());
            buttons.UploadButton.Command.Execute();
            await TestHost.Until(() => queued.Contains(1) && uploader.UploadCount == 0); // queued, then taken by the cloud
            // The charts view model is resolved but otherwise unused; this keeps it reachable
            // until the end of the test.
            GC.KeepAlive(charts);
        }

        [Fact]
        public async Task A_test_type_and_a_position_are_added_and_deleted()
        {
            var container = await this.StartAsync(withDevice: false);
            var context = container.Resolve<GroinBarTrainingContext>();
            var testTypes = container.Resolve<TestTypeControlViewModel>();
            // Position names of the "Squeeze" entries in sorted order; the default ordering puts
            // null first, and null test types give an empty sequence.
            var positions = () => context.FlattenedTestTypes?.Where(t => t.Name == "Squeeze").Select(t => t.TestPositionName).OrderBy(n => n) ?? Enumerable.Empty<string>();

            var testTypeAdd = container.Resolve<TestTypeAddControlViewModel>();
            testTypeAdd.OnNavigatedTo(new NavigationContext(null, new Uri("TestTypeAddControl", UriKind.Relative), null));
            testTypeAdd.TestType.Name = "Squeeze";
            testTypeAdd.TestType.TestPositions.Single().Name = "Supine";
            testTypeAdd.ConfirmCommand.Execute(null);
            // The new type is confirmed and then saved.
            testTypeAdd.SaveCommand.Execute(null);
            await TestHost.Until(() => context.FlattenedTestType?.Name == "Squeeze");
            var positionAdd = container.Resolve<PlayerPositionAddControlViewModel>();
            positionAdd.Name = "Seated";
            positionAdd.SaveCommand.Execute(null);
            await TestHost.Until(() => context.FlattenedTestType?.TestPositionName == "Seated");
            await context.LoadTestTypesAsync(forceDownload: true); // as the cloud holds them
            // The null entry is the test type's own flattened entry, which has no position name.
            Assert.Equal(new[] { null, "Seated", "Supine" }, positions());

            testTypes.DeleteTestPositionCommand.Execute(context.FlattenedTestTypes.Single(t => t.TestPositionName == "Seated"));
            await TestHost.Until(() => !positions().Contains("Seated"));
            await context.LoadTestTypesAsync(forceDownload: true);
            Assert.Equal(new[] { null, "Supine" }, positions());
            testTypes.DeleteTestTypeCommand.Execute(context.FlattenedTestTypes.First(t => t.Name == "Squeeze"));
            await TestHost.Until(() => !context.TestTypes.Any(t => t.Name == "Squeeze"));
            await context.LoadTestTypesAsync(forceDownload: true);
            // With the type deleted and reloaded from the cloud, no "Squeeze" entries remain.
            Assert.Empty(positions());
        }

        [Fact]
        public async Task About_checks_the_cloud_for_an_update_and_the_licences_page_shows_the_texts_shipped()
        {
            var container = await this.StartAsync(withDevice: false);
            var about = container.Resolve<AboutControlViewModel>();
            for (var click = 0; click < 5; click++)
            {
                about.VersionUpgradeCommand.Execute(null); // the fifth click on the version checks
            }

            var context = container.Resolve<GroinBarTrainingContext>();
            await TestHost.Until(() => context.AppVersion != null);
            Assert.Equal(("1.0.0.0", false), (context.AppVersion.LatestVersion, context.AppVersion.RequiresUpdate)); // the cloud's latest: this build
            Assert.True(container.Resolve<AppUpdateControlViewModel>().SkipLaterCommand.CanExecute(null)); // not forced: the update dialog may be left

            var licenses = container.Resolve<Core.ViewModels.LicensesControlViewModel>();
            licenses.LoadedCommand.Execute(null);
            var newtonsoft = licenses.Licenses.Single(l => l.Title.StartsWith("Newtonsoft.Json v"));
            newtonsoft.LoadContentCommand.Execute(newtonsoft);
            // Content is loaded asynchronously, so it waits until the expected author line appears
            // in the licence text.
            await TestHost.Until(() => newtonsoft.Content?.Contains("James Newton-King") == true);
        }

        /// <summary>
        /// The container as App's modules build it, signed in with a team; the stand-in ForceFrame (bar and frame attached)
        /// chosen on the device page.
        /// </summary>
        private async Task<IContainerExtension> StartAsync(bool withDevice)
        {
            // Builds the container the way App's modules do, adding the device, debug and
            // region-manager registrations that the view models resolve.
            var container = TestHost.Container(new GroinBarCoreModule());
            new DeviceModule().RegisterTypes(container);
            new DebugModule().RegisterTypes(container);
            container.RegisterSingleton<IRegionManager, RegionManager>();
            var context = container.Resolve<GroinBarTrainingContext>(); // made at start (GroinBarCoreModule): it follows the sign-in's team
            await TestHost.SignInAsync(container);
            // Initialization follows sign-in, so the context loads the signed-in team's data.
            await context.InitializeAsync();

            if (withDevice)
            {
                this.device = new StandInDevice(true, "5678", 1);
                // Kept in a field so that DisposeAsync can close the port.
                this.dataLogger = container.Resolve<IDataLogger>();
                // Limits the device search to the simulator's port, so the device page finds only
                // this ForceFrame.
                ConfigurationManager.AppSettings.Set("DevicePorts", this.device.PortName);
                container.Resolve<DeviceControlViewModel>().InitializeCommand.Execute(null); // the only ForceFrame found is chosen
                // Waits until the device is selected by its serial number and the bar and frame
                // are reported attached, which the test code needs before starting.
                await TestHost.Until(() => container.Resolve<IUSBDeviceService>().SelectedDevice?.SerialNumber == "5678" && context.IsBarFrameAttached == true);
            }

            return container;
        }
    }
}
