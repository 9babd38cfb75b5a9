/*
 * Offers the supported cultures for selection and applies the chosen one through CultureResources.
 * InitializeCommand picks a start culture from the stored "Culture" setting, falling back to the
 * first supported culture whose name starts with "en", then applies it and saves it.
 * ChangeCultureCommand later applies and saves whatever SelectedCulture holds. The storage service
 * is optional: when it is absent, selection still works but nothing is read or saved.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prirarel.RalriVex.Core.Services;
using Prirarel.RalriVex.NordBord.Cultures;
using Prirarel.RalriVex.NordBord.Properties;

namespace Prirarel.RalriVex.NordBord.ViewModels
{
    internal class CulturesControlViewModel : BindableBase
    {
        private readonly IStorageService storageService;

        private ObservableCollection<CultureInfo> cultures;
        private CultureInfo selectedCulture;

        /// <summary>
        /// Cultures and both commands are built here, and the injecting constructor chains to this
        /// one, so either construction path gets them.
        /// </summary>
        public CulturesControlViewModel()
        {
            Cultures = new ObservableCollection<CultureInfo>(CultureResources.SupportedCultures);

            InitializeCommand = new DelegateCommand(Initialize);
            ChangeCultureCommand = new DelegateCommand(ChangeCulture);
        }

        public CulturesControlViewModel(IStorageService storageService) : this()
        {
            this.storageService = storageService;
        }

        #region Properties

        public ObservableCollection<CultureInfo> Cultures
        {
            get => cultures;
            set => SetProperty(ref cultures, value);
        }

        public CultureInfo SelectedCulture
        {
            get => selectedCulture;
            set => SetProperty(ref selectedCulture, value);
        }

        #endregion Properties

        #region Commands

        public ICommand InitializeCommand { get; private set; }
        public ICommand ChangeCultureCommand { get; private set; }

        #endregion Commands

        #region Methods

        /// <summary>
        /// async void, so the command returns at the first await and SelectedCulture is set only
        /// once the setting has been read.
        /// </summary>
        private async void Initialize()
        {
            string culture = null;

            if (storageService is not null)
            {
                culture = await storageService.RetrieveSettingAsync("Culture");
            }

            if (!string.IsNullOrEmpty(culture))
            {
                // The stored name is compared ignoring case, so a stored "DE-de" matches "de-DE".
                // A stored name with no supported match falls back to the first "en" culture, the
                // same choice made when nothing is stored.
                SelectedCulture = Cultures.FirstOrDefault(c => c.Name.Equals(culture, StringComparison.OrdinalIgnoreCase))
                    ?? Cultures.FirstOrDefault(c => c.Name.ToLower().StartsWith("en"));
            }
            else
            {
                SelectedCulture = Cultures.FirstOrDefault(c => c.Name.ToLower().StartsWith("en"));
            }

            CultureResources.ChangeCulture(SelectedCulture);

            // The setting is written even when it was just read, so it ends up holding the
            // culture's own Name spelling.
            storageService?.SetSettings("Culture", SelectedCulture.Name);
        }

        private void ChangeCulture()
        {
            // Returns early when the resources culture is unset or already equals the selection,
            // so re-selecting the current culture neither reapplies it nor rewrites the setting.
            if (Resources.Culture is null || Resources.Culture.Equals(SelectedCulture)) return;

            CultureResources.ChangeCulture(SelectedCulture);

            storageService?.SetSettings("Culture", SelectedCulture.Name);
        }

        #endregion Methods
    }
}
