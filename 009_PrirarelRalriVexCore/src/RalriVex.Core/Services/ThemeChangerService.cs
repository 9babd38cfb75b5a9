/*
 * Keeps one current theme colour. Initialize and ChangeTheme both end in SetColor, which is the
 * only writer of CurrentColor and publishes ColorSwitchedEvent only when the value differs. Each
 * team's colour is stored under its own key, formed from "{0}-theme" and the team id.
 */
using System;
using Prism.Events;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Services
{
    /// <summary>
    /// The colour theme of each team: the one chosen in the settings, else the one of the team's brand
    /// (Health: light, any other: dark). A change is announced with <see cref="ColorSwitchedEvent"/>.
    /// </summary>
    public class ThemeChangerService : IThemeChangerService
    {
        private const string ThemeSettingKeyFormat = "{0}-theme";

        private readonly IStorageService storageService;
        private readonly IEventAggregator eventAggregator;

        public ThemeChangerService(IStorageService storageService, IEventAggregator eventAggregator)
        {
            this.storageService = storageService;
            this.eventAggregator = eventAggregator;
            // Performance is the starting value, so initializing a non-Health team that has no
            // stored colour raises no event.
            this.CurrentColor = ThemeColor.Performance;
        }

        public ThemeColor CurrentColor { get; private set; }

        /// <summary>
        /// Being async void, this may return before the stored setting is read, and callers cannot
        /// await the new CurrentColor.
        /// </summary>
        public async void Initialize(Guid teamId, PRIRARELBrand brand)
        {
            var brandColor = brand == PRIRARELBrand.Health ? ThemeColor.Health : ThemeColor.Performance;
            this.SetColor(await this.storageService.RetrieveSettingAsync(string.Format(ThemeSettingKeyFormat, teamId), brandColor));
        }

        public void ChangeTheme(Guid teamId, ThemeColor themeColor)
        {
            // The colour is written on every call, even when it is already current and SetColor
            // publishes nothing.
            this.storageService.SetSettings(string.Format(ThemeSettingKeyFormat, teamId), themeColor);
            this.SetColor(themeColor);
        }

        private void SetColor(ThemeColor themeColor)
        {
            if (this.CurrentColor != themeColor)
            {
                this.CurrentColor = themeColor;
                this.eventAggregator.GetEvent<ColorSwitchedEvent>().Publish();
            }
        }
    }
}
