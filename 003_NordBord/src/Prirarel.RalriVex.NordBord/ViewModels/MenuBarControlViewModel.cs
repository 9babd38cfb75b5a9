/*
 * Runs the application's menu bar. Each menu item wraps a shared static MenuItemViewModel and gets
 * a click command, and the item's selected text, enabled state and highlight are kept in step with
 * the rest of the app. Clicking publishes SideBarEvent to open or toggle the left sidebar, shows
 * the settings dialog, or opens a browser at a configured address. Prism events from other views
 * set each item's SelectedItem, and SideBarResponseEvent decides which item is highlighted. The
 * parameterless constructor only builds the items; the injected constructor chains to it, then
 * wires the contexts and subscriptions, which the finalizer removes.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Configuration;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using Unity;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.NordBord.ViewModels
{
    /// <summary>
    /// Bound by the menu bar view; enabled flags come from the training context, and the featured
    /// force set comes from the test-history context.
    /// </summary>
    internal class MenuBarControlViewModel : Prism.Mvvm.BindableBase
    {
        /// <summary>
        /// The injected services below stay null when only the design-time constructor runs, which
        /// is what the finalizer checks for.
        /// </summary>
        readonly IRegionManager regionManager;
        readonly IEventAggregator eventAggregator;
        readonly NordBordTrainingContext nordBordTrainingContext;
        readonly NordBordTestHistoryContext testHistoryContext;
        readonly IUnityContainer unityContainer;

        readonly IDialogService dialogService;
        readonly IBrowserService browserService;

        /// <summary>
        /// Each Value is a static MenuItemViewModel instance, so commands and state set through it
        /// are shared with every other holder of that item.
        /// </summary>
        public ReactiveProperty<MenuItemViewModel> DeviceMenu { get; }
        public ReactiveProperty<MenuItemViewModel> ProgramMenu { get; }
        public ReactiveProperty<MenuItemViewModel> AthleteMenu { get; }
        public ReactiveProperty<MenuItemViewModel> PositionMenu { get; }
        public ReactiveProperty<MenuItemViewModel> HistoryMenu { get; }
        public ReactiveProperty<MenuItemViewModel> SettingsMenu { get; }
        [Obsolete] public ReactiveProperty<MenuItemViewModel> SupportMenu { get; }
        [Obsolete] public ReactiveProperty<MenuItemViewModel> AboutMenu { get; }

        public ReadOnlyReactiveProperty<ForceSetControlViewModel> FeaturedForceSet { get; private set; }
        public ReadOnlyReactiveProperty<bool> HasTestRun { get; }
        public ReadOnlyReactiveProperty<Core.Models.TestTypeItem> SelectedTestType { get; }
        /// <summary>
        /// These private flags exist to compute the Position and History enabled states.
        /// </summary>
        ReadOnlyReactiveProperty<bool> IsTestTypeSelected { get; }
        ReadOnlyReactiveProperty<bool> IsTrainingProgramSelected { get; }

        /// <summary>
        /// Parameterless constructor for Design Time support.
        /// </summary>
        public MenuBarControlViewModel()
        {
            // The command parameter is the registration name of the left-sidebar view that the
            // command opens or toggles.
            DeviceMenu = new ReactiveProperty<MenuItemViewModel>(MenuItemViewModel.DeviceMenu);
            DeviceMenu.Value.Command = new DelegateCommand<string>(NavigateLeftSideBar);
            DeviceMenu.Value.CommandParameter = "DeviceControl";

            ProgramMenu = new ReactiveProperty<MenuItemViewModel>(MenuItemViewModel.ProgramMenu);
            ProgramMenu.Value.Command = new DelegateCommand<string>(NavigateLeftSideBar);
            ProgramMenu.Value.CommandParameter = "ProgramControl";

            AthleteMenu = new ReactiveProperty<MenuItemViewModel>(MenuItemViewModel.AthleteMenu);
            AthleteMenu.Value.Command = new DelegateCommand<string>(NavigateLeftSideBar);
            AthleteMenu.Value.CommandParameter = "AthleteControl";

            PositionMenu = new ReactiveProperty<MenuItemViewModel>(MenuItemViewModel.PositionMenu);
            PositionMenu.Value.Command = new DelegateCommand<string>(NavigateLeftSideBar);
            PositionMenu.Value.CommandParameter = "AthletePositionControl";

            HistoryMenu = new ReactiveProperty<MenuItemViewModel>(MenuItemViewModel.HistoryMenu);
            HistoryMenu.Value.Command = new DelegateCommand<string>(NavigateLeftSideBar);
            HistoryMenu.Value.CommandParameter = "HistoryControl";

            SettingsMenu = new ReactiveProperty<MenuItemViewModel>(MenuItemViewModel.SettingsMenu);
            // Settings uses a parameterless command because it opens a dialog, not a sidebar view.
            SettingsMenu.Value.Command = new DelegateCommand(NavigateToSettings);

            SupportMenu = new ReactiveProperty<MenuItemViewModel>(MenuItemViewModel.SupportMenu);
            SupportMenu.Value.Command = new DelegateCommand(NavigateToSupport);

            AboutMenu = new ReactiveProperty<MenuItemViewModel>(MenuItemViewModel.AboutMenu);
            AboutMenu.Value.Command = new DelegateCommand<string>(NavigateLeftSideBar);
            AboutMenu.Value.CommandParameter = "AboutControl";
        }

        /// <summary>
        /// Chaining to this() builds the menu items first, so the subscriptions below can set their
        /// properties straight away.
        /// </summary>
        public MenuBarControlViewModel(IRegionManager regionManager, IEventAggregator eventAggregator, IUnityContainer unityContainer, NordBordTrainingContext nordBordTrainingContext, NordBordTestHistoryContext testHistoryContext, IDialogService dialogService, IBrowserService browserService)
            : this()
        {
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;
            this.nordBordTrainingContext = nordBordTrainingContext;
            this.testHistoryContext = testHistoryContext;
            this.unityContainer = unityContainer;

            this.dialogService = dialogService;
            this.browserService = browserService;

            // Resolves the history view model from the container and runs its initialize command
            // with no parameter before the menu subscribes to anything.
            HistoryControlViewModel historyControlViewModel = unityContainer.Resolve<HistoryControlViewModel>();
            historyControlViewModel.InitializeCommand.Execute(null);

            // Passing true makes ObserveProperty emit the current Featured value at once. Each
            // later change builds a new ForceSetControlViewModel, and a null Featured yields null.
            FeaturedForceSet = this.testHistoryContext.ObserveProperty(t => t.Featured, true)
                .Select(f =>
                {
                    if (f == null)
                    {
                        return null;
                    }
                    else
                    {
                        var viewModel = new ForceSetControlViewModel(eventAggregator);
                        viewModel.Initialize(f);

                        return viewModel;
                    }
                })
                .ToReadOnlyReactiveProperty();

            // Both the selected and changed position events feed the same handler, so either one
            // updates the Position item's text.
            this.eventAggregator.GetEvent<AthleteTestPositionSelectedEvent>().Subscribe(SelectedPlayerPositionEvent_Handler);
            this.eventAggregator.GetEvent<AthleteTestPositionChangedEvent>().Subscribe(SelectedPlayerPositionEvent_Handler);
            this.eventAggregator.GetEvent<AthleteSelectedEvent>().Subscribe(SelectedAthleteEvent_Handler);
            this.eventAggregator.GetEvent<SelectedDeviceEvent>().Subscribe(SelectedDeviceEvent_Handler);
            this.eventAggregator.GetEvent<TestTypeSelectedEvent>().Subscribe(SelectedTestTypeEvent_Handler);

            HasTestRun = this.nordBordTrainingContext.ObserveProperty(c => c.HasTestRun, true)
                .ToReadOnlyReactiveProperty();
            // The handler is attached after the property already holds the context's current
            // value, so it reacts only to later changes.
            HasTestRun.PropertyChanged += HasTestRun_PropertyChanged;

            SelectedTestType = this.nordBordTrainingContext.ObserveProperty(t => t.TestType, true)
                .ToReadOnlyReactiveProperty();

            IsTestTypeSelected = SelectedTestType
                .Select(tt => tt != null)
                .ToReadOnlyReactiveProperty();

            var programSelected = this.nordBordTrainingContext.ObserveProperty(t => t.SelectedTrainingProgram, true)
               .Select(s => s != null);

            var isTrainingMode = this.nordBordTrainingContext.ObserveProperty(t => t.IsTrainingMode, true);

            // CombineLatest yields true only when both are true. For example, a selected program
            // with IsTrainingMode false gives false, so Position and History stay enabled as far
            // as this flag goes.
            IsTrainingProgramSelected = programSelected.CombineLatest(isTrainingMode, (a, b) => a && b)
                .ToReadOnlyReactiveProperty();

            // Position depends on two flags, so it listens to both; History depends only on the
            // training-program flag.
            IsTestTypeSelected.PropertyChanged += UpdatePositionMenusIsEnabled;
            IsTrainingProgramSelected.PropertyChanged += UpdatePositionMenusIsEnabled;
            IsTrainingProgramSelected.PropertyChanged += UpdateHistoryMenuIsEnabled;

            this.eventAggregator.GetEvent<SideBarResponseEvent>().Subscribe(SideBarResponseEventHandler);
        }

        /// <summary>
        /// Unsubscribes everything the injected constructor registered.
        /// </summary>
        ~MenuBarControlViewModel()
        {
            // The design-time constructor leaves eventAggregator null and subscribes to nothing,
            // so there is nothing to undo.
            if (eventAggregator == null)
            {
                return;
            }

            eventAggregator.GetEvent<AthleteTestPositionChangedEvent>().Unsubscribe(SelectedPlayerPositionEvent_Handler);
            eventAggregator.GetEvent<AthleteTestPositionSelectedEvent>().Unsubscribe(SelectedPlayerPositionEvent_Handler);
            eventAggregator.GetEvent<AthleteSelectedEvent>().Unsubscribe(SelectedAthleteEvent_Handler);
            eventAggregator.GetEvent<SelectedDeviceEvent>().Unsubscribe(SelectedDeviceEvent_Handler);
            eventAggregator.GetEvent<TestTypeSelectedEvent>().Unsubscribe(SelectedTestTypeEvent_Handler);

            if (HasTestRun != null)
            {
                HasTestRun.PropertyChanged -= HasTestRun_PropertyChanged;
            }

            IsTrainingProgramSelected.PropertyChanged -= UpdatePositionMenusIsEnabled;
            IsTrainingProgramSelected.PropertyChanged -= UpdateHistoryMenuIsEnabled;

            if (IsTestTypeSelected != null)
            {

                IsTestTypeSelected.PropertyChanged -= UpdatePositionMenusIsEnabled;
            }

            eventAggregator.GetEvent<SideBarResponseEvent>().Unsubscribe(SideBarResponseEventHandler);
        }

        /// <summary>
        /// Flag values are powers of two, so combinations are bitwise ORs. For example, TopMid is 1
        /// | 2 = 3 and MidBottom is 2 | 4 = 6.
        /// </summary>
        [System.Flags]
        public enum MenuPosition
        {
            None = 0,
            Top = 1,
            Mid = 2,
            Bottom = 4,
            TopMid = Top | Mid,
            MidBottom = Mid | Bottom,
            TopBottom = Top | Bottom
        }

        /// <summary>
        /// Toggles the sidebar when it already shows the requested view; otherwise opens it on that
        /// view.
        /// </summary>
        void NavigateLeftSideBar(string targetUri)
        {
            if (string.IsNullOrEmpty(targetUri))
            {
                return;
            }

            // This gets the runtime type of the first active view in the left sidebar region, or
            // null at any missing step.
            var currentView = this.regionManager
                ?.Regions["LeftSideBarRegion"]
                ?.ActiveViews
                ?.FirstOrDefault()
                ?.GetType();

            // Finds the type that Unity registered under the name targetUri, so it can be compared
            // with the active view's type.
            var targetType = unityContainer
                ?.Registrations
                ?.FirstOrDefault(r => r.Name?.Equals(targetUri) ?? false)
                ?.MappedToType;

            // Both types must be found and equal. For example, clicking Device while DeviceControl
            // is shown publishes a toggle, while clicking Athlete publishes an open request for
            // AthleteControl.
            if (currentView != null && targetType != null && currentView == targetType)
            {
                eventAggregator.GetEvent<SideBarEvent>().Publish(new SideBarEventArgument() { ToggleLeftSideBar = true });
            }
            else
            {
                eventAggregator.GetEvent<SideBarEvent>().Publish(new SideBarEventArgument() { IsLeftSideBarOpen = true, LeftSideBarView = targetUri });
            }
        }
        void NavigateToSettings()
        {
            // Opens the dialog registered as SettingsDialogControl.
            dialogService.ShowDialog(view: "SettingsDialogControl");
        }
        void NavigateToSupport()
        {
            // AppSettings returns null when the SupportUri key is absent, and that value is passed
            // on as is.
            var supportUri = ConfigurationManager.AppSettings["SupportUri"];
            browserService.ShowBrowser(supportUri);
        }

        /// <summary>
        /// This handler and the three after it copy the name published by other views into the
        /// matching item's SelectedItem text.
        /// </summary>
        void SelectedAthleteEvent_Handler(string athlete)
        {
            AthleteMenu.Value.SelectedItem = athlete;
        }

        void SelectedDeviceEvent_Handler(string device)
        {
            DeviceMenu.Value.SelectedItem = device;
        }

        void SelectedTestTypeEvent_Handler(string testType)
        {
            ProgramMenu.Value.SelectedItem = testType;
        }

        void SelectedPlayerPositionEvent_Handler(string playerPosition)
        {
            PositionMenu.Value.SelectedItem = playerPosition;
        }

        void UpdatePositionMenusIsEnabled(object o, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Position is enabled only when a test type is chosen and no training program is
            // active in training mode. For example, a test type chosen with no program gives true.
            PositionMenu.Value.IsEnabled = IsTestTypeSelected.Value && !IsTrainingProgramSelected.Value;
        }

        void UpdateHistoryMenuIsEnabled(object o, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // History is disabled while a training program is active in training mode.
            HistoryMenu.Value.IsEnabled = !IsTrainingProgramSelected.Value;
        }

        /// <summary>
        /// Mirrors the sidebar's reported state onto the item highlights. Settings, Support and
        /// About highlights are never touched here.
        /// </summary>
        void SideBarResponseEventHandler(SideBarResponseEventArgument e)
        {
            if (null == e)
            {
                return;
            }

            // When the sidebar is open, exactly one of the five sidebar items is highlighted,
            // matched by view name.
            if (e.IsLeftSideBarOpen)
            {
                switch (e.LeftSideBarView)
                {
                    case "DeviceControl":
                        DeviceMenu.Value.IsSelected = true;
                        AthleteMenu.Value.IsSelected = false;
                        ProgramMenu.Value.IsSelected = false;
                        PositionMenu.Value.IsSelected = false;
                        HistoryMenu.Value.IsSelected = false;
                        break;
                    case "AthleteControl":
                        DeviceMenu.Value.IsSelected = false;
                        AthleteMenu.Value.IsSelected = true;
                        ProgramMenu.Value.IsSelected = false;
                        PositionMenu.Value.IsSelected = false;
                        HistoryMenu.Value.IsSelected = false;
                        break;
                    case "ProgramControl":
                        DeviceMenu.Value.IsSelected = false;
                        AthleteMenu.Value.IsSelected = false;
                        ProgramMenu.Value.IsSelected = true;
                        PositionMenu.Value.IsSelected = false;
                        HistoryMenu.Value.IsSelected = false;
                        break;
                    case "AthletePositionControl":
                        DeviceMenu.Value.IsSelected = false;
                        AthleteMenu.Value.IsSelected = false;
                        ProgramMenu.Value.IsSelected = false;
                        PositionMenu.Value.IsSelected = true;
                        HistoryMenu.Value.IsSelected = false;
                        break;
                    case "HistoryControl":
                        DeviceMenu.Value.IsSelected = false;
                        AthleteMenu.Value.IsSelected = false;
                        ProgramMenu.Value.IsSelected = false;
                        PositionMenu.Value.IsSelected = false;
                        HistoryMenu.Value.IsSelected = true;
                        break;
                    default:
                        // An unknown view name returns without changing any highlight.
                        return;
                }
            }
            else
            {
                // When the sidebar is closed, all five sidebar highlights are cleared.
                DeviceMenu.Value.IsSelected = false;
                AthleteMenu.Value.IsSelected = false;
                ProgramMenu.Value.IsSelected = false;
                PositionMenu.Value.IsSelected = false;
                HistoryMenu.Value.IsSelected = false;
            }
        }

        /// <summary>
        /// Settings is disabled while a test run is in progress and re-enabled when it ends.
        /// </summary>
        void HasTestRun_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            => SettingsMenu.Value.IsEnabled = !HasTestRun.Value;
    }
}
