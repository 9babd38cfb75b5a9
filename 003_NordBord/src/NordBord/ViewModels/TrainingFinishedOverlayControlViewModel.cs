/*
 * Feeds the overlay shown when a training program finishes with summary figures: the exercise
 * count, the average reps per exercise and the program's time-in-zone and stability averages. The
 * count follows the training context reactively. The averages are computed each time the view is
 * navigated to and reset to zero when it is navigated away from. The done command hides the charts
 * overlay through the event aggregator.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Timers;
using System.Windows.Input;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Events;

namespace Prirarel.RalriVex.NordBord.ViewModels
{
    class TrainingFinishedOverlayControlViewModel : BindableBase, INavigationAware
    {
        private readonly NordBordTrainingContext nordBordTrainingContext;
        private readonly IRegionManager regionManager;
        private readonly IEventAggregator eventAggregator;

        public TrainingFinishedOverlayControlViewModel()
        {
            DoneCommand = new DelegateCommand(Done);
        }

        public TrainingFinishedOverlayControlViewModel(NordBordTrainingContext nordBordTrainingContext, IRegionManager regionManager, IEventAggregator eventAggregator) : this()
        {
            this.regionManager = regionManager;
            this.nordBordTrainingContext = nordBordTrainingContext;
            this.eventAggregator = eventAggregator;

            IObservable<TrainingProgram> selectedTrainingProgram = nordBordTrainingContext.ObserveProperty(c => c.SelectedTrainingProgram);

            // A null program or null exercise list gives a count of 0.
            ExercisesCount = selectedTrainingProgram
                .Select(e => e?.Exercises?.Count ?? 0)
                .ToReadOnlyReactiveProperty();
        }

        public ReadOnlyReactiveProperty<int> ExercisesCount { get; }

        private double repPerExercisesAverage;
        public double RepPerExercisesAverage
        {
            get { return repPerExercisesAverage; }
            set { SetProperty(ref repPerExercisesAverage, value); }
        }

        private double timeInZoneAverage;
        public double TimeInZoneAverage
        {
            get { return timeInZoneAverage; }
            set { SetProperty(ref timeInZoneAverage, value); }
        }

        private double stabilityAverage;
        public double StabilityAverage
        {
            get { return stabilityAverage; }
            set { SetProperty(ref stabilityAverage, value); }
        }

        public ICommand DoneCommand { get; }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets the region reuse this instance for every navigation, so
            // OnNavigatedTo recomputes the figures each time.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            Clear();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            var trainingProgram = nordBordTrainingContext.SelectedTrainingProgram;

            // A null or empty exercise list resets the figures and returns early, which also keeps
            // the average below from dividing by zero.
            if(trainingProgram.Exercises?.Any() != true)
            {
                Clear();
                return;
            }

            // Held as a double so the division below keeps the fraction: reps of 10, 8 and 7 sum
            // to 25 and give 25 / 3 ≈ 8.33.
            double exercisesCount = trainingProgram.Exercises.Count;

             RepPerExercisesAverage = trainingProgram
                .Exercises
                .Aggregate(0d, (sum, exercise) =>
                {
                    return sum += exercise.Reps;
                }) / exercisesCount;

            // These two are taken as stored on the program, not computed here.
            TimeInZoneAverage = trainingProgram.TimeInZoneAverage;
            StabilityAverage = trainingProgram.StabilityAverage;
        }

        private void Clear()
        {
            RepPerExercisesAverage = 0;
            TimeInZoneAverage = 0;
            StabilityAverage = 0;
        }

        private void Done()
        {
            // Publishing false asks subscribers to hide the charts overlay; this view model
            // changes none of its own state.
            this.eventAggregator.GetEvent<ChartsOverlayIsVisibleEvent>()
            .Publish(false);
        }
    }
}
