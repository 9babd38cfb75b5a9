using System;
using System.Collections.Generic;
using Prism.Ioc;
using Prism.Modularity;
using Prirarel.RalriVex.Core.Modules;
using Prirarel.RalriVex.GroinBar.ViewModels;
using Prirarel.RalriVex.GroinBar.Views;
using Prirarel.RalriVex.Win32.USB.Modules;
using CoreViews = Prirarel.RalriVex.Core.Views;

namespace Prirarel.RalriVex.GroinBar
{
    /// <summary>
    /// What <see cref="App"/> registers and loads. Apart from WPF: a view type is only made when <see cref="App"/> calls
    /// its entry of <see cref="NavigationViews"/>, so the rest can be called where WPF cannot load.
    /// </summary>
    internal static class AppRegistrations
    {
        /// <summary>
        /// The views the program navigates to (regions, dialogs, side bars), by the names the code uses.
        /// </summary>
        public static IReadOnlyDictionary<string, Func<Type>> NavigationViews { get; } = new Dictionary<string, Func<Type>>
        {
            // LeftSideBarRegion
            ["DeviceControl"] = () => typeof(DeviceControl),
            ["ProgramControl"] = () => typeof(ProgramControl),
            ["AthleteControl"] = () => typeof(CoreViews.AthleteControl),
            ["AthleteEditorControl"] = () => typeof(CoreViews.AthleteEditorControl),
            ["AthleteGroupEditorControl"] = () => typeof(CoreViews.AthleteGroupEditorControl),
            ["AthletePositionControl"] = () => typeof(AthletePositionControl),
            ["PlayerPositionAddControl"] = () => typeof(PlayerPositionAddControl),
            ["HistoryControl"] = () => typeof(HistoryControl),
            ["AboutControl"] = () => typeof(AboutControl),
            ["TestTypeAddControl"] = () => typeof(TestTypeAddControl),
            ["TrainingProgramBuilderControl"] = () => typeof(TrainingProgramBuilderControl),
            // ProgramsRegion
            ["TestTypeControl"] = () => typeof(TestTypeControl),
            ["TrainingProgramControl"] = () => typeof(TrainingProgramControl),
            // ContextRegion
            ["TestContextControl"] = () => typeof(TestContextControl),
            ["TrainingContextControl"] = () => typeof(TrainingContextControl),
            // RightSideBarRegion
            ["TestResultsControl"] = () => typeof(TestResultsControl),
            ["TrainingProgressControl"] = () => typeof(TrainingProgressControl),
            ["TrainingProgressResultControl"] = () => typeof(TrainingProgressResultControl),
            ["TrainingProgressResultSummaryControl"] = () => typeof(TrainingProgressResultSummaryControl),
            // ChartsOverlayRegion
            ["TrainingProgramStartOverlayControl"] = () => typeof(TrainingProgramStartOverlayControl),
            ["TrainingCountDownOverlayControl"] = () => typeof(TrainingCountDownOverlayControl),
            ["TrainingFinishedOverlayControl"] = () => typeof(TrainingFinishedOverlayControl),
            // DialogContentRegion
            ["SettingsDialogControl"] = () => typeof(SettingsDialogControl),
            ["AppUpdateControl"] = () => typeof(AppUpdateControl),
            ["TeamInfoControl"] = () => typeof(CoreViews.TeamInfoControl),
            ["ExerciseConfigVideoControl"] = () => typeof(CoreViews.ExerciseConfigVideoControl),
            // SettingsDialogContentRegion
            ["SettingsDialogGeneralControl"] = () => typeof(SettingsDialogGeneralControl),
            ["SettingsDialogTestingControl"] = () => typeof(SettingsDialogTestingControl),
            ["SettingsDialogTrainingControl"] = () => typeof(SettingsDialogTrainingControl),
            ["SettingsDialogDeviceControl"] = () => typeof(SettingsDialogDeviceControl),
            ["SettingsDialogSupportControl"] = () => typeof(SettingsDialogSupportControl),
            ["SettingsDialogExperimentalControl"] = () => typeof(CoreViews.SettingsDialogExperimentalControl),
        };

        /// <summary>
        /// The program's own registrations (the services and contexts are the modules').
        /// </summary>
        public static void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // the menu bar initialises the history that its view shows
            containerRegistry.RegisterSingleton<HistoryControlViewModel>();
        }

        public static void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
            moduleCatalog.AddModule<CoreModule>();
            moduleCatalog.AddModule<GroinBarCoreModule>();
            moduleCatalog.AddModule<DeviceModule>();
            moduleCatalog.AddModule<DebugModule>();
        }
    }
}
