/*
 * Backs a searchable list of training programs and keeps the list's selection in step with
 * GroinBarTrainingContext in both directions. The constructor that takes services builds several
 * reactive properties: the full list, the search-filtered list, the read-only flag and the
 * permission flags. It also attaches three PropertyChanged handlers that pass the selected program
 * between the local property and the context. The add, show and edit commands open the builder
 * view in the left side bar region, and the delete command removes a program through the context;
 * whether they can run follows the read-only flag and the permissions. LoadedCommand loads
 * exercises once, and only when the context holds no programs yet.
 */
namespace Prirarel.RalriVex.GroinBar.ViewModels {
    using Prism.Commands;
    using Prism.Events;
    using Prism.Mvvm;
    using Prism.Regions;
    using Reactive.Bindings;
    using Reactive.Bindings.Extensions;
    using Serilog;
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Windows.Input;
    using Prirarel.RalriVex.Core.Contexts;
    using Prirarel.RalriVex.Core.Events;
    using Prirarel.RalriVex.Core.Extensions;
    using Prirarel.RalriVex.Core.Models;
    using Prirarel.RalriVex.Core.Services;

    internal class TrainingProgramControlViewModel : BindableBase, INavigationAware {
        #region Fields

        private readonly AthleteContext athleteContext;
        private readonly IEventAggregator eventAggregator;
        private readonly IRegionManager regionManager;
        private readonly GroinBarTrainingContext groinBarTrainingContext;
        private readonly ExperimentalContext experimentalContext;
        private readonly IPermissionsService permissionsService;

        #endregion

        #region Constructors 
        /// <summary>
        /// Sets up the members that need no services; the service constructor runs this first and
        /// then replaces IsReadOnly, so the placeholder built here only matters for an instance
        /// made without services.
        /// </summary>
        public TrainingProgramControlViewModel() {
            this.isLoaded = false;

            this.SearchText = new ReactivePropertySlim<string>();
            this.IsReadOnly = new ReactivePropertySlim<bool>(mode: ReactivePropertyMode.Default, initialValue: true)
                .ToReadOnlyReactivePropertySlim(initialValue: false);
            this.SelectedTrainingProgram = new ReactivePropertySlim<TrainingProgram>();

            // Can-execute turns false once Load has finished its first run.
            this.LoadedCommand = new DelegateCommand(
                executeMethod: this.Load,
                canExecuteMethod: this.CanLoad);

            this.AddTrainingProgramCommand =
                    new DelegateCommand(
                        executeMethod: this.AddTrainingProgram,
                        canExecuteMethod: this.CanAddTrainingProgram);

            this.ShowTrainingProgramCommand = new DelegateCommand<TrainingProgram>(
                executeMethod: this.ShowTrainingProgram,
                canExecuteMethod: this.CanShowTrainingProgram);

            this.EditTrainingProgramCommand = new DelegateCommand<TrainingProgram>(
                executeMethod: this.EditTrainingProgram,
                canExecuteMethod: this.CanEditTrainingProgram);

            this.DeleteTrainingProgramCommand = new DelegateCommand<TrainingProgram>(
                executeMethod: this.DeleteTrainingProgram,
                canExecuteMethod: this.CanDeleteTrainingProgram);


        }
        #endregion

        #region Destructors 
        /// <summary>
        /// Detaches the handlers attached by the service constructor; the null checks cover an
        /// instance built through the parameterless constructor only, where the filtered list and
        /// the context are never set.
        /// </summary>
        ~TrainingProgramControlViewModel() {
            if (this.SelectedTrainingProgram != null) this.SelectedTrainingProgram.PropertyChanged -= this.SelectedTrainingProgram_PropertyChanged;
            if (this.FilteredTrainingPrograms != null) this.FilteredTrainingPrograms.PropertyChanged -= this.FilteredTrainingPrograms_PropertyChanged;
            if (this.groinBarTrainingContext != null) this.groinBarTrainingContext.PropertyChanged -= this.GroinBarTrainingContext_PropertyChanged;
        }
        #endregion

        #region Public Constructors 
        public TrainingProgramControlViewModel(IRegionManager regionManager, IEventAggregator eventAggregator, GroinBarTrainingContext groinBarTrainingContext, AthleteContext athleteContext, ExperimentalContext experimentalContext, IPermissionsService permissionsService)
            : this() {
            this.athleteContext = athleteContext;
            this.eventAggregator = eventAggregator;
            this.regionManager = regionManager;
            this.groinBarTrainingContext = groinBarTrainingContext;
            this.experimentalContext = experimentalContext;
            this.permissionsService = permissionsService;

            // Recomputed whenever the permissions service raises a change of Permissions; write
            // permission feeds IsReadOnly below, while delete permission gates only the delete
            // command.
            this.IsEditTrainingProgramPermission = this.permissionsService.ObserveProperty(p => p.Permissions).Select(r => r.TrainingProgramPermission.HasWritePermission()).ToReadOnlyReactivePropertySlim();
            this.IsDeleteTrainingProgramPermission = this.permissionsService.ObserveProperty(p => p.Permissions).Select(r => r.TrainingProgramPermission.HasDeletePermission()).ToReadOnlyReactivePropertySlim();

            // Pushes the context's current flattened list at once, so the list and the filter
            // below have a value before any change happens.
            this.TrainingPrograms = this.groinBarTrainingContext.ObserveProperty(t => t.FlattenedTrainingPrograms, isPushCurrentValueAtFirst: true).ToReadOnlyReactivePropertySlim();

            // The initial value is copied before the handler is attached, so seeding from the
            // context does not call back into it.
            this.SelectedTrainingProgram.Value = this.groinBarTrainingContext.SelectedTrainingProgram;
            this.SelectedTrainingProgram.PropertyChanged += this.SelectedTrainingProgram_PropertyChanged;

            this.IsSelectionEnabled = this.groinBarTrainingContext.ObserveProperty(t => t.IsSelectionEnabled, isPushCurrentValueAtFirst: true).ToReadOnlyReactivePropertySlim();

            // CombineLatest emits only after both the list and the search text have produced a
            // value, and then again on each change of either. Search text that is null, empty or
            // only whitespace yields the context's list unchanged, and a null list stays null.
            // Otherwise the result is a new collection of the programs whose Name contains the
            // text regardless of case, so 'add' matches 'Hip Adduction'.
            this.FilteredTrainingPrograms = this.TrainingPrograms.CombineLatest(this.SearchText,
                                                                                resultSelector: (tp, s) => {
                                                                                    if (!string.IsNullOrEmpty(s) && !string.IsNullOrWhiteSpace(s) && tp != null) return new ObservableCollection<TrainingProgram>(tp.Where(p => p.Name.ToLower().Contains(s.ToLower())));
                                                                                    return tp;
                                                                                }).ToReadOnlyReactivePropertySlim();
            // Re-targets the selection whenever the filtered list is replaced.
            this.FilteredTrainingPrograms.PropertyChanged += this.FilteredTrainingPrograms_PropertyChanged;

            this.IsTeamSelected = this.athleteContext.ObserveProperty(c => c.SelectedTeam).Select(t => t != null).ToReadOnlyReactivePropertySlim();
            // Mirrors selection changes made elsewhere in the context into
            // SelectedTrainingProgram.
            this.groinBarTrainingContext.PropertyChanged += this.GroinBarTrainingContext_PropertyChanged;

            // Editing is allowed only when the experimental edit flag is on and the user has write
            // permission. With the flag on but no write permission, the result is false || true =
            // true (read-only); with the flag on and permission granted, it is false.
            this.IsReadOnly = this.experimentalContext.ObserveProperty(c => !c.IsEditTrainingPrograms, isPushCurrentValueAtFirst: true)
                .CombineLatest(this.IsEditTrainingProgramPermission,
                    (ro, p) => ro || !p)
                .ToReadOnlyReactivePropertySlim();

            ((DelegateCommand)this.AddTrainingProgramCommand).ObservesProperty(() => IsReadOnly.Value);
            ((DelegateCommand<TrainingProgram>)this.ShowTrainingProgramCommand).ObservesProperty(() => IsReadOnly.Value);
            ((DelegateCommand<TrainingProgram>)this.EditTrainingProgramCommand).ObservesProperty(() => IsReadOnly.Value);
            ((DelegateCommand<TrainingProgram>)this.DeleteTrainingProgramCommand).ObservesProperty(() => IsReadOnly.Value)
                .ObservesProperty(()=>this.IsDeleteTrainingProgramPermission.Value);
        }
        #endregion

        #region Properties 
        /// <summary>
        /// Replaced in the service constructor by the combined experimental-flag and permission
        /// value.
        /// </summary>
        public ReadOnlyReactivePropertySlim<bool> IsReadOnly { get; }
        public ReadOnlyReactivePropertySlim<ObservableCollection<TrainingProgram>> TrainingPrograms { get; }
        public ReactivePropertySlim<TrainingProgram> SelectedTrainingProgram { get; }
        public ReadOnlyReactivePropertySlim<bool> IsSelectionEnabled { get; }
        public Reactive.Bindings.ReadOnlyReactivePropertySlim<bool> IsTeamSelected { get; }
        public ReactivePropertySlim<string> SearchText { get; }
        public ReadOnlyReactivePropertySlim<ObservableCollection<TrainingProgram>> FilteredTrainingPrograms { get; }
        public ReadOnlyReactivePropertySlim<bool> IsEditTrainingProgramPermission { get; }
        public ReadOnlyReactivePropertySlim<bool> IsDeleteTrainingProgramPermission { get; }

        #region Commands
        /// <summary>
        /// Through Prism, the four program commands re-query CanExecute whenever IsReadOnly.Value
        /// changes, and the delete command also does so when the delete permission changes.
        /// </summary>
        public ICommand LoadedCommand { get; }
        public ICommand AddTrainingProgramCommand { get; }
        public ICommand ShowTrainingProgramCommand { get; }
        public ICommand EditTrainingProgramCommand { get; }
        public ICommand DeleteTrainingProgramCommand { get; }
        #endregion

        #endregion

        #region Methods
        /// <summary>
        /// Returning true makes Prism reuse this instance for every navigation to its view instead
        /// of creating a new one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) {
            return true;
        }
        public void OnNavigatedFrom(NavigationContext navigationContext) {
            ;
        }
        /// <summary>
        /// Records a page view each time the view is navigated to.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext) {
            DiagnosticsClient.TrackPageView(pageName: "TrainingProgramControl");
        }

        #region Load Methods
        private bool isLoaded;
        private bool CanLoad() => !this.isLoaded;
        /// <summary>
        /// Exercises are loaded only if the context's TrainingPrograms is null or empty; the flag
        /// is set only after that load has completed.
        /// </summary>
        private async void Load() {
            if (!this.isLoaded) {
                if (this.groinBarTrainingContext.TrainingPrograms?.Any() != true) await this.groinBarTrainingContext.LoadExercises();

                this.isLoaded = true;
            }
        }
        #endregion
        #region AddTrainingProgram Methods
        private bool CanAddTrainingProgram() => !this.IsReadOnly.Value;
        /// <summary>
        /// Opens the builder with no Id and widens the left side bar through SideBarEvent.
        /// </summary>
        private void AddTrainingProgram() {
            this.regionManager.RequestNavigate("LeftSideBarRegion", "TrainingProgramBuilderControl");
            this.eventAggregator.GetEvent<SideBarEvent>().Publish(new SideBarEventArgument { IsLeftSideBarMax = true });
        }
        #endregion
        #region ShowTrainingProgram Methods
        /// <summary>
        /// Enabled only in read-only mode, so show and edit are never both enabled for the same
        /// program; the program must also match an entry of the context's TrainingPrograms by Id.
        /// </summary>
        private bool CanShowTrainingProgram(TrainingProgram trainingProgram) => trainingProgram != null && this.IsReadOnly.Value && this.groinBarTrainingContext.TrainingPrograms.Any(e => e.Id == trainingProgram.Id);
        /// <summary>
        /// Reuses the edit navigation, which passes the current IsReadOnly value; that value is
        /// true whenever this command is enabled.
        /// </summary>
        private void ShowTrainingProgram(TrainingProgram trainingProgram) {
            this.EditTrainingProgram(trainingProgram);
        }
        #endregion
        #region EditTrainingProgram Methods
        private bool CanEditTrainingProgram(TrainingProgram trainingProgram) => trainingProgram != null && !this.IsReadOnly.Value && this.groinBarTrainingContext.TrainingPrograms.Any(e => e.Id == trainingProgram.Id);
        /// <summary>
        /// The builder receives the program Id and the current read-only flag as navigation
        /// parameters, and the left side bar is then widened.
        /// </summary>
        private void EditTrainingProgram(TrainingProgram trainingProgram) {
            var p = new NavigationParameters {
                { "Id", trainingProgram.Id },
                { "IsReadOnly", this.IsReadOnly.Value }
            };
            this.regionManager.RequestNavigate("LeftSideBarRegion", "TrainingProgramBuilderControl", p);
            this.eventAggregator.GetEvent<SideBarEvent>().Publish(new SideBarEventArgument { IsLeftSideBarMax = true });
        }
        #endregion
        #region DeleteTrainingProgram Methods
        /// <summary>
        /// Requires delete permission, write mode and a program whose Id appears in the context's
        /// list.
        /// </summary>
        private bool CanDeleteTrainingProgram(TrainingProgram trainingProgram) => this.IsDeleteTrainingProgramPermission.Value && trainingProgram != null && !this.IsReadOnly.Value && this.groinBarTrainingContext.TrainingPrograms.Any(e => e.Id == trainingProgram.Id);
        /// <summary>
        /// Removal goes through the context; because the method is async void, the command caller
        /// does not wait for it.
        /// </summary>
        private async void DeleteTrainingProgram(TrainingProgram trainingProgram) {
            await this.groinBarTrainingContext.RemoveTrainingProgramAsync(trainingProgram);
        }
        #endregion
        #endregion

        #region Event Handlers
        /// <summary>
        /// When the filtered list changes, points SelectedTrainingProgram at the object in the new
        /// list that has the same Id as the context's selection, so the selected value is an item
        /// the list actually holds. If no program in the filtered list has that Id, the local
        /// selection is left as it is.
        /// </summary>
        private void FilteredTrainingPrograms_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (this.groinBarTrainingContext.SelectedTrainingProgram != null) {
                var trainingProgram = this.FilteredTrainingPrograms.Value?.FirstOrDefault(t => t.Id == this.groinBarTrainingContext.SelectedTrainingProgram.Id);
                if (trainingProgram != null) this.SelectedTrainingProgram.Value = trainingProgram;
            }
        }
        /// <summary>
        /// Copies the context's selection into the local property; when the value differs, this in
        /// turn runs SelectedTrainingProgram_PropertyChanged, which passes it back to the context.
        /// </summary>
        private void GroinBarTrainingContext_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == nameof(this.groinBarTrainingContext.SelectedTrainingProgram)) this.SelectedTrainingProgram.Value = this.groinBarTrainingContext.SelectedTrainingProgram;
        }

        /// <summary>
        /// A non-null selection is always passed to the context. A null one is ignored while the
        /// context's current selection still matches an entry of TrainingPrograms by Id. The
        /// context is cleared only when its selection is already null or is no longer in the list.
        /// Test buttons are notified after either assignment, but not on the early return.
        /// </summary>
        private async void SelectedTrainingProgram_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (this.SelectedTrainingProgram.Value != null) {
                await this.groinBarTrainingContext.SetSelectedTrainingProgramAsync(this.SelectedTrainingProgram.Value);
            } else {
                // Don't deselect properly was selected
                if (this.groinBarTrainingContext.SelectedTrainingProgram != null &&
                     this.groinBarTrainingContext.TrainingPrograms.Any(a => a.Id == this.groinBarTrainingContext.SelectedTrainingProgram.Id)) return;
                Log.Warning("Deselecting TrainingProgram");
                await this.groinBarTrainingContext.SetSelectedTrainingProgramAsync(null);
            }
            this.eventAggregator.GetEvent<TestButtonsCanExecuteChangedEvent>().Publish();
        }
        #endregion
    }
}
