/*
 * Binds a theme toggle where true means the Health colour and false means the Performance colour.
 * The command sends the chosen colour to the theme changer service. A ColorSwitchedEvent
 * subscription then re-reads the service's current colour, so the toggle matches whatever colour
 * the service has applied.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Models.Enums;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.Core.ViewModels
{
    [SuppressMessage(
        "Microsoft.Naming",
        "CA1710:IdentifiersShouldHaveCorrectSuffix",
        Justification = "Warning CA1710 : The type name SettingsThemeControlViewModel should not contain Collection")]
    internal class SettingsThemeControlViewModel : BindableBase
    {
        private readonly IThemeChangerService themeChangerService;
        private readonly IEventAggregator eventAggregator;
        private readonly AthleteContext athleteContext;
        private bool isHealthTheme;

        public SettingsThemeControlViewModel()
        {
            this.ChangeThemeCommand = new DelegateCommand(this.ChangeTheme);
            this.IsHealthTheme = false;
        }

        public SettingsThemeControlViewModel(IThemeChangerService themeChangerService, IEventAggregator eventAggregator, AthleteContext athleteContext)
            : this()
        {
            this.themeChangerService = themeChangerService;
            this.eventAggregator = eventAggregator;
            this.athleteContext = athleteContext;

            // Starts from the service's current colour rather than the false default set by the
            // parameterless constructor.
            this.IsHealthTheme = this.themeChangerService.CurrentColor == ThemeColor.Health;

            // RegisterEvent
            this.eventAggregator.GetEvent<ColorSwitchedEvent>().Subscribe(this.ColorSwitchedEventHandler);
        }

        public bool IsHealthTheme
        {
            get => this.isHealthTheme;
            // SetProperty raises PropertyChanged only when the value differs, so resyncing to the
            // same colour sends no notification.
            set => this.SetProperty(ref this.isHealthTheme, value);
        }

        public ICommand ChangeThemeCommand { get; }

        private void ChangeTheme()
        {
            ThemeColor newColor = this.IsHealthTheme ? ThemeColor.Health : ThemeColor.Performance;
            // Falls back to Guid.Empty when athleteContext is null or yields a null team id.
            this.themeChangerService.ChangeTheme(this.athleteContext?.SelectedTeamId ?? Guid.Empty, newColor);
        }

        private void ColorSwitchedEventHandler()
        {
            // カラーテーマの適用、反映
            this.IsHealthTheme = this.themeChangerService.CurrentColor == ThemeColor.Health;
        }
    }
}
