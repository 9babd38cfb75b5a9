/*
 * Wraps Prism navigation and the app's dialog and browser services. Typed navigation parameters
 * are read with a fallback value, and dialog views are opened by packing one or two key/value
 * pairs into NavigationParameters for the dialog service's own ShowDialog. ShowExerciseConfigVideo
 * builds on the one-pair overload, and ShowHub looks up the current environment before opening a
 * browser.
 */
using Prism.Regions;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.Core.Extensions
{
    public static class NavigationExtensions
    {
        public static T GetParameter<T>(this NavigationContext navigationContext, string paramKey, T defaultValue = default(T))
        {
            // A null context or key gives the caller's default instead of throwing.
            if (navigationContext == null || paramKey == null)
                return defaultValue;
            // An absent key also yields defaultValue.
            if (!navigationContext.Parameters.TryGetValue(paramKey, out T result))
                return defaultValue;
            return result;
        }

        public static void ShowDialog(this IDialogService dialogService, string view, string p1, object v1, bool isClosable = true, bool isFullSize = false)
        {
            var navigationParameters = new NavigationParameters
            {
                { p1, v1 }
            };

            dialogService.ShowDialog(view, navigationParameters, isClosable, isFullSize);
        }

        public static void ShowDialog(this IDialogService dialogService, string view, string p1, object v1, string p2, object v2, bool isClosable = true, bool isFullSize = false)
        {
            var navigationParameters = new NavigationParameters
            {
                { p1, v1 },
                { p2, v2 }
            };

            dialogService.ShowDialog(view, navigationParameters, isClosable, isFullSize);
        }

        public static void ShowExerciseConfigVideo(this IDialogService dialogService, ExerciseConfig exerciseConfig)
        {
            if (exerciseConfig == null)
                return;

            dialogService.ShowDialog("ExerciseConfigVideoControl",
                                "ExerciseConfig", exerciseConfig);
        }

        public static async void ShowHub(this IBrowserService browserService, IConfigurationService configurationService)
        {
            // If no current environment comes back, url stays null and is still passed on.
            string url = (await configurationService.CurrentEnvironmentAsync())?.HubUri;
            // A null browserService skips the browser, though the environment lookup above has
            // already run.
            browserService?.ShowBrowser(url);
        }
    }
}
