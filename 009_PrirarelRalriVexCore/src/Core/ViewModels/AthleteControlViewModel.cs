/*
 * View model for an athlete list panel. It mirrors an AthleteContext's athlete list and selected
 * athlete, filters the list by a case-insensitive name search, and sends "LeftSideBarRegion" to
 * editor views for adding, showing or editing athletes and their groups. Permission flags derived
 * from the permissions service gate the commands, which re-query CanExecute when the selected team
 * or a permission changes. Selection flows both ways: context changes are copied into
 * SelectedAthlete, and user selections are written back to the context. Navigation, refresh events
 * and list changes all call SearchText.ForceNotify to rerun the filter, which then re-matches the
 * selection in the new filtered collection.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Akavache;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;
using Serilog;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.Core.ViewModels
{
    internal class AthleteControlViewModel : BindableBase, INavigationAware
    {
        private static readonly ObservableCollection<AthleteListItem> Empty = new ObservableCollection<AthleteListItem>();

        private readonly IEventAggregator eventAggregator;
        private readonly IRegionManager regionManager;

        private readonly IPermissionsService permissionsService;
        private readonly AthleteContext userAthleteContext;

        /// <summary>
        /// Creates the reactive properties and commands; the injecting constructor chains here with
        /// this(), so they exist before it attaches observers to them.
        /// </summary>
        public AthleteControlViewModel()
        {
            IsLoadingAthletes  = new ReactiveProperty<bool>(false);
            SearchText         = new ReactiveProperty<string>();
            SelectedAthlete    = new ReactivePropertySlim<AthleteListItem>();

            AddCommand         = new DelegateCommand(this.AddNewAthlete, this.CanAddNewAthlete);
            ShowCommand        = new DelegateCommand<AthleteListItem>(this.ShowAthlete, this.CanShowAthlete);
            EditCommand        = new DelegateCommand<AthleteListItem>(this.EditAthlete, this.CanEditAthlete);
            RefreshCommand     = new DelegateCommand(this.Refresh);
            EditGroupCommand   = new DelegateCommand<AthleteListItem>(this.EditGroup, this.CanEditGroup);
        }

        public AthleteControlViewModel(IEventAggregator          eventAggregator,
                                       IRegionManager regionManager,
                                       IPermissionsService permissionsService,
                                       AthleteContext userAthleteContext) : this()
        {
            this.eventAggregator     = eventAggregator;
            this.regionManager       = regionManager;

            this.permissionsService  = permissionsService;
            this.userAthleteContext = userAthleteContext;

            // Each flag re-runs its permission check whenever the service raises a change for
            // Permissions.
            IsEditAthletePermission = permissionsService.ObserveProperty(p => p.Permissions)
                                                         .Select(r => r.AthleteManagementPermission.HasWritePermission())
                                                         .ToReadOnlyReactivePropertySlim();

            IsDeleteAthletePermission = permissionsService.ObserveProperty(p => p.Permissions)
                                                          .Select(r => r.AthleteManagementPermission.HasDeletePermission())
                                                          .ToReadOnlyReactivePropertySlim();

            IsEditGroupPermission    = permissionsService.ObserveProperty(p => p.Permissions)
                                                         .Select(r => r.GroupManagementPermission.HasWritePermission())
                                                         .ToReadOnlyReactivePropertySlim();

            IsDeleteGroupPermission = permissionsService.ObserveProperty(p => p.Permissions)
                                                          .Select(r => r.GroupManagementPermission.HasDeletePermission())
                                                          .ToReadOnlyReactivePropertySlim();


            // The local selection is seeded before the handler is attached, so this first
            // assignment is not written back to the context.
            SelectedAthlete.Value   = this.userAthleteContext.SelectedAthlete;
            SelectedAthlete.PropertyChanged += SelectedAthleteChanged;

            // Two-way synchronized with the context's AthleteList, so either side sees the other's
            // new collection.
            Athletes = this.userAthleteContext.ToReactivePropertyAsSynchronized(o => o.AthleteList, ReactivePropertyMode.Default);

            this.userAthleteContext.PropertyChanged += NotifyFilteredAthletes;

            // CombineLatest reruns this whenever the list or the search text emits. A non-blank
            // search such as "an" yields a new collection holding only names that contain it in
            // any case, e.g. "Dana" and "Anton". Blank or whitespace text, or a null list, returns
            // the source list itself.
            FilteredAthletes = Athletes.CombineLatest(SearchText, (al, s) =>
                                       {
                                           if (!string.IsNullOrEmpty(s) && !string.IsNullOrWhiteSpace(s) && al != null)
                                           {
                                               return new ObservableCollection<AthleteListItem>(al.Where(a => a.FullName.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0));
                                           }

                                           return al;
                                       })
                                       .ToReadOnlyReactiveProperty();

            // Each new filtered collection holds different instances from the old one, so the
            // handler re-points SelectedAthlete at the matching item.
            FilteredAthletes.PropertyChanged += FilteredAthletes_PropertyChanged;


            // Kept private; AddCommand, ShowCommand and EditCommand observe its Value so
            // CanExecute is re-evaluated when the team changes.
            SelectedTeam = this.userAthleteContext.ObserveProperty(c => c.SelectedTeam).ToReadOnlyReactiveProperty();


            ((DelegateCommand)AddCommand).ObservesProperty(() => SelectedTeam.Value)
                      .ObservesProperty(() => IsEditAthletePermission.Value);

            ((DelegateCommand<AthleteListItem>)ShowCommand).ObservesProperty(() => SelectedTeam.Value)
                       .ObservesProperty(() => IsEditAthletePermission.Value);

            ((DelegateCommand<AthleteListItem>)EditCommand).ObservesProperty(() => SelectedTeam.Value)
                       .ObservesProperty(() => IsEditAthletePermission.Value);

            ((DelegateCommand<AthleteListItem>)EditGroupCommand).ObservesProperty(() => IsEditGroupPermission.Value);


            // The event payload says whether a reload has finished and drives the loading flag.
            eventAggregator.GetEvent<AthleteRefreshEvent>().Subscribe(HandleAthleteRefreshEvent);
        }

        /// <summary>
        /// Runs only when the garbage collector finalizes the object. The null checks cover an
        /// instance built with the parameterless constructor, where these handlers were never
        /// attached.
        /// </summary>
        ~AthleteControlViewModel()
        {
            if (userAthleteContext != null)
            {
                userAthleteContext.PropertyChanged -= NotifyFilteredAthletes;
            }

            if (FilteredAthletes != null)
            {
                FilteredAthletes.PropertyChanged -= FilteredAthletes_PropertyChanged;
            }

            if (SelectedAthlete != null)
            {
                SelectedAthlete.PropertyChanged -= SelectedAthleteChanged;
            }

            eventAggregator?.GetEvent<AthleteRefreshEvent>().Unsubscribe(HandleAthleteRefreshEvent);

        }


        public ICommand AddCommand { get; private set; }

        public ReactiveProperty<ObservableCollection<AthleteListItem>> Athletes { get; private set; }

        public ICommand ShowCommand { get; private set; }

        public ICommand EditCommand { get; private set; }

        public ICommand EditGroupCommand { get; private set; }

        public ReadOnlyReactiveProperty<ObservableCollection<AthleteListItem>> FilteredAthletes { get; private set; }

        public ReactiveProperty<bool> IsLoadingAthletes { get; private set; }

        public ICommand LoadedCommand { get; private set; }

        public ICommand RefreshCommand { get; private set; }

        public ReadOnlyReactivePropertySlim<bool> IsEditAthletePermission { get; }

        public ReadOnlyReactivePropertySlim<bool> IsDeleteAthletePermission { get; }

        public ReadOnlyReactivePropertySlim<bool> IsEditGroupPermission { get; }

        public ReadOnlyReactivePropertySlim<bool> IsDeleteGroupPermission { get; }

        public ReactiveProperty<string> SearchText { get; private set; }

        public ReactivePropertySlim<AthleteListItem> SelectedAthlete { get; }

        private ReadOnlyReactiveProperty<Team> SelectedTeam { get; }

        /// <summary>
        /// Returning true lets Prism reuse this existing instance for every navigation to the view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            DiagnosticsClient.TrackPageView("AthleteControl");
            // Re-emits the current text so the filter runs again against the current list when the
            // view is shown.
            SearchText.ForceNotify();
        }

        private void AddNewAthlete()
        {
            // Only the team id is sent; EditAthlete adds the athlete's Id as well.
            var navigationParameters = new NavigationParameters
            {
                { nameof(userAthleteContext.SelectedTeamId), userAthleteContext.SelectedTeamId },
            };
            regionManager.RequestNavigate("LeftSideBarRegion", "AthleteEditorControl", navigationParameters);
        }

        private bool CanAddNewAthlete()
        {
            return IsEditAthletePermission.Value && userAthleteContext.SelectedTeam != null;
        }

        private bool CanShowAthlete(AthleteListItem athleteListItem)
        {
            // Opposite of CanEditAthlete on the permission flag: with a team and an item, exactly
            // one of Show and Edit is enabled, and both open the same editor.
            return !IsEditAthletePermission.Value && userAthleteContext.SelectedTeam != null && athleteListItem != null;
        }

        private bool CanEditAthlete(AthleteListItem athleteListItem)
        {
            return IsEditAthletePermission.Value && userAthleteContext.SelectedTeam != null && athleteListItem != null;
        }

        private void ShowAthlete(AthleteListItem athleteListItem)
        {
            EditAthlete(athleteListItem);
        }

        private void EditAthlete(AthleteListItem athleteListItem)
        {
            var navigationParameters = new NavigationParameters
            {
                { nameof(userAthleteContext.SelectedTeamId), userAthleteContext.SelectedTeamId },
                { nameof(AthleteListItem.Id), athleteListItem.Id },
            };
            regionManager.RequestNavigate("LeftSideBarRegion", "AthleteEditorControl", navigationParameters);
        }

        private bool CanEditGroup(AthleteListItem athleteListItem)
        {
            // Guid.Empty marks an athlete with no group, so there is nothing to open.
            return IsEditGroupPermission?.Value == true && athleteListItem != null && athleteListItem.GroupId != Guid.Empty;
        }

        private void EditGroup(AthleteListItem athleteListItem)
        {
            regionManager.RequestNavigate("LeftSideBarRegion", "AthleteGroupEditorControl", new NavigationParameters { { "Id", athleteListItem.GroupId } });
        }

        private void FilteredAthletes_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (userAthleteContext.SelectedAthlete != null)
            {
                // Matches on Id and GroupId first, since one athlete can appear once per group.
                // With the selection at (X, G2) and items (X, G1) and (X, G2), the second is
                // chosen; if only (X, G1) remains, the Id-only fallback picks it. With no match
                // the old selection stays.
                var item = FilteredAthletes.Value?.FirstOrDefault(a => a.Id == userAthleteContext.SelectedAthlete.Id && a.GroupId == userAthleteContext.SelectedAthlete.GroupId)
                           ?? FilteredAthletes.Value?.FirstOrDefault(a => a.Id == userAthleteContext.SelectedAthlete.Id);

                if (item != null)
                {
                    SelectedAthlete.Value = item;
                }
            }
        }

        private void HandleAthleteRefreshEvent(bool hasAthleteRefreshFinished)
        {
            // False shows the loading state; true clears it and refilters the refreshed list.
            IsLoadingAthletes.Value = !hasAthleteRefreshFinished;
            SearchText.ForceNotify();
        }

        private void NotifyFilteredAthletes(object sender, PropertyChangedEventArgs e)
        {
            // Other property names of the context are ignored.
            switch (e.PropertyName)
            {
                case nameof(AthleteContext.AthleteList):
                    SearchText.ForceNotify();
                    break;
                case nameof(AthleteContext.SelectedAthlete):
                    // This assignment raises SelectedAthleteChanged, which writes the same item
                    // back to the context, before the list is refiltered.
                    SelectedAthlete.Value = userAthleteContext.SelectedAthlete;
                    SearchText.ForceNotify();
                    break;
            }
        }

        /// <summary>
        /// async void because DelegateCommand takes an Action; IsLoadingAthletes is not set here
        /// but by HandleAthleteRefreshEvent.
        /// </summary>
        private async void Refresh()
        {
            await userAthleteContext.LoadAthletes(true, true);
        }

        private void SelectedAthleteChanged(object o, PropertyChangedEventArgs e)
        {
            // A non-null selection always goes to the context. A null is passed on only when the
            // context has no selection or its athlete is gone from AthleteList, so a null raised
            // while the list swaps collections keeps a selection that still exists.
            if (SelectedAthlete.Value != null)
            {
                userAthleteContext.SelectedAthlete = SelectedAthlete.Value;
            }
            else if (userAthleteContext.SelectedAthlete == null || !userAthleteContext.AthleteList.Any(a => a.Id == userAthleteContext.SelectedAthlete.Id))
            {
                // Recorded because clearing the shared selection affects every other consumer of
                // the context.
                Log.Warning("Deselecting Athlete");
                userAthleteContext.SelectedAthlete = SelectedAthlete.Value;
            }
        }
    }
}
