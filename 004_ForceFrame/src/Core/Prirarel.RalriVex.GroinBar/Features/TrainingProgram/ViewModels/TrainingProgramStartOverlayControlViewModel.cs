/*
 * Drives the overlay shown before an exercise starts. On navigation it resolves the current
 * exercise's config through the exercise-config service, then looks up the athlete's cached test
 * position for that config and exposes bar, paddle, foot and rotation positions plus an image.
 * Visibility flags are derived from the config, and the start, skip and invalid commands
 * re-evaluate whenever the context's validity flags change. The commands act by publishing a start
 * event or by calling skip or cancel on the shared training context. Leaving the view clears every
 * loaded value.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prirarel.RalriVex.Core;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    public class TrainingProgramStartOverlayControlViewModel : BindableBase, INavigationAware
    {
        private readonly IEventAggregator eventAggregator;
        private readonly IGroinBarService groinBarService;
        private readonly IGroinBarExerciseConfigService groinBarExerciseConfigService;
        private readonly IDialogService dialogService;
        private readonly IConfigurationService configurationService;
        private readonly AthleteContext athleteContext;
        private readonly GroinBarTrainingContext groinBarTrainingContext;

        /// <summary>
        /// Needed for the runtime since we are not able to inject the parameters in the XAML
        /// see https://docs.microsoft.com/en-us/dotnet/api/system.windows.markup.xamlreader.load?view=netcore-3.1
        /// </summary>
        public TrainingProgramStartOverlayControlViewModel()
        {
            // Only the plain values and commands are created here. CurrentExercise, the validity
            // flags and the visibility flags stay null unless the injecting constructor runs,
            // which is why the can-execute checks are null-tolerant.
            BarPosition = new ReactiveProperty<BarPosition>();
            PaddlePosition = new ReactiveProperty<PaddlePosition>();
            FootPosition = new ReactiveProperty<FootPositionWithImage>();
            RotationPosition = new ReactiveProperty<RotationPosition>();
            ExerciseConfig = new ReactiveProperty<ExerciseConfig>();
            Image = new ReactiveProperty<string>();

            // The can-execute delegates are re-queried through the ObservesProperty registrations
            // made in the injecting constructor.
            StartTrainingCommand = new DelegateCommand(StartTraining, CanStartTraining);
            SkipTrainingCommand = new DelegateCommand(SkipTraining, CanSkipTraining);
            InvalidTrainingCommand = new DelegateCommand(InvalidTraining, CanInvalidTraining);

            ViewExerciseConfigCommand = new DelegateCommand(ViewExerciseConfig);
        }

        public TrainingProgramStartOverlayControlViewModel(
            GroinBarTrainingContext groinBarTrainingContext,
            AthleteContext athleteContext,
            IEventAggregator eventAggregator,
            IDialogService dialogService,
            IConfigurationService configurationService,
            IGroinBarService groinBarService,
            IGroinBarExerciseConfigService groinBarExerciseConfigService) : this()
        {
            this.eventAggregator = eventAggregator;
            this.dialogService = dialogService;
            this.configurationService = configurationService;
            this.groinBarService = groinBarService;
            this.groinBarExerciseConfigService = groinBarExerciseConfigService;
            this.groinBarTrainingContext = groinBarTrainingContext;
            this.athleteContext = athleteContext;

            // These four properties follow the training context live, so the commands and views
            // react to exercise changes without this class polling.
            CurrentExercise = groinBarTrainingContext.ObserveProperty(t => t.CurrentExerciseItem).ToReadOnlyReactiveProperty();
            CurrentExerciseIndex = groinBarTrainingContext.ObserveProperty(t => t.CurrentExerciseItemIndex).ToReadOnlyReactiveProperty();
            IsCurrentExerciseValid = groinBarTrainingContext.ObserveProperty(t => t.IsCurrentExerciseItemValid).ToReadOnlyReactivePropertySlim();
            IsAnyExerciseValid = groinBarTrainingContext.ObserveProperty(t => t.IsAnyExerciseItemValid).ToReadOnlyReactivePropertySlim();

            // Exercise config to single out display of force set / foot control.
            IsFootVisible = ExerciseConfig.Select(c => c == null || c.FootPositionVisible)
                .ToReadOnlyReactivePropertySlim();
            // A null config counts as visible, so before any config loads, and after Clear, all
            // position controls show.
            IsBarVisible = ExerciseConfig.Select(c => c == null || c.BarHeightVisible)
                .ToReadOnlyReactivePropertySlim();
            IsPaddleVisible = ExerciseConfig.Select(c => c == null || c.PaddlePositionVisible)
                .ToReadOnlyReactivePropertySlim();
            // Rotation needs both the config flag and the context's IsRotationVisible. For
            // example, with no config (true) and the context flag false, the result is false.
            IsRotationVisible = ExerciseConfig.Select(c => c == null || c.BarRotationVisible)
                .CombineLatest(groinBarTrainingContext.ObserveProperty(c => c.IsRotationVisible), (a, b) => a && b)
                .ToReadOnlyReactivePropertySlim();

            ((DelegateCommand)this.StartTrainingCommand).ObservesProperty(() => IsCurrentExerciseValid.Value);
            ((DelegateCommand)this.SkipTrainingCommand).ObservesProperty(() => IsCurrentExerciseValid.Value).ObservesProperty(() => IsAnyExerciseValid.Value);
            ((DelegateCommand)this.InvalidTrainingCommand).ObservesProperty(() => IsAnyExerciseValid.Value);
        }

        public ReadOnlyReactiveProperty<ExerciseItem> CurrentExercise { get; }
        public ReadOnlyReactiveProperty<int> CurrentExerciseIndex { get; }
        public ReadOnlyReactivePropertySlim<bool> IsCurrentExerciseValid { get; }
        public ReadOnlyReactivePropertySlim<bool> IsAnyExerciseValid { get; }

        // Exercise config and 4 positions.
        public ReactiveProperty<ExerciseConfig> ExerciseConfig { get; }
        public ReactiveProperty<BarPosition> BarPosition { get; }
        public ReactiveProperty<string> Image { get; }
        public ReactiveProperty<PaddlePosition> PaddlePosition { get; }
        public ReactiveProperty<FootPositionWithImage> FootPosition { get; }
        public ReactiveProperty<RotationPosition> RotationPosition { get; }

        // Exercise config individual entries.
        public ReadOnlyReactivePropertySlim<bool> IsFootVisible { get; }
        public ReadOnlyReactivePropertySlim<bool> IsBarVisible { get; }
        public ReadOnlyReactivePropertySlim<bool> IsPaddleVisible { get; }
        public ReadOnlyReactivePropertySlim<bool> IsRotationVisible { get; }

        #region Commands

        public ICommand StartTrainingCommand { get; }
        public ICommand SkipTrainingCommand { get; }
        public ICommand InvalidTrainingCommand { get; }
        public ICommand ViewExerciseConfigCommand { get; }

        #endregion


        #region INavigationAware implementation

        /// <summary>
        /// Always returns true, so the region reuses this instance and the state is reloaded on
        /// each navigation.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        /// <summary>
        /// Resets the loaded state so the next visit cannot briefly show the previous exercise's
        /// positions.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            Clear();
        }

        /// <summary>
        /// Async void because the navigation interface returns void. LoadImage runs only after
        /// LoadPosition has completed.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            DiagnosticsClient.TrackPageView("TrainingProgramStartOverlayControl");

            await LoadPosition();
            LoadImage();
        }

        #endregion


        #region helpers

        private void Clear()
        {
            BarPosition.Value = null;
            PaddlePosition.Value = null;
            FootPosition.Value = null;
            RotationPosition.Value = null;
            Image.Value = null;
            ExerciseConfig.Value = null;
        }

        /// <summary>
        /// Start is enabled only while the current exercise is valid; a null flag (parameterless
        /// construction) counts as false.
        /// </summary>
        private bool CanStartTraining() => IsCurrentExerciseValid?.Value ?? false;

        private void StartTraining()
        {
            eventAggregator.GetEvent<TestButtonEvent>().Publish(TestButtonId.Start);
        }

        /// <summary>
        /// Skip is enabled when some exercise is valid but the current one is not. For example, any
        /// true and current false gives true; both true gives false, because Start applies then.
        /// </summary>
        private bool CanSkipTraining() => (IsAnyExerciseValid?.Value ?? false) && !(IsCurrentExerciseValid?.Value ?? false);

        private void SkipTraining()
        {
            this.groinBarTrainingContext.SkipExercise();
        }

        /// <summary>
        /// Invalid is enabled only when no exercise in the program is valid; a null flag makes it
        /// enabled.
        /// </summary>
        private bool CanInvalidTraining() => !(IsAnyExerciseValid?.Value ?? false);

        private void InvalidTraining()
        {
            // The true argument is passed unchanged to the context's cancel.
            this.groinBarTrainingContext.CancelExercise(true);
        }

        private void ViewExerciseConfig()
        {
            // Passes the current config, which is null when no exercise item was loaded.
            this.dialogService.ShowExerciseConfigVideo(ExerciseConfig.Value);
        }

        private void LoadImage()
        {
            // Reads CurrentExercise.Value without a null check, so this depends on a current
            // exercise being set when the view is navigated to.
            var fileName = CurrentExercise.Value.GetImage();
            if (!string.IsNullOrEmpty(fileName))
            {
                // Builds a WPF pack URI into the Core assembly's TrainingPosition images, with
                // ".png" appended. For example, "X" becomes ".../TrainingPosition/X.png".
                var packUri = "pack://application:,,,/Prirarel.RalriVex.Core;component/Assets/Images/TrainingPosition/"
                    + fileName + ".png";
                Image.Value = packUri;
            }
            else
            {
                // An empty or null file name clears the image instead of pointing at a missing
                // resource.
                Image.Value = null;
            }
        }

        private async Task LoadPosition()
        {
            var exerciseItem = CurrentExercise.Value;

            // The config stays null when there is no current exercise; the lookup below then runs
            // with empty ids.
            ExerciseConfig config = null;
            if (exerciseItem != null)
            {
                var finder = await this.groinBarExerciseConfigService
                    .GetExerciseConfigFinder(this.athleteContext.SelectedTeamRegion, false);
                // The finder is built for the selected team region, and the exercise item resolves
                // its own config from it.
                config = exerciseItem.EnsureExerciseConfig(finder, false);
            }

            // Assigned before the position lookup, so the visibility flags update even if the
            // lookup is slow.
            this.ExerciseConfig.Value = config;
            // Missing config ids fall back to Guid.Empty, so the cache lookup still runs with no
            // config.
            var athletePosition = await this.groinBarService
                .RetrieveAthleteTestPositionFromCache(
                    this.athleteContext.SelectedTeamRegion,
                    this.athleteContext.SelectedAthlete.Id,
                    config?.TestTypeId ?? Guid.Empty,
                    config?.TestPositionId ?? Guid.Empty);

            // A missing cached position falls back to the model's NA placeholder values, so these
            // properties are not left null after loading.
            BarPosition.Value = athletePosition?.BarPosition ?? Prirarel.RalriVex.Core.Models.BarPosition.NABarPosition;
            PaddlePosition.Value = athletePosition?.PaddlePosition ?? Prirarel.RalriVex.Core.Models.PaddlePosition.NAPaddlePosition;
            FootPosition.Value = athletePosition?.FootPosition ?? Prirarel.RalriVex.Core.Models.FootPositionWithImage.NAFootPosition;
            RotationPosition.Value = athletePosition?.RotationPosition ?? Prirarel.RalriVex.Core.Models.RotationPosition.NARotationPosition;
        }

        #endregion
    }
}
