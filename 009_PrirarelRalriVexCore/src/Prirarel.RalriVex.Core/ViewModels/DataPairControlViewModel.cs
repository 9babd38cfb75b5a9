/*
 * Exposes an IDataPair as bindable reactive properties. Model holds the current pair, and ID, Left
 * and Right are derived from it. For a ForceSet, two-way bound enable flags are added, and any
 * change to them publishes MaxAndAverageEvent. Initialize swaps the wrapped pair, and subclasses
 * can override it or use the overload that pins a separate ID.
 */
using System.ComponentModel;
using System.Reactive.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Events;

namespace Prirarel.RalriVex.Core.ViewModels
{
    public class DataPairControlViewModel : BindableBase
    {
        private readonly IEventAggregator eventAggregator;

        /// <summary>
        /// Only Model exists after construction. ID, Left, Right and the enable flags stay null
        /// until Initialize receives a non-null model.
        /// </summary>
        public DataPairControlViewModel()
        {
            Model = new ReactiveProperty<IDataPair>();

            InitializeCommand = new DelegateCommand<ForceSet>(Initialize);
        }

        public DataPairControlViewModel(IEventAggregator eventAggregator) : this()
        {
            this.eventAggregator = eventAggregator;
        }

        #region Properties

        public ReactiveProperty<IDataPair> Model { get; protected set; }
        public ReactiveProperty<string> ID { get; protected set; }
        public ReadOnlyReactiveProperty<double> Left { get; protected set; }
        public ReadOnlyReactiveProperty<double> Right { get; protected set; }
        public ReactiveProperty<bool> IsLeftForceEnabled { get; protected set; }
        public ReactiveProperty<bool> IsRightForceEnabled { get; protected set; }

        #endregion Properties

        #region Commands

        public ICommand InitializeCommand { get; private set; }

        #endregion Commands

        #region Methods

        public virtual void Initialize(IDataPair model)
        {
            // The earlier derived properties are disposed before the new ones replace them, so
            // their subscriptions to Model end.
            ID?.Dispose(); Left?.Dispose(); Right?.Dispose();
            Model.Value = model;

            if (model is not null)
            {
                ID = Model.Select(m => m.ID).ToReactiveProperty();

                // A repeated value such as 3.0 followed by 3.0 raises a single notification, and a
                // new subscriber immediately receives the current value.
                Left = Model.Select(m => m.Left).ToReadOnlyReactiveProperty(mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);

                Right = Model.Select(m => m.Right).ToReadOnlyReactiveProperty(mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);

                if (model is ForceSet forceSet)
                {
                    // Two-way sync: setting IsLeftForceEnabled writes forceSet.IsLeftEnabled, and
                    // a change on the force set updates the property.
                    IsLeftForceEnabled = forceSet.ToReactivePropertyAsSynchronized(m => m.IsLeftEnabled);
                    // Toggling either side triggers a recalculation request through
                    // UpdateMaxAndAverage.
                    IsLeftForceEnabled.PropertyChanged += UpdateMaxAndAverage;

                    IsRightForceEnabled = forceSet.ToReactivePropertyAsSynchronized(m => m.IsRightEnabled);
                    IsRightForceEnabled.PropertyChanged += UpdateMaxAndAverage;
                }
            }
            else if (model is ForceSet)
            {
                if (IsLeftForceEnabled is not null)
                {
                    IsLeftForceEnabled.PropertyChanged -= UpdateMaxAndAverage;
                }

                if (IsRightForceEnabled is not null)
                {
                    IsRightForceEnabled.PropertyChanged -= UpdateMaxAndAverage;
                }
            }
        }

        protected virtual void Initialize(IDataPair model, string newId)
        {
            Initialize(model);

            // Replaces the model-derived ID with a fixed value that no longer follows Model.
            ID = new ReactiveProperty<string>(newId);
        }

        protected void UpdateMaxAndAverage(object sender, PropertyChangedEventArgs e)
        {
            // Built without an event aggregator, the view model publishes nothing here.
            eventAggregator?.GetEvent<MaxAndAverageEvent>().Publish();
        }

        #endregion Methods
    }
}
