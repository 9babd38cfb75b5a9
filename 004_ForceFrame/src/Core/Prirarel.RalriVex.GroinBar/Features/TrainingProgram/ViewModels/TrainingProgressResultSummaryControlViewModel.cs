/*
 * Exposes the training context's selected program and, on each navigation to the view, asks every
 * exercise's progress to raise its summary notification.
 */
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prirarel.RalriVex.Core;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    internal class TrainingProgressResultSummaryControlViewModel : BindableBase, INavigationAware
    {
        public TrainingProgressResultSummaryControlViewModel()
        {

        }

        public TrainingProgressResultSummaryControlViewModel(GroinBarTrainingContext groinBarTrainingContext)
            : this()
        {
            this.TrainingProgram = groinBarTrainingContext.ObserveProperty(c => c.SelectedTrainingProgram)
                .ToReadOnlyReactiveProperty();
        }

        public ReadOnlyReactiveProperty<TrainingProgram> TrainingProgram { get; }

        #region INavigationAware implementation

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {

        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            DiagnosticsClient.TrackPageView("TrainingProgressResultControl");
            // Needs a selected program; after parameterless construction TrainingProgram is null
            // and this loop cannot run.
            foreach (ExerciseItem exercise in TrainingProgram.Value.Exercises)
            {
                exercise.ExerciseProgress.NotifySummary();
            }
        }

        #endregion
    }
}
