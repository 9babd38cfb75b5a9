using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Serilog;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.Core.ViewModels {
	/// <summary>
	/// Implements the team registration info control view model
	/// </summary>
	/// <seealso cref="Prism.Mvvm.BindableBase" />
	/// <seealso cref="Prism.Regions.INavigationAware" />
	internal class TeamInfoControlViewModel : BindableBase, INavigationAware {
		/// <summary>
		/// The user athlete context instance provides observable user information.
		/// </summary>
		private readonly AthleteContext userAthleteContext;

		/// <summary>
		/// The permissions service instance provides user permissions settings.
		/// </summary>
		private readonly IPermissionsService permissionsService;

		/// <summary>
		/// The cloud team API service instance provides team API related functions.
		/// </summary>
		private readonly ICloudTeamApiService cloudTeamApiService;

		/// <summary>
		/// The region manager instance is used to navigation of regions.
		/// </summary>
		private readonly IRegionManager regionManager;

		/// <summary>
		/// The instance prvides dialog UI service.
		/// </summary>
		private readonly IDialogService dialogService;

		/// <summary>
		/// The current team info model instance.
		/// </summary>
		private TeamInfo teamInfo;

		/// <summary>
		/// The new team info model instance.
		/// </summary>
		private TeamInfo newTeamInfo;

		/// <summary>
		/// The edit mode flag.
		/// </summary>
		private bool isEditMode;

		/// <summary>
		/// The team loading flag.
		/// </summary>
		private bool isTeamLoading;

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="TeamInfoControlViewModel" /> class.
		/// </summary>
		/// <remarks>
		/// Required by the designer
		/// </remarks>
		public TeamInfoControlViewModel() {
			// Preinitialized
			isEditMode = false;
			// Starts in the loading state so EditCommand stays disabled until the first team load
			// finishes.
			isTeamLoading = true;
			// Placeholder with a fresh Id for the designer; GetSelectedTeamInfo replaces it, and
			// Clear sets it to null.
			newTeamInfo = new TeamInfo {
				Id = Guid.NewGuid()
			};

			// Create commands
			EditCommand = new DelegateCommand(EditTeamInfo, CanEditTeamInfo)
				.ObservesProperty(() => IsEditPermission)
				.ObservesProperty(() => IsTeamLoading)
				.ObservesProperty(() => IsEditMode)
				.ObservesProperty(() => TeamInfo);

			// CanSave is re-queried only when the NewTeamInfo instance is replaced, not when
			// fields inside it change.
			SaveCommand = new DelegateCommand(Save, CanSave)
				.ObservesProperty(() => IsEditMode)
				.ObservesProperty(() => NewTeamInfo);

			CancelCommand = new DelegateCommand(Cancel);
			UnloadedCommand = new DelegateCommand(Unloaded);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TeamInfoControlViewModel"/> class.
		/// </summary>
		/// <param name="userAthleteContext">The user athlete context instance provides observable user information.</param>
		/// <param name="permissionsService">The permissions service instance provides user permissions settings.</param>
		/// <param name="cloudTeamApiService">The cloud team API service instance provides team API related functions.</param>
		/// <param name="regionManager">The region manager instance is used to navigation of regions.</param>
		/// <param name="dialogService">The instance prvides dialog UI service.</param>
		public TeamInfoControlViewModel(AthleteContext userAthleteContext, IPermissionsService permissionsService, ICloudTeamApiService cloudTeamApiService,
			IRegionManager regionManager, IDialogService dialogService) : this() {
			this.userAthleteContext = userAthleteContext;
			this.permissionsService = permissionsService;
			this.cloudTeamApiService = cloudTeamApiService;
			this.regionManager = regionManager;
			this.dialogService = dialogService;

			// Permission changes raise IsEditPermission, which EditCommand observes, so the
			// command re-evaluates without extra wiring.
			Permissions = this.permissionsService.ObserveProperty(p => p.Permissions).ToReadOnlyReactivePropertySlim();
			// Detached in Unloaded; until then, this view model keeps receiving permission
			// updates.
			Permissions.PropertyChanged += Permissions_PropertyChanged;
		}


		/// <summary>
		/// Gets or sets the team information model instance.
		/// </summary>
		/// <value>The TeamInfo instance.</value>
		public TeamInfo TeamInfo {
			get { return teamInfo; }
			set { SetProperty(ref teamInfo, value); }
		}

		/// <summary>
		/// Gets or sets the new team information model instance.
		/// </summary>
		/// <value>The new TeamInfo instance.</value>
		public TeamInfo NewTeamInfo {
			get { return newTeamInfo; }
			set { SetProperty(ref newTeamInfo, value); }
		}

		/// <summary>
		/// Gets the observable user permissions.
		/// </summary>
		/// <value>The user permissions.</value>
		public ReadOnlyReactivePropertySlim<Permissions> Permissions { get; }

		/// <summary>
		/// Gets a value indicating whether the user has team edit permission.
		/// </summary>
		/// <value>The team edit permission flag.</value>
		public bool IsEditPermission => Permissions?.Value?.UserManagementPermission.
			HasWritePermission() == true;

		/// <summary>
		/// Gets a value indicating whether edit mode is activated.
		/// Edit mode is true and permission is given.
		/// </summary>
		/// <value>The edit mode flag.</value>
		public bool IsEditMode {
			// The stored flag is kept apart from permission: losing write permission hides edit
			// mode, and regaining it restores it without a new edit request.
			get { return isEditMode && IsEditPermission; }
			// IsEditAll is raised only when the stored flag actually changes.
			private set { SetProperty(ref isEditMode, value, () => RaisePropertyChanged(nameof(IsEditAll))); }
		}

		/// <summary>
		/// Gets a value indicating whether edit all mode is activated.
		/// Always off for the single editing of this view model.
		/// </summary>
		/// <value>The edit all mode flag.</value>
		public bool IsEditAll =>
			false;

		/// <summary>
		/// Gets a value indicating whether team loading is active.
		/// </summary>
		/// <value>The team loading flag.</value>
		public bool IsTeamLoading {
			get { return isTeamLoading; }
			private set { SetProperty(ref isTeamLoading, value); }
		}

		/// <summary>
		/// Gets the edit command.
		/// </summary>
		/// <value>The command instance.</value>
		public ICommand EditCommand { get; private set; }

		/// <summary>
		/// Gets the save command.
		/// </summary>
		/// <value>The command instance.</value>
		public ICommand SaveCommand { get; private set; }

		/// <summary>
		/// Gets the cancel command.
		/// </summary>
		/// <value>The command instance.</value>
		public ICommand CancelCommand { get; private set; }

		/// <summary>
		/// Gets the unloaded command.
		/// </summary>
		/// <value>The command instance.</value>
		public ICommand UnloadedCommand { get; private set; }

		/// <summary>
		/// Gets the range list for the selection of the brand.
		/// </summary>
		/// <value>The brand list items.</value>
		public static ReadOnlyObservableCollection<PRIRARELBrand> Brands { get; } = new ReadOnlyObservableCollection<PRIRARELBrand>(new ObservableCollection<PRIRARELBrand>(
				Enum.GetValues(typeof(PRIRARELBrand)).Cast<PRIRARELBrand>().OrderBy(b => b.GetEnumDescription())));

		/// <summary>
		/// Gets the range list for the selection of the country.
		/// </summary>
		/// <value>The country list items.</value>
		public static ReadOnlyObservableCollection<Country> Countries { get; } = new ReadOnlyObservableCollection<Country>(new ObservableCollection<Country>(
				Enum.GetValues(typeof(Country)).Cast<Country>().OrderBy(c => c.GetEnumDescription())));

		/// <summary>
		/// Gets the language list for the selection of the language.
		/// </summary>
		/// <value>The language list items.</value>
		public static ReadOnlyObservableCollection<Language> Languages { get; } = new ReadOnlyObservableCollection<Language>(new ObservableCollection<Language>(
				Enum.GetValues(typeof(Language)).Cast<Language>().OrderBy(l => l.GetEnumDescription())));

		/// <summary>
		/// Gets the sport list for the selection of the sport.
		/// </summary>
		/// <value>The sport list items.</value>
		public static ReadOnlyObservableCollection<Sport> Sports { get; } = new ReadOnlyObservableCollection<Sport>(new ObservableCollection<Sport>(
				Enum.GetValues(typeof(Sport)).Cast<Sport>().OrderBy(s => s.GetEnumDescription())));

		/// <summary>
		/// Gets the range list for the selection of the date/time formatter.
		/// </summary>
		/// <value>The date/time format list items.</value>
		public static ReadOnlyObservableCollection<string> DateFormats { get; } = new ReadOnlyObservableCollection<string>(new ObservableCollection<string> {
			"YYYY/MM/DD", "DD/MM/YYYY", "MM/DD/YYYY"
		});

		/// <summary>
		/// Called when view navigated to.
		/// </summary>
		/// <param name="navigationContext">The navigation context instance containing navigation and parameter data.</param>
		public void OnNavigatedTo(NavigationContext navigationContext) {
			// Read incomming parameters
			navigationContext.Parameters.TryGetValue("IsEditMode", out bool editMode);

			// Track page view
			DiagnosticsClient.TrackPageView("TeamInfoControl - " + (editMode ? "Edit" : "View"));

			// Get selected team info
			GetSelectedTeamInfo(userAthleteContext.SelectedTeam);

			// Set edit mode
			IsEditMode = editMode;
		}

		/// <summary>
		/// Called to determine if this instance can handle the navigation request.
		/// </summary>
		/// <param name="navigationContext">The navigation context instance containing navigation and parameter data.</param>
		/// <returns><c>true</c> if this instance accepts the navigation request; otherwise, <c>false</c>.</returns>
		public bool IsNavigationTarget(NavigationContext navigationContext) {
			// Always reuses this instance, so OnNavigatedFrom must reset the state left by the
			// previous navigation.
			return true;
		}

		/// <summary>
		/// Called when view navigatsed from.
		/// </summary>
		/// <param name="navigationContext">The navigation context instance containing navigation and parameter data.</param>
		public void OnNavigatedFrom(NavigationContext navigationContext) {
			// Resets to the loading state so a reused instance shows no stale team or edit mode on
			// the next navigation.
			Clear();
		}

		/// <summary>
		/// Handles the PropertyChanged event of the Permissions control.
		/// Informs the UI about IsEditAll and IsEdit properties.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		private void Permissions_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			// IsEditMode and IsEditAll depend on permissions through their getters, so the UI is
			// told to read them again.
			RaisePropertyChanged(nameof(IsEditPermission));
			RaisePropertyChanged(nameof(IsEditMode));
			RaisePropertyChanged(nameof(IsEditAll));
		}

		/// <summary>
		/// Handles the Unloaded event of the user control.
		/// </summary>
		private void Unloaded() {
			// After this, permission changes no longer refresh the edit state of this view model.
			Permissions.PropertyChanged -= Permissions_PropertyChanged;
		}

		/// <summary>
		/// Gets the selected team information.
		/// </summary>
		/// <param name="selectedTeam">The selected team.</param>
		private async void GetSelectedTeamInfo(Team selectedTeam) {
			// Start team loading
			IsTeamLoading = true;

			// Set values of the selected team to edit mode
			if(selectedTeam != null) {
				// Fills the form from the selected team right away, before the full load
				// completes.
				NewTeamInfo = new TeamInfo(selectedTeam);
			}

			// Load full team info
			TeamInfo loadedTeamInfo = await cloudTeamApiService.GetTeamAsync(selectedTeam?.ToTeamRegion() ?? default(TeamRegion));

			// Get gotten info
			TeamInfo = loadedTeamInfo;
			// When the load returns null, TeamInfo stays null, which disables editing, and
			// NewTeamInfo keeps the values set from the selected team.
			if(TeamInfo != null) {
				// NewTeamInfo is the instance Save sends; TeamInfo holds the loaded team used by
				// CanEditTeamInfo.
				NewTeamInfo = new TeamInfo(TeamInfo);
			}

			// End team loading
			IsTeamLoading = false;
		}

		/// <summary>
		/// Determines whether this instance can edit team information.
		/// </summary>
		/// <returns><c>true</c> if this instance can change the team; otherwise, <c>false</c>.</returns>
		private bool CanEditTeamInfo() {
			// An empty Id means no real team was loaded, so editing is refused.
			return IsEditPermission && !IsTeamLoading && !IsEditMode && TeamInfo != null && TeamInfo.Id != Guid.Empty;
		}

		/// <summary>
		/// Edits the team information.
		/// </summary>
		private void EditTeamInfo() {
			// Has no effect on IsEditMode reads without write permission, because the getter also
			// requires IsEditPermission.
			IsEditMode = true;
		}

		/// <summary>
		/// Determines whether this instance can save team information.
		/// </summary>
		/// <returns><c>true</c> if this instance can save; otherwise, <c>false</c>.</returns>
		private bool CanSave() {
			// IsEditMode already includes the permission check, so saving also requires write
			// permission.
			return IsEditMode && NewTeamInfo != null && NewTeamInfo.Id != Guid.Empty;
		}

		/// <summary>
		/// Saves the edited team information.
		/// </summary>
		private async void Save() {
			// On a failed update, the dialog stays open in edit mode and the athlete context is
			// left unchanged.
			if(!await cloudTeamApiService.UpdateTeamAsync(NewTeamInfo)) {
				return;
			}

			// Finished, update user athlete context
			userAthleteContext.UpdateTeam(NewTeamInfo.ToTeam());

			// and close parent dialog
			dialogService.CloseDialog();
		}

		/// <summary>
		/// Cancels the editing of team information.
		/// </summary>
		private void Cancel() {
			// Close parent dialog
			dialogService.CloseDialog();
		}

		/// <summary>
		/// Clears the instance to navigated from stage.
		/// </summary>
		private void Clear() {
			// Clear all properties
			NewTeamInfo = null;

			// and the view model
			TeamInfo = null;

			// Set edit mode off
			IsEditMode = false;

			// and the team to loding state
			IsTeamLoading = true;
		}
	}
}
