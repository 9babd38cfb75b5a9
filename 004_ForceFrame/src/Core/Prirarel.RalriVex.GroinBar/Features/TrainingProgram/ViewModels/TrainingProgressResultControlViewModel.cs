/*
 * Shows repetition progress for one exercise of the selected training program. Navigation supplies
 * either an "index" into the program's exercises or an ExerciseItem directly, and the index wins
 * when both are present. The shown repetition number is derived from the item's progress and
 * written to the left side, the right side or both, depending on laterality. Leaving the view
 * resets the item and both counts.
 */
using Prism.Mvvm;
using Prism.Regions;
using Prirarel.RalriVex.Core;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    internal class TrainingProgressResultControlViewModel : BindableBase, INavigationAware
    {
        private readonly GroinBarTrainingContext groinBarTrainingContext;

        public TrainingProgressResultControlViewModel()
        {

        }

        public TrainingProgressResultControlViewModel(GroinBarTrainingContext groinBarTrainingContext)
            : this()
        {
            this.groinBarTrainingContext = groinBarTrainingContext;
        }

        private ExerciseItem exerciseItem;
        public ExerciseItem ExerciseItem
        {
            get { return exerciseItem; }
            set { SetProperty(ref exerciseItem, value); }
        }


        private int repetitionLeft;
        public int RepetitionLeft
        {
            get { return repetitionLeft; }
            set { SetProperty(ref repetitionLeft, value); }
        }

        private int repetitionRight;
        public int RepetitionRight
        {
            get { return repetitionRight; }
            set { SetProperty(ref repetitionRight, value); }
        }


        #region INavigationAware implementation

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            Clear();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            DiagnosticsClient.TrackPageView("TrainingProgressResultControl");
            // If neither parameter is present, ExerciseItem keeps whatever value it already had,
            // which is null after a previous OnNavigatedFrom.
            if (navigationContext.Parameters.TryGetValue("index", out int index))
            {
                ExerciseItem = this.groinBarTrainingContext.SelectedTrainingProgram.Exercises[index];
            }
            else if (navigationContext.Parameters.TryGetValue("ExerciseItem", out ExerciseItem exerciseItem))
            {
                ExerciseItem = exerciseItem;
            }

            if (ExerciseItem != null)
            {
                // Gives a one-based repetition number capped at Reps. For example, with Reps 5,
                // RepetitionIndex 2 gives 3 and RepetitionIndex 5 gives 5.
                var index2 = ExerciseItem.ExerciseProgress.RepetitionIndex >= ExerciseItem.Reps
                    ? ExerciseItem.Reps
                    : ExerciseItem.ExerciseProgress.RepetitionIndex + 1;

                // A side that its laterality does not cover keeps its previous value, which is 0
                // after Clear. Other laterality values change neither side.
                switch (ExerciseItem.Laterality)
                {
                    case Laterality.Bilateral:
                    case Laterality.UnilateralAlternating:                        
                        RepetitionLeft = index2;
                        RepetitionRight = index2;
                        break;
                    case Laterality.Left:
                        RepetitionLeft = index2;
                        break;
                    case Laterality.Right:
                        RepetitionRight = index2;
                        break;
                }
            }
        }

        private void Clear()
        {
            ExerciseItem = null;
            RepetitionLeft = 0;
            RepetitionRight = 0;
        }

        #endregion
    }
}
