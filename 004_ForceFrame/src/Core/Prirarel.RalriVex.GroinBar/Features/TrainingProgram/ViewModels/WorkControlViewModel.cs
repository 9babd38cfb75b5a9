/*
 * A data-pair control view model that also mirrors the training context's selected program as a
 * read-only reactive property. Each of its three constructors forwards its model arguments to the
 * matching base constructor (the first implicitly to the parameterless one) and wires
 * TrainingProgram in the same way. The finalizer detaches the base IsEditable change handler.
 */
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Models;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prism.Commands;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.ViewModels;
using System.Windows;
using Prirarel.RalriVex.Core.Constants;
using Prirarel.RalriVex.Core.Extensions;
using Prism.Events;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    public class WorkControlViewModel : DataPairFullControlViewModel
    {
        private static readonly ReadOnlyReactiveProperty<double> EmptyNumber
                = (new ReactiveProperty<double>()).ToReadOnlyReactiveProperty();

        private readonly GroinBarTrainingContext groinBarTrainingContext;

        public WorkControlViewModel(GroinBarTrainingContext groinBarTrainingContext)
        {
            this.groinBarTrainingContext = groinBarTrainingContext;
            // ObserveProperty keeps TrainingProgram in step with later changes to
            // SelectedTrainingProgram, not just its value at construction.
            TrainingProgram = groinBarTrainingContext.ObserveProperty(t => t.SelectedTrainingProgram)
                .ToReadOnlyReactiveProperty();
        }

        public WorkControlViewModel(IDataPair model, GroinBarTrainingContext groinBarTrainingContext) : base(model)
        {
            this.groinBarTrainingContext = groinBarTrainingContext;
            TrainingProgram = groinBarTrainingContext.ObserveProperty(t => t.SelectedTrainingProgram)
                .ToReadOnlyReactiveProperty();
        }

        public WorkControlViewModel(IDataPair model, string newId, GroinBarTrainingContext groinBarTrainingContext) : base(model, newId)
        {
            this.groinBarTrainingContext = groinBarTrainingContext;
            TrainingProgram = groinBarTrainingContext.ObserveProperty(t => t.SelectedTrainingProgram)
                .ToReadOnlyReactiveProperty();
        }

        ~WorkControlViewModel()
        {
            IsEditable.PropertyChanged -= IsEditableChanged_EventHandler;
        }

        public ReadOnlyReactiveProperty<TrainingProgram> TrainingProgram { get; private set; }
    }
}
