/*
 * Exposes GroinBarTrainingContext's exercise state to a progress view as reactive properties: the
 * exercise list, the current item and its index, the selection-enabled flag and the selected
 * training program. Only the index is two-way, since writing ExerciseItemIndex.Value sets the
 * context's CurrentExerciseItemIndex; the other properties follow the context one way.
 */
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Collections.ObjectModel;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    internal class TrainingProgressControlViewModel : BindableBase
    {
        #region Fields

        private readonly GroinBarTrainingContext groinBarTrainingContext;
        #endregion

        #region Constructors 
        /// <summary>
        /// Leaves every property null; only the constructor that takes the context fills them.
        /// </summary>
        public TrainingProgressControlViewModel()
        {
        }

        public TrainingProgressControlViewModel(GroinBarTrainingContext groinBarTrainingContext) :
            this()
        {
            this.groinBarTrainingContext = groinBarTrainingContext;
            this.ExerciseItems = groinBarTrainingContext.ObserveProperty(t => t.ExerciseItems, isPushCurrentValueAtFirst: true).ToReadOnlyReactiveProperty();
            this.ExerciseItemIndex = groinBarTrainingContext.ToReactivePropertyAsSynchronized(t => t.CurrentExerciseItemIndex);
            // Writable, but a value set here never reaches the context and is overwritten by the
            // next change of the context's CurrentExerciseItem.
            this.ExerciseItem = groinBarTrainingContext.ObserveProperty(t => t.CurrentExerciseItem).ToReactiveProperty();
            this.IsSelectionEnabled = groinBarTrainingContext.ObserveProperty(t => t.IsSelectionEnabled, isPushCurrentValueAtFirst: true).ToReadOnlyReactiveProperty();
            this.TrainingProgram = groinBarTrainingContext.ObserveProperty(t => t.SelectedTrainingProgram, isPushCurrentValueAtFirst: true).ToReadOnlyReactiveProperty();
        }
        #endregion

        #region Properties 
        public ReadOnlyReactiveProperty<ObservableCollection<ExerciseItem>> ExerciseItems { get; }
        public ReactiveProperty<int> ExerciseItemIndex { get; }
        public ReactiveProperty<ExerciseItem> ExerciseItem { get; }
        public ReadOnlyReactiveProperty<bool> IsSelectionEnabled { get; }
        public ReadOnlyReactiveProperty<TrainingProgram> TrainingProgram { get; }
        #endregion
    }
}
