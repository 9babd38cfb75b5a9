/*
 * Mirrors a groin bar test context's four per-direction rep result collections and their enabled
 * counts into reactive properties for the view, together with two-way notes and an RFD visibility
 * flag taken from the experimental context. When the flattened test type is a one-force test, the
 * matching direction's results and count are also exposed as RepResults and RepCount. A Start
 * test-button event re-enables every rep result in the context and re-notifies each collection.
 * The event subscription and test-type handler are removed in the finalizer.
 */
using Prism.Events;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;
using Prirarel.RalriVex.Core.Events;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    class TestResultsControlViewModel : BindableBase
    {

        private readonly GroinBarTestContext groinBarTestContext;
        private readonly IEventAggregator eventAggregator;
        private readonly ExperimentalContext experimentalContext;

        /// <summary>
        /// Gives every results property an empty reactive property, so bindings have a non-null
        /// target; the injecting constructor chains here and then replaces all four.
        /// </summary>
        public TestResultsControlViewModel()
        {
            LeftAdductionResults = new ReactiveProperty<ObservableCollection<Force>>();
            RightAdductionResults = new ReactiveProperty<ObservableCollection<Force>>();
            LeftAbductionResults = new ReactiveProperty<ObservableCollection<Force>>();
            RightAbductionResults = new ReactiveProperty<ObservableCollection<Force>>();
        }

        public TestResultsControlViewModel(GroinBarTestContext groinBarTestContext, IEventAggregator eventAggregator, ExperimentalContext experimentalContext) : this()
        {
            this.groinBarTestContext = groinBarTestContext;
            this.eventAggregator = eventAggregator;
            this.experimentalContext = experimentalContext;

            // Passing true pushes the current value at subscription, so IsShowRFD holds a value as
            // soon as it is built.
            IsShowRFD = experimentalContext.ObserveProperty(c => c.IsShowRFD, true).ToReadOnlyReactiveProperty();

            LeftAdductionResults = groinBarTestContext.ObserveProperty(t => t.RepLeftAdductionResults, true).ToReactiveProperty();
            RightAdductionResults = groinBarTestContext.ObserveProperty(t => t.RepRightAdductionResults, true).ToReactiveProperty();
            LeftAbductionResults = groinBarTestContext.ObserveProperty(t => t.RepLeftAbductionResults, true).ToReactiveProperty();
            RightAbductionResults = groinBarTestContext.ObserveProperty(t => t.RepRightAbductionResults, true).ToReactiveProperty();
            RepLeftAdductionCount = groinBarTestContext.ObserveProperty(t => t.RepLeftAdductionIsEnabledCount, true).ToReadOnlyReactiveProperty();
            RepRightAdductionCount = groinBarTestContext.ObserveProperty(t => t.RepRightAdductionIsEnabledCount, true).ToReadOnlyReactiveProperty();
            RepLeftAbductionCount = groinBarTestContext.ObserveProperty(t => t.RepLeftAbductionIsEnabledCount, true).ToReadOnlyReactiveProperty();
            RepRightAbductionCount = groinBarTestContext.ObserveProperty(t => t.RepRightAbductionIsEnabledCount, true).ToReadOnlyReactiveProperty();

            TestType = groinBarTestContext.ObserveProperty(t => t.FlattenedTestType).ToReadOnlyReactiveProperty();
            // IsOneForce writes the paddle side into the oneForcePaddle field through its out
            // parameter, so each new test type updates both IsOneForceTest and that field.
            IsOneForceTest = TestType.Select(ft => ft.IsOneForce(out oneForcePaddle)).ToReadOnlyReactiveProperty();
            // The handler reads IsOneForceTest.Value and oneForcePaddle, both updated by the
            // Select above.
            TestType.PropertyChanged += IsOneForceTest_PropertyChanged;
            // The initial test type was already taken before the handler was attached, so it is
            // run once by hand to set RepResults and RepCount for that type.
            IsOneForceTest_PropertyChanged(TestType, null);


            // Synchronized both ways: edits to Notes are written to the context, and context
            // changes flow back.
            Notes = groinBarTestContext.ToReactivePropertyAsSynchronized(c => c.Notes);

            //Subscribed
            this.eventAggregator.GetEvent<TestButtonEvent>().Subscribe(TurnOnAllResults);
        }


        /// <summary>
        /// The null checks cover instances built with the parameterless constructor, where
        /// eventAggregator and TestType are never set.
        /// </summary>
        ~TestResultsControlViewModel()
        {
            eventAggregator?.GetEvent<TestButtonEvent>().Unsubscribe(TurnOnAllResults);
            if (TestType != null)
                TestType.PropertyChanged -= IsOneForceTest_PropertyChanged;
        }

        public ReactiveProperty<ObservableCollection<Force>> LeftAdductionResults { get; }
        public ReactiveProperty<ObservableCollection<Force>> RightAdductionResults { get; }
        public ReactiveProperty<ObservableCollection<Force>> LeftAbductionResults { get; }
        public ReactiveProperty<ObservableCollection<Force>> RightAbductionResults { get; }

        /// <summary>
        /// Holds the same instance as one of the four direction properties, not a copy; it stays
        /// null until a one-force test with a matched paddle side is seen.
        /// </summary>
        public ReactiveProperty<ObservableCollection<Force>> RepResults { get; private set; }

        public ReadOnlyReactiveProperty<int> RepLeftAdductionCount { get; }
        public ReadOnlyReactiveProperty<int> RepRightAdductionCount { get; }
        public ReadOnlyReactiveProperty<int> RepLeftAbductionCount { get; }
        public ReadOnlyReactiveProperty<int> RepRightAbductionCount { get; }
        public ReadOnlyReactiveProperty<bool> IsOneForceTest { get; private set; }

        public ReadOnlyReactiveProperty<int> RepCount { get; private set; }

        public ReactiveProperty<string> Notes { get; }

        public ReadOnlyReactiveProperty<FlattenedTestTypeWithPositionItem> TestType { get; }

        /// <summary>
        /// Only the Start button acts. Each context collection is notified after its loop so that
        /// the ObserveProperty pipelines built in the constructor emit the collection again with
        /// every item enabled.
        /// </summary>
        private void TurnOnAllResults(TestButtonId testButtonId)
        {
            if (testButtonId == TestButtonId.Start)
            {
                foreach (var rb in groinBarTestContext.RepLeftAdductionResults)
                {
                    rb.IsEnabled = true;
                }
                groinBarTestContext.NotifyPropertyChanged(nameof(groinBarTestContext.RepLeftAdductionResults));

                foreach (var rb in groinBarTestContext.RepRightAdductionResults)
                {
                    rb.IsEnabled = true;
                }
                groinBarTestContext.NotifyPropertyChanged(nameof(groinBarTestContext.RepRightAdductionResults));

                foreach (var rb in groinBarTestContext.RepLeftAbductionResults)
                {
                    rb.IsEnabled = true;
                }
                groinBarTestContext.NotifyPropertyChanged(nameof(groinBarTestContext.RepLeftAbductionResults));

                foreach (var rb in groinBarTestContext.RepRightAbductionResults)
                {
                    rb.IsEnabled = true;
                }
                groinBarTestContext.NotifyPropertyChanged(nameof(groinBarTestContext.RepRightAbductionResults));
            }
        }

        public ReadOnlyReactiveProperty<bool> IsShowRFD { get; }

        /// <summary>
        /// Set as a side effect of IsOneForce; for example, InnerLeft selects the left adduction
        /// pair below.
        /// </summary>
        PaddleSide oneForcePaddle;

        private void IsOneForceTest_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            //If One Force set rep result set
            if (IsOneForceTest.Value)
            {
                // Inner paddles map to adduction and outer paddles to abduction; an unmatched side
                // leaves the previous selection in place.
                switch (oneForcePaddle)
                {
                    case PaddleSide.InnerLeft:
                        RepResults = LeftAdductionResults;
                        RepCount = RepLeftAdductionCount;
                        break;

                    case PaddleSide.InnerRight:
                        RepResults = RightAdductionResults;
                        RepCount = RepRightAdductionCount;
                        break;

                    case PaddleSide.OuterLeft:
                        RepResults = LeftAbductionResults;
                        RepCount = RepLeftAbductionCount;
                        break;

                    case PaddleSide.OuterRight:
                        RepResults = RightAbductionResults;
                        RepCount = RepRightAbductionCount;
                        break;

                    default:
                        break;
                }

                // Both properties have plain private setters with no notification, so the view is
                // told here. When the test is not one-force, nothing is raised and the last
                // selection remains.
                RaisePropertyChanged(nameof(RepResults));
                RaisePropertyChanged(nameof(RepCount));
            }

        }

    }
}
