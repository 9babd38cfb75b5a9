/*
 * Fills the training-finished overlay with summary figures of the selected training program each
 * time it is navigated to, and hides the overlay by publishing ChartsOverlayIsVisibleEvent with
 * false when Done runs. The figures are read from the shared GroinBarTrainingContext only in
 * OnNavigatedTo, so they show the program selected at navigation time, not later changes. A
 * missing program or an empty exercise list sets every figure to zero.
 */
using System.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Events;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    /// <summary>
    /// The overlay over the charts when a training program is finished: its exercises, repetitions per exercise, time in
    /// zone and stability; Done hides it.
    /// </summary>
    internal class TrainingFinishedOverlayControlViewModel : BindableBase, INavigationAware
    {
        private readonly GroinBarTrainingContext groinBarTrainingContext;
        private readonly IEventAggregator eventAggregator;
        private int exercisesCount;
        private double repPerExercisesAverage;
        private double timeInZoneAverage;
        private double stabilityAverage;

        /// <summary>
        /// Creates only the command; the injected constructor chains here, and OnNavigatedTo and
        /// Done need the context and aggregator it sets.
        /// </summary>
        public TrainingFinishedOverlayControlViewModel()
        {
            this.DoneCommand = new DelegateCommand(this.Done);
        }

        public TrainingFinishedOverlayControlViewModel(GroinBarTrainingContext groinBarTrainingContext, IEventAggregator eventAggregator) : this()
        {
            this.groinBarTrainingContext = groinBarTrainingContext;
            this.eventAggregator = eventAggregator;
        }

        public int ExercisesCount
        {
            get => this.exercisesCount;
            private set => this.SetProperty(ref this.exercisesCount, value);
        }

        public double RepPerExercisesAverage
        {
            get => this.repPerExercisesAverage;
            private set => this.SetProperty(ref this.repPerExercisesAverage, value);
        }

        public double TimeInZoneAverage
        {
            get => this.timeInZoneAverage;
            private set => this.SetProperty(ref this.timeInZoneAverage, value);
        }

        public double StabilityAverage
        {
            get => this.stabilityAverage;
            private set => this.SetProperty(ref this.stabilityAverage, value);
        }

        public ICommand DoneCommand { get; }

        /// <summary>
        /// Returning true lets the region reuse this instance for every navigation, so
        /// OnNavigatedTo recomputes the figures on each visit.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            var trainingProgram = this.groinBarTrainingContext.SelectedTrainingProgram;
            var exercises = trainingProgram?.Exercises;
            this.ExercisesCount = exercises?.Count ?? 0;
            // Average of Reps over the exercises, e.g. 10, 12 and 14 reps give 12; the Any check
            // gives 0 for no exercises instead of averaging an empty list.
            this.RepPerExercisesAverage = exercises?.Any() == true ? exercises.Average(e => e.Reps) : 0;
            // Time in zone and stability are the program's own averages, but are zeroed as well
            // when it has no exercises.
            this.TimeInZoneAverage = exercises?.Any() == true ? trainingProgram.TimeInZoneAverage : 0;
            this.StabilityAverage = exercises?.Any() == true ? trainingProgram.StabilityAverage : 0;
        }

        private void Done()
        {
            this.eventAggregator.GetEvent<ChartsOverlayIsVisibleEvent>().Publish(false);
        }
    }
}
