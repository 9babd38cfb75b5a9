using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Services;
using Serilog;

namespace Prirarel.RalriVex.NordBord.ViewModels
{
    internal class AthletePositionControlViewModel : BindableBase, INavigationAware
    {
        #region [MEMBERS]

        private readonly IEventAggregator eventAggregator;

        private readonly NordBordTestContext nordBordTestContext;

        #endregion

        #region [CTOR]

        public AthletePositionControlViewModel()
        {
            // Search
            SearchText = new ReactivePropertySlim<string>();

            // Selected Position
            SelectedPosition = new ReactivePropertySlim<KneePositionItem>();
        }

        public AthletePositionControlViewModel(IEventAggregator eventAggregator,
            NordBordTestContext nordBordTestContext)
            : this()
        {
            this.eventAggregator = eventAggregator;

            this.nordBordTestContext = nordBordTestContext;

            // Display Values 
            AvailablePositions = this.nordBordTestContext.ObserveProperty(t => t.KneePositions).ToReadOnlyReactivePropertySlim();
            SelectedPosition.Value = this.nordBordTestContext.KneePosition;
            SelectedPosition.PropertyChanged += SelectedPositionChanged_Handler;
            FilteredPositions = SearchText.Select(s =>
            {
                if (!string.IsNullOrEmpty(s) && !string.IsNullOrWhiteSpace(s))
                    return new ObservableCollection<KneePositionItem>(AvailablePositions.Value.Where(t => t.Name.ToLower().Contains(s.ToLower())));

                return AvailablePositions.Value;
            }).ToReadOnlyReactivePropertySlim();

            FilteredPositions.PropertyChanged += FilteredPositions_PropertyChanged;
            
            IsPositionSelectionEnabled = this.nordBordTestContext.ObserveProperty(t => t.IsSelectionEnabled).ToReadOnlyReactivePropertySlim();

            // Subscribe to NordBordTestContext property changed
            this.nordBordTestContext.PropertyChanged += NordBordTestContext_PropertyChanged;
        }

        ~AthletePositionControlViewModel()
        {
            if (SelectedPosition != null)
                SelectedPosition.PropertyChanged -= SelectedPositionChanged_Handler;

            if (nordBordTestContext != null)
                nordBordTestContext.PropertyChanged -= NordBordTestContext_PropertyChanged;
        }

        #endregion

        // Needs to be used in Search box filtering. Original is not changed.

        #region [INavigationAware]

        public ReadOnlyReactivePropertySlim<ObservableCollection<KneePositionItem>> AvailablePositions { get; }

        

        public ReadOnlyReactivePropertySlim<ObservableCollection<KneePositionItem>> FilteredPositions { get; }

        public ReactivePropertySlim<KneePositionItem> SelectedPosition { get; }

        public ReactivePropertySlim<String> SearchText { get; }

        public ReadOnlyReactivePropertySlim<bool> IsPositionSelectionEnabled { get; }
        
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            DiagnosticsClient.TrackPageView("AthletePositionControl");
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {

        }

        #endregion

        #region [PRIVATE METHODS]

        /// <summary>
        /// Called whenever user makes a change to search field and FilteredPositions are updated, find the corresponding
        /// position and set it as selected.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FilteredPositions_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // If KneePosition is null, we do not have previously selected Position - e.g. nothing will be marked as selected
            if (nordBordTestContext.KneePosition != null)
            {
                // Filtered position
                var position = FilteredPositions.Value?.FirstOrDefault(p => p.KneePositionID == nordBordTestContext.KneePosition.KneePositionID);
                // If this filtered position is not null, this means it is contained within displayed positions - select it again.
                if (position != null)
                {
                    SelectedPosition.Value = position;
                }
            }
        }

        /// <summary>
        /// Update the positions dropdown.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NordBordTestContext_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(nordBordTestContext.KneePosition))
            {
                SelectedPosition.Value = nordBordTestContext.KneePosition;
            }
        }

        /// <summary>
        /// Update selected knee position and publish correct event.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        private void SelectedPositionChanged_Handler(object o, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (SelectedPosition.Value != null)
            {
                // Change it in Context
                nordBordTestContext.KneePosition = SelectedPosition.Value;
            }
            else
            {
                // Do not deselect if it is in the list
                if (nordBordTestContext.KneePosition != null && nordBordTestContext.KneePositions.Any(p => p.KneePositionID == nordBordTestContext.KneePosition.KneePositionID))
                {
                    return;
                }

                Log.Warning("Deselecting KneePosition");
                // Deselect in Context
                nordBordTestContext.KneePosition = SelectedPosition.Value;
            }

            // This is required to switch test buttons to NotReady when user deselects KneePosition
            eventAggregator?.GetEvent<TestButtonsCanExecuteChangedEvent>().Publish();

            if (nordBordTestContext.IsPositionAllowedToUpdate)
            {
                eventAggregator.GetEvent<AthleteTestPositionSelectedEvent>().Publish(nordBordTestContext.KneePosition?.Name);
                return;
            }

            eventAggregator.GetEvent<AthleteTestPositionChangedEvent>().Publish(nordBordTestContext.KneePosition?.Name);
        }

        #endregion
    }
}
