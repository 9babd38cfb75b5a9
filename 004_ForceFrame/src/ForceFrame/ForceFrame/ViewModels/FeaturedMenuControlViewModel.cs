/*
 * Exposes the test history context's featured adduction and abduction results as child view
 * models, and for a one-force test also a single force view model chosen by paddle side. The
 * training context's flattened test type drives this: each emitted type is projected into
 * IsOneForceTest, and the projection also stores the paddle side in oneForcePaddle and updates
 * IsOneForceVisible. A PropertyChanged handler on IsOneForceTest then rebuilds FeaturedForce from
 * the paddle side that was just stored. The finalizer removes that handler.
 */
using System.ComponentModel;
using System.Reactive.Linq;
using Prism.Events;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Models.Enums;
using Prirarel.RalriVex.Core.Extensions;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    public class FeaturedMenuControlViewModel : BindableBase
    {
        private readonly GroinBarTrainingContext groinBarTrainingContext;
        private readonly GroinBarTestHistoryContext groinBarTestHistoryContext;
        private readonly IEventAggregator eventAggregator;
        private bool isOneForceVisible;
        /// <summary>
        /// Written through the out parameter inside the IsOneForceTest projection and read by
        /// IsOneForceTest_PropertyChanged. The projection runs before the property raises its
        /// change, so the handler always sees the paddle side for the current test type.
        /// </summary>
        private PaddleSide oneForcePaddle;

        /// <summary>
        /// Leaves every reactive property null. The finalizer's null check on IsOneForceTest covers
        /// instances built this way.
        /// </summary>
        public FeaturedMenuControlViewModel()
        {
        }

        public FeaturedMenuControlViewModel(
            GroinBarTrainingContext groinBarTrainingContext,
            GroinBarTestHistoryContext groinBarTestHistoryContext,
            IEventAggregator eventAggregator)
        {
            this.groinBarTrainingContext = groinBarTrainingContext;
            this.groinBarTestHistoryContext = groinBarTestHistoryContext;
            this.eventAggregator = eventAggregator;

            // Passing true to ObserveProperty pushes the context's current value at once, so
            // TestType already holds a value when the constructor continues.
            this.TestType = this.groinBarTrainingContext.ObserveProperty(c => c.FlattenedTestType, true).ToReadOnlyReactivePropertySlim();

            // Setting the mode to RaiseLatestValueOnSubscribe alone drops DistinctUntilChanged, so
            // PropertyChanged fires on every emitted type, even when the result stays true. For
            // example, a change from an inner-left to an outer-right one-force type still rebuilds
            // FeaturedForce.
            this.IsOneForceTest = this.TestType.Select(t =>
                {
                    var isOneForce = t.IsOneForce(out this.oneForcePaddle);
                    this.IsOneForceVisible = isOneForce;
                    return isOneForce;
                }).ToReadOnlyReactivePropertySlim(mode: ReactivePropertyMode.RaiseLatestValueOnSubscribe);

            this.IsOneForceTest.PropertyChanged += this.IsOneForceTest_PropertyChanged;
            // The handler is attached after the initial value has been set, so it is called once
            // by hand to build FeaturedForce for that starting state. The null event args are fine
            // because the handler never reads them.
            this.IsOneForceTest_PropertyChanged(this.IsOneForceTest, null);

            // Each non-null featured adduction gets a new ForceSetControlViewModel that shares the
            // event aggregator. A null result stays null, so bindings see no set.
            this.FeaturedInnerForceSet = this.groinBarTestHistoryContext.ObserveProperty(t => t.FeaturedAdduction, true)
                .Select(f =>
                {
                    if (f == null)
                        return null;

                    var vm = new ForceSetControlViewModel(this.eventAggregator);
                    vm.Initialize(f);
                    return vm;
                })
                .ToReadOnlyReactiveProperty();

            // Works the same way as the inner set, but reads FeaturedAbduction.
            this.FeaturedOuterForceSet = this.groinBarTestHistoryContext.ObserveProperty(t => t.FeaturedAbduction, true)
                .Select(f =>
                {
                    if (f == null)
                        return null;

                    var vm = new ForceSetControlViewModel(this.eventAggregator);
                    vm.Initialize(f);
                    return vm;
                })
                .ToReadOnlyReactiveProperty();
        }

        ~FeaturedMenuControlViewModel()
        {
            if (this.IsOneForceTest == null)
            {
                return;
            }

            this.IsOneForceTest.PropertyChanged -= this.IsOneForceTest_PropertyChanged;
        }

        public ReadOnlyReactiveProperty<ForceSetControlViewModel> FeaturedInnerForceSet { get; }
        public ReadOnlyReactiveProperty<ForceSetControlViewModel> FeaturedOuterForceSet { get; }

        /// <summary>
        /// Replaced wholesale by IsOneForceTest_PropertyChanged rather than assigned through
        /// SetProperty, so change notification is raised by hand at the end of that handler.
        /// </summary>
        public ReadOnlyReactiveProperty<ForceControlViewModel> FeaturedForce { get; private set; }

        public ReadOnlyReactivePropertySlim<Core.Models.FlattenedTestTypeWithPositionItem> TestType { get; }
        public ReadOnlyReactivePropertySlim<bool> IsOneForceTest { get; }

        public bool IsOneForceVisible
        {
            get => this.isOneForceVisible;
            set => this.SetProperty(ref this.isOneForceVisible, value);
        }

        private void IsOneForceTest_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.IsOneForceTest.Value)
            {
                // Disposing the previous property ends its subscription to the history context
                // before a new one is created.
                this.FeaturedForce?.Dispose();

                // Inner paddles read FeaturedAdduction and outer paddles read FeaturedAbduction.
                // The second Initialize argument is false for left and true for right; for
                // example, OuterRight gives the abduction result with true.
                switch (this.oneForcePaddle)
                {
                    case PaddleSide.InnerLeft:
                        this.FeaturedForce = this.groinBarTestHistoryContext.ObserveProperty(t => t.FeaturedAdduction, true)
                            .Select(f =>
                            {
                                if (f == null)
                                    return null;

                                var vm = new ForceControlViewModel(this.eventAggregator);
                                vm.Initialize(f, false);
                                return vm;
                            })
                            .ToReadOnlyReactiveProperty();
                        break;
                    case PaddleSide.InnerRight:
                        this.FeaturedForce = this.groinBarTestHistoryContext.ObserveProperty(t => t.FeaturedAdduction, true)
                            .Select(f =>
                            {
                                if (f == null)
                                    return null;

                                var vm = new ForceControlViewModel(this.eventAggregator);
                                vm.Initialize(f, true);
                                return vm;
                            })
                            .ToReadOnlyReactiveProperty();
                        break;
                    case PaddleSide.OuterLeft:
                        this.FeaturedForce = this.groinBarTestHistoryContext.ObserveProperty(t => t.FeaturedAbduction, true)
                            .Select(f =>
                            {
                                if (f == null)
                                    return null;

                                var vm = new ForceControlViewModel(this.eventAggregator);
                                vm.Initialize(f, false);
                                return vm;
                            })
                            .ToReadOnlyReactiveProperty();
                        break;
                    case PaddleSide.OuterRight:
                        this.FeaturedForce = this.groinBarTestHistoryContext.ObserveProperty(t => t.FeaturedAbduction, true)
                            .Select(f =>
                            {
                                if (f == null)
                                    return null;

                                var vm = new ForceControlViewModel(this.eventAggregator);
                                vm.Initialize(f, true);
                                return vm;
                            })
                            .ToReadOnlyReactiveProperty();
                        break;
                }
            }
            else
            {
                this.FeaturedForce?.Dispose();
                this.FeaturedForce = null;
            }

            // Raised on both branches because FeaturedForce has no notifying setter, and the view
            // must rebind to the new instance or to null.
            this.RaisePropertyChanged(nameof(this.FeaturedForce));
        }
    }
}
