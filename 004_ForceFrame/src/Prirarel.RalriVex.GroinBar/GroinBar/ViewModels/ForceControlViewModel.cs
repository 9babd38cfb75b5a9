/*
 * Wraps one side of a ForceSet for a control that shows a single force, where isRight decides
 * whether Force and IsForceEnabled come from Right and IsRightEnabled or from Left and
 * IsLeftEnabled. Initialize stores the model and builds those properties from the Model stream.
 * Toggling the enable flag writes through to the ForceSet and publishes MaxAndAverageEvent when an
 * aggregator was supplied. ConvertToVM builds one initialized view model per ForceSet.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Models;
using Prism.Events;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    /// <summary>
    /// ForceSetControl.xaml の viewmodel
    /// </summary>
    public class ForceControlViewModel : Prism.Mvvm.BindableBase
    {
        /// <summary>
        /// Set by Initialize and read by subclasses to decide which side of the model to write.
        /// </summary>
        protected bool isRight;

        public ForceControlViewModel()
        {
            Model = new ReactiveProperty<ForceSet>();
        }

        private readonly IEventAggregator eventAggregator;

        public ForceControlViewModel(IEventAggregator eventAggregator) : this()
        {
            this.eventAggregator = eventAggregator;
        }

        
        public ReactiveProperty<ForceSet> Model { get; protected set; }

        public ReactiveProperty<string> ID { get; protected set; }

        public ReadOnlyReactiveProperty<double> Force { get; protected set; }
        public ReactiveProperty<bool> IsForceEnabled { get; protected set; }

        public static ObservableCollection<ForceControlViewModel> ConvertToVM(ObservableCollection<ForceSet> forceSets, IEventAggregator eventAggregator = null)
        {
            // Every view model is initialized with the default isRight, so each one shows the
            // right-hand force; an empty input gives an empty collection.
            return new ObservableCollection<ForceControlViewModel>(forceSets.Select(fs => {
                var vm = new ForceControlViewModel(eventAggregator);
                vm.Initialize(fs);
                return vm;
            }));
        }


        public virtual void Initialize(ForceSet model, bool isRight = true)
        {
            Model.Value = model;
            this.isRight = isRight;

            if (model != null)
            {
                ID = Model.Where(m => m != null).Select(m => m.ID).ToReactiveProperty();

                // For example, isRight false binds Force to Left and IsForceEnabled to
                // IsLeftEnabled.
                if (!isRight)
                {
                    Force = Model.Where(m => m != null).Select(m => m.Left).ToReadOnlyReactiveProperty();
                    IsForceEnabled = model.ToReactivePropertyAsSynchronized(m => m.IsLeftEnabled);
                }
                else
                {
                    Force = Model.Where(m => m != null).Select(m => m.Right).ToReadOnlyReactiveProperty();                   
                    IsForceEnabled = model.ToReactivePropertyAsSynchronized(m => m.IsRightEnabled);
                }            

                // A change of the enable flag requests a recalculation of maximum and average.
                IsForceEnabled.PropertyChanged += this.UpdateMaxAndAverage;
            }
            else
            {
                // A null model keeps the old properties and only detaches the recalculation
                // handler.
                if (IsForceEnabled != null)
                    IsForceEnabled.PropertyChanged -= this.UpdateMaxAndAverage;
            }
        }

        protected virtual void Initialize(ForceSet model, string newId, bool isRight = true)
        {
            this.Initialize(model, isRight);
            // Replaces the derived ID with a fixed one, and no PropertyChanged is raised for it
            // here.
            this.ID = new ReactiveProperty<string>(newId);
        }

        protected void UpdateMaxAndAverage(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.eventAggregator?.GetEvent<MaxAndAverageEvent>().Publish();
        }
    }
}
