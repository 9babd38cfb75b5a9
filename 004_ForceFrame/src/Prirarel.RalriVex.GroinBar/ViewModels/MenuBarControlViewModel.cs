/*
 * Builds the view models for the menu bar items and routes their clicks. Five items open or toggle
 * a left sidebar view by publishing a SideBarEvent, Settings opens a dialog, and Support opens a
 * browser. The injecting constructor chains to the parameterless one, so every item exists before
 * any subscription can touch it. It then keeps the items current: aggregator events update the
 * text each item shows, training-context properties enable or disable items, and
 * SideBarResponseEvent marks which item matches the open sidebar view. The finalizer detaches the
 * same handlers.
 */
using System;
using System.Linq;

using System.Reactive.Linq;

using System.Configuration;

using System.ComponentModel;
using System.Reflection;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Unity;

using Prism.Mvvm;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;

using Prirarel.RalriVex.Core;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Services;
using Prirarel.RalriVex.Core.Contexts;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    internal class MenuBarControlViewModel : BindableBase
    {
        /// <summary>
        /// These are set only by the injecting constructor; after the parameterless constructor
        /// alone they stay null, which the finalizer checks through eventAggregator.
        /// </summary>
        IRegionManager regionManager;
        IEventAggregator eventAggregator;
        GroinBarTrainingContext groinBarTrainingContext;
        GroinBarTestHistoryContext groinBarTestHistoryContext;
        IUnityContainer unityContainer;
        IDialogService dialogService;
        IBrowserService browserService;

        /* Subviews of Menubar */
        public MenuItemViewModel DeviceMenu { get; }
        public MenuItemViewModel ProgramMenu { get; }
        public MenuItemViewModel AthleteMenu { get; }
        public MenuItemViewModel PositionMenu { get; }
        public MenuItemViewModel HistoryMenu { get; }
        public MenuItemViewModel SettingsMenu { get; }
        [Obsolete]
        public MenuItemViewModel SupportMenu { get; }
        [Obsolete]
        public MenuItemViewModel AboutMenu { get; }

        /// <summary>
        /// The composite members are bitwise ORs of the single flags: TopMid = 1|2 = 3, MidBottom =
        /// 2|4 = 6, TopBottom = 1|4 = 5.
        /// </summary>
        [FlagsAttribute]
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
        /// Creates every item and binds its command; for sidebar items the CommandParameter is the
        /// view name that NavigateLeftSideBar receives and publishes.
        /// </summary>
        public MenuBarControlViewModel()
        {
            /* Device Menu */
            this.DeviceMenu = MenuItemViewModel.DeviceMenu();
            this.DeviceMenu.Command = new DelegateCommand<string>(this.NavigateLeftSideBar);
            this.DeviceMenu.CommandParameter = "DeviceControl";

            /* Program Menu */
            this.ProgramMenu = MenuItemViewModel.ProgramMenu();
            this.ProgramMenu.Command = new DelegateCommand<string>(this.NavigateLeftSideBar);
            this.ProgramMenu.CommandParameter = "ProgramControl";

            /* Athlete Menu */
            this.AthleteMenu = MenuItemViewModel.AthleteMenu();
            this.AthleteMenu.Command = new DelegateCommand<string>(this.NavigateLeftSideBar);
            this.AthleteMenu.CommandParameter = "AthleteControl";

            /* Position Menu */
            this.PositionMenu = MenuItemViewModel.PositionMenu();
            this.PositionMenu.Command = new DelegateCommand<string>(this.NavigateLeftSideBar);
            this.PositionMenu.CommandParameter = "AthletePositionControl";

            /* History Menu */
            this.HistoryMenu = MenuItemViewModel.HistoryMenu();
            this.HistoryMenu.Command = new DelegateCommand<string>(this.NavigateLeftSideBar);
            this.HistoryMenu.CommandParameter = "HistoryControl";

            /* Settings Menu */
            this.SettingsMenu = MenuItemViewModel.SettingsMenu();
            // Settings and Support use parameterless commands, so they set no CommandParameter and
            // never go through NavigateLeftSideBar.
            this.SettingsMenu.Command = new DelegateCommand(this.NavigateToSettings);

            /* Support Menu */
            this.SupportMenu = MenuItemViewModel.SupportMenu();
            this.SupportMenu.Command = new DelegateCommand(this.NavigateToSupport);

            /* About Menu */
            this.AboutMenu = MenuItemViewModel.AboutMenu();
            this.AboutMenu.Command = new DelegateCommand<string>(this.NavigateLeftSideBar);
            this.AboutMenu.CommandParameter = "AboutControl";
        }

        /// <summary>
        /// ': this()' runs first, so the handlers and reactive properties wired below always find
        /// the menu items already created.
        /// </summary>
        public MenuBarControlViewModel(IRegionManager regionManager, IEventAggregator eventAggregator, IUnityContainer unityContainer, GroinBarTrainingContext groinBarTrainingContext, GroinBarTestHistoryContext groinBarTestHistoryContext, IDialogService dialogService, IBrowserService browserService)
            : this()
        {
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;
            this.groinBarTrainingContext = groinBarTrainingContext;
            this.groinBarTestHistoryContext = groinBarTestHistoryContext;
            this.unityContainer = unityContainer;
            this.dialogService = dialogService;
            this.browserService = browserService;

            // Runs the history view model's InitializeCommand with a null parameter as soon as the
            // menu bar is built.
            unityContainer.Resolve<HistoryControlViewModel>().InitializeCommand.Execute(null);

            // The selected and changed position events share one handler, which ignores the
            // payload and rebuilds the label from the context.
            this.eventAggregator.GetEvent<AthleteTestPositionSelectedEvent>().Subscribe(
                this.SelectedPlayerPositionEvent_Handler);

            this.eventAggregator.GetEvent<AthleteTestPositionChangedEvent>().Subscribe(
                this.SelectedPlayerPositionEvent_Handler);

            this.eventAggregator.GetEvent<AthleteSelectedEvent>().Subscribe(
                this.SelectedAthleteEvent_Handler);

            this.eventAggregator.GetEvent<SelectedDeviceEvent>().Subscribe(this.SelectedDeviceEvent_Handler);

            this.eventAggregator.GetEvent<TestTypeSelectedEvent>().Subscribe(this.SelectedTestTypeEvent_Handler);

            // Passing true to ObserveProperty pushes the context's current value at once; the
            // handler added below only reacts to later changes of HasTestRun.
            this.HasTestRun = this.groinBarTrainingContext.ObserveProperty(c => c.HasTestRun, true)
                .ToReadOnlyReactiveProperty();

            this.HasTestRun.PropertyChanged += HasTestRun_PropertyChanged;

            // True whenever the context's FlattenedTestType is non-null; it drives whether the
            // Position item is enabled.
            this.IsTestTypeSelected = this.groinBarTrainingContext
                .ObserveProperty(t => t.FlattenedTestType, true)
                .Select(tt => tt != null)
                .ToReadOnlyReactiveProperty();

            IObservable<bool> hasProgramSelected = this.groinBarTrainingContext
                .ObserveProperty(t => t.SelectedTrainingProgram, true)
                .Select(s => s != null);

            IObservable<bool> isTrainingModeSelected = this.groinBarTrainingContext
                .ObserveProperty(t => t.IsTrainingMode, true);

            // CombineLatest emits once both sources have a value, which the 'true' flags guarantee
            // right away; the result is true only when a program is selected and training mode is
            // on. For example, a selected program with IsTrainingMode false gives false.
            this.IsTrainingProgramSelected = hasProgramSelected
                .CombineLatest(isTrainingModeSelected, (a, b) => (a & b))
                .ToReadOnlyReactiveProperty();

            // A change of IsRotationVisible makes the handler recompute the Position item's label.
            IsRotationVisible = this.groinBarTrainingContext.ObserveProperty(c => c.IsRotationVisible, true)
                                .ToReadOnlyReactivePropertySlim();

            this.IsTestTypeSelected.PropertyChanged += this.UpdatePositionMenusIsEnabled;

            this.IsTrainingProgramSelected.PropertyChanged += this.UpdateHistoryMenuIsEnabled;

            this.IsRotationVisible.PropertyChanged += this.IsRotationVisible_PropertyChanged;

            // The sidebar reports its open state and view back through this event, which drives
            // the IsSelected flags.
            this.eventAggregator.GetEvent<SideBarResponseEvent>().Subscribe(this.SideBarResponseEventHandler);
        }

        /// <summary>
        /// Returns early when no aggregator was injected, then detaches each event and
        /// PropertyChanged handler the injecting constructor attached.
        /// </summary>
        ~MenuBarControlViewModel()
        {
            if (this.eventAggregator == null)
            {
                return;
            }

            this.eventAggregator.GetEvent<AthleteTestPositionChangedEvent>().Unsubscribe(
                this.SelectedPlayerPositionEvent_Handler);

            this.eventAggregator.GetEvent<AthleteTestPositionSelectedEvent>().Unsubscribe(
                this.SelectedPlayerPositionEvent_Handler);

            this.eventAggregator.GetEvent<AthleteSelectedEvent>().Unsubscribe(
                this.SelectedAthleteEvent_Handler);

            this.eventAggregator.GetEvent<SelectedDeviceEvent>().Unsubscribe(this.SelectedDeviceEvent_Handler);

            this.eventAggregator.GetEvent<TestTypeSelectedEvent>().Unsubscribe(this.SelectedTestTypeEvent_Handler);

            if (this.IsRotationVisible != null)
            {
                this.IsRotationVisible.PropertyChanged -= this.IsRotationVisible_PropertyChanged;
            }

            if (this.HasTestRun != null)
            {
                this.HasTestRun.PropertyChanged -= HasTestRun_PropertyChanged;
            }

            if (this.IsTestTypeSelected != null)
            {
                this.IsTestTypeSelected.PropertyChanged -= this.UpdatePositionMenusIsEnabled;
            }

            if (this.IsTrainingProgramSelected != null)
            {
                this.IsTrainingProgramSelected.PropertyChanged -= this.UpdateHistoryMenuIsEnabled;
            }

            this.eventAggregator.GetEvent<SideBarResponseEvent>().Unsubscribe(this.SideBarResponseEventHandler);
        }

        public ReadOnlyReactiveProperty<bool> HasTestRun { get; }
        public ReadOnlyReactivePropertySlim<bool> IsRotationVisible { get; }
        ReadOnlyReactiveProperty<bool> IsTestTypeSelected { get; }
        ReadOnlyReactiveProperty<bool> IsTrainingProgramSelected { get; }


        /// <summary>
        /// Compares the type of the first active view in LeftSideBarRegion with the type registered
        /// in the container under the name targetUri. If they match, the same menu was clicked
        /// again and a toggle is published. Otherwise the named view is requested open. For
        /// example, with the device view active, clicking Device gives ToggleLeftSideBar, and
        /// clicking Athlete gives IsLeftSideBarOpen with "AthleteControl".
        /// </summary>
        void NavigateLeftSideBar(string targetUri)
        {
            // A null or empty view name publishes nothing.
            if (string.IsNullOrEmpty(targetUri))
            {
                return;
            }

            Type leftSideBarType = this.regionManager?.Regions["LeftSideBarRegion"]?.ActiveViews?.FirstOrDefault()?.GetType();
            // Finds the first container registration whose name equals targetUri and takes its
            // concrete mapped type; no match leaves targetType null.
            Type targetType = this.unityContainer?.Registrations?.FirstOrDefault(r => r.Name?.Equals(targetUri) ?? false)?.MappedToType;

            // If there is no active view or no matching registration, one side is null, so the
            // open branch is taken rather than the toggle.
            if ((leftSideBarType != null) && (targetType != null) && (leftSideBarType == targetType))
            {
                this.eventAggregator.GetEvent<SideBarEvent>().Publish(new SideBarEventArgument()
                {
                    ToggleLeftSideBar = true
                });
            }
            else
            {
                this.eventAggregator.GetEvent<SideBarEvent>().Publish(new SideBarEventArgument()
                {
                    IsLeftSideBarOpen = true,
                    LeftSideBarView = targetUri
                });
            }
        }

        void NavigateToSettings()
        {
            this.dialogService.ShowDialog("SettingsDialogControl", true, false);
        }

        void NavigateToSupport()
        {
            // AppSettings returns null for a missing "SupportUri" key, and that value is passed to
            // ShowBrowser unchanged.
            var supportUri = ConfigurationManager.AppSettings["SupportUri"];
            this.browserService.ShowBrowser(supportUri);
        }

        void UpdatePositionItem()
        {
            // The label comes from the context's GenerateDevicePositionString and is recomputed
            // whenever a position event arrives or IsRotationVisible changes.
            this.PositionMenu.SelectedItem = this.groinBarTrainingContext.GenerateDevicePositionString();
        }

        void SelectedAthleteEvent_Handler(string athlete)
        {
            this.AthleteMenu.SelectedItem = athlete;
        }

        void SelectedDeviceEvent_Handler(string device)
        {
            this.DeviceMenu.SelectedItem = device;
        }

        void SelectedTestTypeEvent_Handler(string testType)
        {
            this.ProgramMenu.SelectedItem = testType;
        }

        /// <summary>
        /// The position string is not used; the label always comes from the context.
        /// </summary>
        void SelectedPlayerPositionEvent_Handler(string position)
        {
            this.UpdatePositionItem();
        }

        void UpdatePositionMenusIsEnabled(object o, PropertyChangedEventArgs e)
        {
            // The Position item is enabled only while a test type is selected.
            this.PositionMenu.IsEnabled = this.IsTestTypeSelected.Value;
        }

        void UpdateHistoryMenuIsEnabled(object o, PropertyChangedEventArgs e)
        {
            // History is disabled while a training program is selected in training mode, and
            // enabled otherwise.
            this.HistoryMenu.IsEnabled = !this.IsTrainingProgramSelected.Value;
        }

        /// <summary>
        /// A null argument is ignored. When the sidebar is open, exactly one of the five sidebar
        /// items is marked selected for a known view name, and any other name, such as
        /// "AboutControl", leaves the flags as they were. When the sidebar is closed, all five are
        /// cleared. Settings, Support and About are never touched here.
        /// </summary>
        void SideBarResponseEventHandler(SideBarResponseEventArgument e)
        {
            if (e == null)
            {
                return;
            }

            if (e.IsLeftSideBarOpen)
            {
                switch (e.LeftSideBarView)
                {
                    case "DeviceControl":
                        this.DeviceMenu.IsSelected = true;
                        this.AthleteMenu.IsSelected = false;
                        this.ProgramMenu.IsSelected = false;
                        this.PositionMenu.IsSelected = false;
                        this.HistoryMenu.IsSelected = false;
                        break;
                    case "AthleteControl":
                        this.DeviceMenu.IsSelected = false;
                        this.AthleteMenu.IsSelected = true;
                        this.ProgramMenu.IsSelected = false;
                        this.PositionMenu.IsSelected = false;
                        this.HistoryMenu.IsSelected = false;
                        break;
                    case "ProgramControl":
                        this.DeviceMenu.IsSelected = false;
                        this.AthleteMenu.IsSelected = false;
                        this.ProgramMenu.IsSelected = true;
                        this.PositionMenu.IsSelected = false;
                        this.HistoryMenu.IsSelected = false;
                        break;
                    case "AthletePositionControl":
                        this.DeviceMenu.IsSelected = false;
                        this.AthleteMenu.IsSelected = false;
                        this.ProgramMenu.IsSelected = false;
                        this.PositionMenu.IsSelected = true;
                        this.HistoryMenu.IsSelected = false;
                        break;
                    case "HistoryControl":
                        this.DeviceMenu.IsSelected = false;
                        this.AthleteMenu.IsSelected = false;
                        this.ProgramMenu.IsSelected = false;
                        this.PositionMenu.IsSelected = false;
                        this.HistoryMenu.IsSelected = true;
                        break;
                }
            }
            else
            {
                this.DeviceMenu.IsSelected = false;
                this.AthleteMenu.IsSelected = false;
                this.ProgramMenu.IsSelected = false;
                this.PositionMenu.IsSelected = false;
                this.HistoryMenu.IsSelected = false;
            }
        }

        void HasTestRun_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Settings is disabled while the context reports that a test has run.
            this.SettingsMenu.IsEnabled = !this.HasTestRun.Value;
        }

        void IsRotationVisible_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.UpdatePositionItem();
        }
    }
}
