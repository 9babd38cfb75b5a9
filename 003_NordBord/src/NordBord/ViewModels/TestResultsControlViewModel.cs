/*
 * Exposes the test context's left and right rep results, their enabled counts and the notes for
 * binding. The results and counts follow the context one way; the notes are synchronized both
 * ways. When a Start test button event arrives, every rep result on both sides is marked enabled
 * again. Change notifications are then raised on the context so its observers re-read the two
 * result collections.
 */
using Prism.Events;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Collections.ObjectModel;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Events;

namespace Prirarel.RalriVex.NordBord.ViewModels
{
    internal class TestResultsControlViewModel : BindableBase
    {
        #region [MEMBERS]

        private readonly NordBordTestContext nordBordTestContext;
        private readonly IEventAggregator eventAggregator;

        #endregion

        #region [CTOR]

        public TestResultsControlViewModel()
        {
        }

        public TestResultsControlViewModel(NordBordTestContext nordBordTestContext,
            IEventAggregator eventAggregator)
            : this()
        {
            this.nordBordTestContext = nordBordTestContext;
            this.eventAggregator = eventAggregator;


            // One-way: the value follows the context's property, and assigning to this property
            // does not write back to the context.
            RepLeftResults = this.nordBordTestContext.ObserveProperty(t => t.RepLeftResults)
                .ToReactiveProperty();

            RepRightResults = this.nordBordTestContext.ObserveProperty(t => t.RepRightResults)
                .ToReactiveProperty();

            LeftRep = this.nordBordTestContext.ObserveProperty(t => t.RepetitionLeftIsEnabledCount).ToReadOnlyReactiveProperty();

            RightRep = this.nordBordTestContext.ObserveProperty(t => t.RepetitionRightIsEnabledCount).ToReadOnlyReactiveProperty();

            // Two-way: edits to Notes are written to the context's Notes, and context changes flow
            // back.
            Notes = this.nordBordTestContext.ToReactivePropertyAsSynchronized(c => c.Notes);

            this.eventAggregator.GetEvent<TestButtonEvent>().Subscribe(TurnOnAllResults);
        }

        ~TestResultsControlViewModel()
        {
            // Guarded with ?. because instances built with the parameterless constructor never set
            // eventAggregator.
            this.eventAggregator?.GetEvent<TestButtonEvent>().Unsubscribe(TurnOnAllResults);
        }

        #endregion
        public ReactiveProperty<ObservableCollection<Core.Models.Force>> RepLeftResults { get; }

        public ReactiveProperty<ObservableCollection<Core.Models.Force>> RepRightResults { get; }

        public ReadOnlyReactiveProperty<int> LeftRep { get; }

        public ReadOnlyReactiveProperty<int> RightRep { get; }

        public ReactiveProperty<string> Notes { get; }

        #region [PRIVATE METHODS]

        /// <summary>
        /// Every button id other than Start is ignored. The names passed to NotifyPropertyChanged
        /// must match the context's property names, because the ObserveProperty subscriptions above
        /// listen by property.
        /// </summary>
        private void TurnOnAllResults(TestButtonId testButtonId)
        {
            if (testButtonId == TestButtonId.Start)
            {
                foreach (var result in nordBordTestContext.RepLeftResults)
                {
                    result.IsEnabled = true;
                }
                nordBordTestContext.NotifyPropertyChanged("RepLeftResults");

                foreach (var result in nordBordTestContext.RepRightResults)
                {
                    result.IsEnabled = true;
                }
                nordBordTestContext.NotifyPropertyChanged("RepRightResults");
            }
        }

        #endregion
    }
}
