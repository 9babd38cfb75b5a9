/*
 * A view model that exposes the training context's current exercise item and training state as
 * read-only reactive properties. The view binds to them, and they update whenever the context
 * raises a change for either value.
 */
using System.Windows.Controls;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;
using Prirarel.RalriVex.NordBord.Properties;

namespace Prirarel.RalriVex.NordBord.ViewModels
{
    public class ChartsGuideControlViewModel : BindableBase
    {
        private readonly NordBordTrainingContext nordBordTrainingContext;

        #region Constructors

        /// <summary>
        /// With this constructor the context, ExerciseItem and TrainingState all stay null, so
        /// nothing is bound.
        /// </summary>
        public ChartsGuideControlViewModel()
        {
        }

        public ChartsGuideControlViewModel(NordBordTrainingContext nordBordTrainingContext) : this()
        {
            this.nordBordTrainingContext = nordBordTrainingContext;

            #region Bindings

            // Pushing the current value first gives the view the context's present state right
            // away, not only after the next change.
            ExerciseItem = this.nordBordTrainingContext
                                .ObserveProperty(c => c.CurrentExerciseItem, isPushCurrentValueAtFirst: true)
                                .ToReadOnlyReactivePropertySlim();

            TrainingState = this.nordBordTrainingContext
                                .ObserveProperty(c => c.CurrentTrainingState, isPushCurrentValueAtFirst: true)
                                .ToReadOnlyReactivePropertySlim();

            #endregion Bindings
        }

        #endregion Constructors

        public ReadOnlyReactivePropertySlim<ExerciseItem> ExerciseItem { get; }

        public ReadOnlyReactivePropertySlim<TrainingState> TrainingState { get; }
    }
}
