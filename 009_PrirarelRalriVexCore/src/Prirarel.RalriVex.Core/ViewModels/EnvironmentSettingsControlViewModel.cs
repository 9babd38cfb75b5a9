/*
 * View model for choosing the active environment. Its loaded command runs once: it asks the
 * configuration service for the current environment, rebuilds the environment list, sets the
 * selection, and only then subscribes to its own PropertyChanged. After that, each non-null change
 * of SelectedEnvironment publishes a logout order, stores the choice through the service and
 * reloads the list and selection.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.Core.ViewModels
{
    using Model = Prirarel.RalriVex.Core.Models.Environment;

    public class EnvironmentSettingsControlViewModel : BindableBase
    {
        private readonly IConfigurationService configurationService;
        private readonly IEventAggregator eventAggregator;
        private ObservableCollection<Model> environments;
        private Model selectedEnvironment;
        private bool isLoaded;

        public EnvironmentSettingsControlViewModel()
        {
            environments = new ObservableCollection<Model>();

            // CanLoad is false once isLoaded is set, and Load checks it again itself.
            LoadedCommand = new DelegateCommand(Load, CanLoad);

            isLoaded = false;
        }

        public EnvironmentSettingsControlViewModel(
            IConfigurationService configurationService,
            IEventAggregator eventAggregator) : this()
        {
            this.configurationService = configurationService;
            this.eventAggregator = eventAggregator;
        }

        ~EnvironmentSettingsControlViewModel()
        {
            PropertyChanged -= OnPropertyChanged;
        }

        public ObservableCollection<Model> Environments
        {
            get => environments;
            set => SetProperty(ref environments, value);
        }

        public Model SelectedEnvironment
        {
            get => selectedEnvironment;
            set => SetProperty(ref selectedEnvironment, value);
        }

        public ICommand LoadedCommand { get; private set; }

        private bool CanLoad()
        {
            return !isLoaded;
        }

        private async void Load()
        {
            if (!CanLoad())
            {
                return;
            }

            // The handler is attached after the first selection is assigned, so loading does not
            // publish a logout or store the environment.
            await UpdateSelectedEnvironmentAsync();
            isLoaded = true;

            PropertyChanged += OnPropertyChanged;
        }

        private void OnPropertyChanged(object o, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SelectedEnvironment))
            {
                if (SelectedEnvironment == null)
                {
                    return;
                }

                eventAggregator.GetEvent<OrderToLogoutEvent>().Publish();

                configurationService.SetEnvironment(SelectedEnvironment);
                // This call is not awaited, so the handler returns before the refresh finishes.
                // SetProperty raises PropertyChanged only when the value differs, so the refresh
                // re-enters this handler only if the service returns a different instance.
                UpdateSelectedEnvironmentAsync();
            }
        }

        private void UpdateEnvironments()
        {
            var environments = configurationService?.Environments;

            // The list is copied into a new collection. A null service, a null list or an empty
            // list gives an empty collection.
            Environments = environments != null == true && environments.Any() == true
                ? new ObservableCollection<Model>(environments.Select(e => e))
                : new ObservableCollection<Model>();
        }

        private async Task UpdateSelectedEnvironmentAsync()
        {
            var environment = await configurationService.CurrentEnvironmentAsync();
            UpdateEnvironments();

            SelectedEnvironment = environment;
        }
    }
}
