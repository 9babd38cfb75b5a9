/*
 * Lets the user pick a display culture from the supported list and keeps the choice in a stored
 * "Culture" setting. InitializeCommand reads the stored name and selects the matching culture, or
 * else the first culture whose name starts with "en". It then applies that culture and writes the
 * name back. ChangeCultureCommand later applies and stores whatever SelectedCulture holds. With
 * the parameterless constructor there is no storage service, so nothing is read or written and the
 * "en" fallback is used.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Globalization;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prirarel.RalriVex.GroinBar.Cultures;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Services;
using Prirarel.RalriVex.GroinBar.Properties;

namespace Prirarel.RalriVex.GroinBar.ViewModels {
	internal class CulturesControlViewModel : BindableBase {
		private readonly IStorageService storageService;

        private ObservableCollection<CultureInfo> cultures;
        
        public CulturesControlViewModel()
        {
            // Copies the supported list into an observable collection for binding; Initialize and
            // ChangeCulture only look up entries in it.
            this.cultures = new ObservableCollection<CultureInfo>(CultureResources.SupportedCultures);
            this.InitializeCommand = new DelegateCommand(this.Initialize);
            this.ChangeCultureCommand = new DelegateCommand(this.ChangeCulture);
        }

        public CulturesControlViewModel(IStorageService storageService) : this() {
            this.storageService = storageService;
        }

        public ObservableCollection<CultureInfo> Cultures
        {
            get { return cultures; }
            set { SetProperty(ref cultures, value); }
        }

        private CultureInfo selectedCulture;
        public CultureInfo SelectedCulture
        {
            get { return selectedCulture; }
            set { SetProperty(ref selectedCulture, value); }
        }

        #region InitializeCommand

        public ICommand InitializeCommand { get; private set; }

        /// <summary>
        /// The method is async void so it can be a command handler; selection waits until the
        /// stored setting has been read.
        /// </summary>
        private async void Initialize()
        {
            string culture = null;

            if (this.storageService != null) {
                culture = await this.storageService.RetrieveSettingAsync("Culture");
            }    

            if (!string.IsNullOrEmpty(culture)){
                // The name match ignores case, so a stored "EN-us" still finds "en-US". A stored
                // name that is not in the list falls back to the first culture whose lowercased
                // name starts with "en".
                SelectedCulture = Cultures.FirstOrDefault(c => c.Name.Equals(culture, StringComparison.OrdinalIgnoreCase))
                    ?? Cultures.FirstOrDefault(c => c.Name.ToLower().StartsWith("en"));
            } else {
				SelectedCulture = Cultures.FirstOrDefault(c => c.Name.ToLower().StartsWith("en"));
            }

            CultureResources.ChangeCulture(SelectedCulture);

            // Writes back the resolved name, so an empty or unknown stored value is replaced by
            // the fallback culture's name.
            this.storageService?.SetSettings("Culture", SelectedCulture.Name);
        }

        #endregion

        #region ChangeCultureCommand

        public ICommand ChangeCultureCommand { get; private set; }

        private void ChangeCulture()
        {
			// Does nothing while Resources.Culture is unset or already equals the selection, so
			// reselecting the current culture stores nothing.
			if (Resources.Culture != null && !Resources.Culture.Equals(SelectedCulture))
			{
				CultureResources.ChangeCulture(SelectedCulture);

                this.storageService?.SetSettings("Culture", SelectedCulture.Name);
            }
        }

        #endregion
    }
}
