using System;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Serilog;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.Core.ViewModels {
	/// <summary>
	/// Implements the team selection control view model
	/// </summary>
	/// <seealso cref="Prism.Mvvm.BindableBase" />
	public class TeamSelectControlViewModel : BindableBase {
		/// <summary>
		/// The athlete context instance provides observable user information, selected team and athlete.
		/// </summary>
		private readonly AthleteContext athleteContext;

		/// <summary>
		/// The instance prvides dialog UI service.
		/// </summary>
		private readonly IDialogService dialogService;

		/// <summary>
		/// The selected team instance.
		/// </summary>
		private Team selectedTeam;

		/// <summary>
		/// Initializes a new instance of the <see cref="TeamSelectControlViewModel"/> class.
		/// </summary>
		/// <remarks>
		/// Required by the designer
		/// </remarks>
		public TeamSelectControlViewModel() {
			// Empty reactive properties give designer bindings non-null sources; the other
			// constructor replaces them.
			Teams = new ReadOnlyReactiveProperty<System.Collections.ObjectModel.ObservableCollection<Team>>(new ReactiveProperty<System.Collections.ObjectModel.ObservableCollection<Team>>());
			CurrentTeam = new ReadOnlyReactiveProperty<Team>(new ReactiveProperty<Team>());
			ChangeTeamCommand = new DelegateCommand(ChangeTeam, CanChangeTeam);
			CancelCommand = new DelegateCommand(Cancel);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TeamSelectControlViewModel"/> class.
		/// </summary>
		/// <param name="athleteContext">The athlete context instance provides observable user information.</param>
		/// <param name="dialogService">The instance prvides dialog UI service.</param>
		public TeamSelectControlViewModel(AthleteContext athleteContext, IDialogService dialogService) : this() {
			this.athleteContext = athleteContext;
			this.dialogService = dialogService;
			
			Teams = this.athleteContext.ObserveProperty(m => m.Teams).ToReadOnlyReactiveProperty();
			CurrentTeam = this.athleteContext.ObserveProperty(m => m.SelectedTeam).ToReadOnlyReactiveProperty();

			// Preselects the current team so IsChangeTeam starts false and the change command
			// starts disabled.
			SelectedTeam = CurrentTeam.Value;
		}

		/// <summary>
		/// Gets the list of teams.
		/// </summary>
		/// <value>
		/// Gets the teams.
		/// </value>
		public ReadOnlyReactiveProperty<System.Collections.ObjectModel.ObservableCollection<Team>> Teams { get; private set; }

		/// <summary>
		/// Gets the current team.
		/// </summary>
		/// <value>
		/// The current team.
		/// </value>
		public ReadOnlyReactiveProperty<Team> CurrentTeam { get; private set; }

		/// <summary>
		/// Gets or sets the selected team.
		/// </summary>
		/// <value>
		/// The selected team.
		/// </value>
		public Team SelectedTeam {
			get { return selectedTeam; }
			set {
				// UpdateCommands runs only when the selected team actually changes.
				SetProperty(ref selectedTeam, value, UpdateCommands);
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is change team.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is change team; otherwise, <c>false</c>.
		/// </value>
		public bool IsChangeTeam =>
			SelectedTeam != null && !Equals(athleteContext.SelectedTeam, SelectedTeam);

		/// <summary>
		/// Gets the change team command.
		/// </summary>
		/// <value>
		/// The command instance.
		/// </value>
		public ICommand ChangeTeamCommand { get; private set; }

		/// <summary>
		/// Gets the cancel command.
		/// </summary>
		/// <value>
		/// The command instance.
		/// </value>
		public ICommand CancelCommand { get; private set; }

		/// <summary>
		/// Updates the commands whether they may be executeble or not.
		/// </summary>
		private void UpdateCommands() {
			((DelegateCommand)ChangeTeamCommand).RaiseCanExecuteChanged();
			// IsChangeTeam is computed, so its change has to be raised by hand.
			RaisePropertyChanged(nameof(IsChangeTeam));
		}

		/// <summary>
		/// Determines whether this instance can change the team.
		/// </summary>
		/// <returns>
		///   <c>true</c> if this instance can change team; otherwise, <c>false</c>.
		/// </returns>
		private bool CanChangeTeam() {
			return IsChangeTeam;
		}

		/// <summary>
		/// Changes the selected team.
		/// </summary>
		private async void ChangeTeam() {
			// Checked again because the command can be run without a prior CanExecute query, and
			// the selection may have changed.
			if(!CanChangeTeam()) {
				return;
			}

			// Start updating
			await athleteContext.SetSelectedTeamAsync(SelectedTeam, true);

			// Close dialog
			dialogService.CloseDialog();
		}

		/// <summary>
		/// Cancels the team selection.
		/// </summary>
		private void Cancel() {
			// Close dialog
			dialogService.CloseDialog();
		}
	}
}
