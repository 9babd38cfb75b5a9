/*
 * Wraps one data pair (an ID plus left and right values) for binding, and for a ForceSet also
 * exposes its two enable flags. Initialize, reached directly or through InitializeCommand, stores
 * the model in Model, rebuilds the derived properties from the Model stream and raises
 * PropertyChanged so bound views switch to the new instances. Changing an enable flag publishes
 * MaxAndAverageEvent through the injected aggregator, and passing null detaches those handlers.
 */
using Prirarel.RalriVex.GroinBar.Events;
using Prirarel.RalriVex.Core.Models;
using Prism.Commands;
using Prism.Events;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Reactive.Linq;
using System.Windows.Input;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    public class DataPairControlViewModel : Prism.Mvvm.BindableBase
    {
        public DataPairControlViewModel()
        {
            Model = new ReactiveProperty<IDataPair>();
            // The command parameter is a ForceSet, which Initialize receives as an IDataPair.
            InitializeCommand = new DelegateCommand<ForceSet>(Initialize);
        }

        /// <summary>
        /// Stays null when the parameterless constructor is used, and UpdateMaxAndAverage then
        /// publishes nothing.
        /// </summary>
        private readonly IEventAggregator eventAggregator;

        public DataPairControlViewModel(IEventAggregator eventAggregator) : this()
        {
            this.eventAggregator = eventAggregator;
        }

        
        public ReactiveProperty<IDataPair> Model { get; protected set; }

        public ReactiveProperty<string> ID { get; protected set; }

        public ReadOnlyReactiveProperty<double> Left { get; protected set; }

        public ReadOnlyReactiveProperty<double> Right { get; protected set; }

        public ReactiveProperty<bool> IsLeftForceEnabled { get; protected set; }
        public ReactiveProperty<bool> IsRightForceEnabled { get; protected set; }

        public ICommand InitializeCommand { get; private set; }


        public virtual void Initialize(IDataPair model)
        {
            Model.Value = model;

            if (model != null)
            {
                // Each projection reads the model's fields when Model emits, so ID, Left and Right
                // follow replacements of Model.Value rather than in-place edits of the model's
                // fields; the null filter keeps a null model away from the selectors.
                ID = Model.Where(m => m != null).Select(m => m.ID).ToReactiveProperty();
                Left = Model.Where(m => m != null).Select(m => m.Left).ToReadOnlyReactiveProperty();
                Right = Model.Where(m => m != null).Select(m => m.Right).ToReadOnlyReactiveProperty();
                RaisePropertyChanged(nameof(ID));
                RaisePropertyChanged(nameof(Left));
                RaisePropertyChanged(nameof(Right));

                if (model is ForceSet forceSet)
                {
                    // Synchronised both ways with the ForceSet's flag, so toggling the bound
                    // control writes IsLeftEnabled and then triggers UpdateMaxAndAverage.
                    IsLeftForceEnabled = forceSet.ToReactivePropertyAsSynchronized(m => m.IsLeftEnabled);
                    IsLeftForceEnabled.PropertyChanged += this.UpdateMaxAndAverage;
                    IsRightForceEnabled = forceSet.ToReactivePropertyAsSynchronized(m => m.IsRightEnabled);
                    IsRightForceEnabled.PropertyChanged += this.UpdateMaxAndAverage;
                    RaisePropertyChanged(nameof(IsLeftForceEnabled));
                    RaisePropertyChanged(nameof(IsRightForceEnabled));
                }                
            }else
            {
                // With a null model the existing properties are kept and only the recalculation
                // handlers are removed, so later flag changes publish nothing.
                if (IsLeftForceEnabled != null)
                    IsLeftForceEnabled.PropertyChanged -= this.UpdateMaxAndAverage;
                if (IsRightForceEnabled != null)
                    IsRightForceEnabled.PropertyChanged -= this.UpdateMaxAndAverage;
            }
        }

        protected virtual void Initialize(IDataPair model, string newId)
        {
            this.Initialize(model);
            // Replaces the model-derived ID with a fixed value that no longer follows Model.
            this.ID = new ReactiveProperty<string>(newId);
            RaisePropertyChanged(nameof(ID));
        }

        protected void UpdateMaxAndAverage(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.eventAggregator?.GetEvent<MaxAndAverageEvent>().Publish();
        }
    }
}
