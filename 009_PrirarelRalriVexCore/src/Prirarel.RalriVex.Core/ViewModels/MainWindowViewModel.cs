/*
 * Drives the shell's side bars and dialog from published events. SideBarEvent either flips the
 * left bar or navigates it to a view and sets its open and expanded state. After either path, the
 * handler publishes SideBarResponseEvent with the resulting open state and the type name of the
 * active view. DialogEvent copies its closable and shown flags into the bound properties, and the
 * close command hands off to the dialog service. Subscriptions are made only by the injecting
 * constructor and are removed in the finalizer.
 */
using System.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.Core.ViewModels
{
    /// <summary>
    /// The shell of both programs: the left side bar (opened, toggled, widened by SideBarEvent, showing the view named
    /// in LeftSideBarRegion; its state is answered with SideBarResponseEvent), the right side bar, and the dialog
    /// (DialogEvent) with its close command.
    /// </summary>
    public class MainWindowViewModel : BindableBase
    {
        private const string LeftSideBarRegion = "LeftSideBarRegion";
        private readonly IRegionManager regionManager;
        private readonly IEventAggregator eventAggregator;
        private readonly IDialogService dialogService;
        private bool isLeftSideBarOpen;
        private bool isLeftSideBarFullyExpanded;
        /// <summary>
        /// The right side bar starts open; the left one starts closed.
        /// </summary>
        private bool isRightSideBarOpen = true;
        private bool isDialogOpen;
        private bool isDialogClosable;

        /// <summary>
        /// This constructor only creates the command and subscribes to no events.
        /// </summary>
        public MainWindowViewModel()
        {
            CloseDialogCommand = new DelegateCommand(CloseDialog);
        }

        public MainWindowViewModel(IRegionManager regionManager, IEventAggregator eventAggregator, IDialogService dialogService)
            : this()
        {
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;
            this.dialogService = dialogService;

            // Prism's default subscriptions hold the handler weakly, so they do not keep this view
            // model alive, and the finalizer can run.
            this.eventAggregator.GetEvent<SideBarEvent>().Subscribe(SideBarEventHandler);
            this.eventAggregator.GetEvent<DialogEvent>().Subscribe(DialogEventHandler);
        }

        ~MainWindowViewModel()
        {
            // The null checks cover instances made with the parameterless constructor, whose
            // eventAggregator is null.
            eventAggregator?.GetEvent<SideBarEvent>().Unsubscribe(SideBarEventHandler);
            eventAggregator?.GetEvent<DialogEvent>().Unsubscribe(DialogEventHandler);
        }

        public bool IsLeftSideBarOpen
        {
            get => isLeftSideBarOpen;
            set => SetProperty(ref isLeftSideBarOpen, value);
        }

        public bool IsLeftSideBarFullyExpanded
        {
            get => isLeftSideBarFullyExpanded;
            set => SetProperty(ref isLeftSideBarFullyExpanded, value);
        }

        public bool IsRightSideBarOpen
        {
            get => isRightSideBarOpen;
            set => SetProperty(ref isRightSideBarOpen, value);
        }

        public bool IsDialogOpen
        {
            get => isDialogOpen;
            private set => SetProperty(ref isDialogOpen, value);
        }

        public bool IsDialogClosable
        {
            get => isDialogClosable;
            private set => SetProperty(ref isDialogClosable, value);
        }

        public ICommand CloseDialogCommand { get; }

        private void SideBarEventHandler(SideBarEventArgument e)
        {
            // A null argument changes nothing and publishes no response.
            if (e == null)
            {
                return;
            }

            // A toggle ignores every other field, so the view and expanded state stay as they
            // were.
            if (e.ToggleLeftSideBar)
            {
                IsLeftSideBarOpen = !IsLeftSideBarOpen;
            }
            else
            {
                // An empty view name keeps the view already shown.
                if (!string.IsNullOrEmpty(e.LeftSideBarView))
                {
                    regionManager.RequestNavigate(LeftSideBarRegion, e.LeftSideBarView);
                }

                IsLeftSideBarFullyExpanded = e.IsLeftSideBarMax;
                // Max implies open: with IsLeftSideBarMax true and IsLeftSideBarOpen false, the
                // bar ends open and fully expanded.
                IsLeftSideBarOpen = e.IsLeftSideBarOpen || e.IsLeftSideBarMax;
            }

            // The state is reported after both paths. The view name is the type name of the first
            // active view in the region, or null when none is active.
            eventAggregator.GetEvent<SideBarResponseEvent>().Publish(new SideBarResponseEventArgument
            {
                IsLeftSideBarOpen = IsLeftSideBarOpen,
                LeftSideBarView = regionManager.Regions[LeftSideBarRegion].ActiveViews.FirstOrDefault()?.GetType().Name
            });
        }

        private void DialogEventHandler(DialogEventArgument e)
        {
            // The closable flag is set before the dialog is shown, so it is already in place when
            // IsDialogOpen turns true.
            IsDialogClosable = e.IsClosable;
            IsDialogOpen = e.ShowDialog;
        }

        private void CloseDialog()
        {
            // IsDialogOpen is not changed here; it changes only through DialogEvent.
            dialogService.CloseDialog();
        }
    }
}
