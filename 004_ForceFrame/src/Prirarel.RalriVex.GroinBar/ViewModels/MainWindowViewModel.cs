using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Services;
using Prirarel.RalriVex.GroinBar.Events;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    /// <summary>
    /// The shell: opens and closes the side bars (<see cref="SideBarEvent"/>) and the dialog (<see cref="DialogEvent"/>).
    /// </summary>
    internal class MainWindowViewModel : BindableBase
    {
        private readonly IRegionManager regionManager;
        private readonly IEventAggregator eventAggregator;
        private readonly IDialogService dialogService;

        private string title = "Prirarel.RalriVex.ForceFrame";
        private string leftSideBarView;
        private bool isLeftSideBarOpen;
        private bool isLeftSideBarFullyExpanded;
        private bool isRightSideBarOpen = true;
        private bool isDialogOpen;
        private bool isDialogClosable;

        public MainWindowViewModel(IRegionManager regionManager, IEventAggregator eventAggregator, IDialogService dialogService)
        {
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;
            this.dialogService = dialogService;
            this.CloseDialogCommand = new DelegateCommand(this.dialogService.CloseDialog);

            this.eventAggregator.GetEvent<SideBarEvent>().Subscribe(this.SideBarEventHandler);
            this.eventAggregator.GetEvent<DialogEvent>().Subscribe(this.DialogEventHandler);
        }

        public string Title
        {
            get => this.title;
            set => this.SetProperty(ref this.title, value);
        }

        public bool IsLeftSideBarOpen
        {
            get => this.isLeftSideBarOpen;
            set => this.SetProperty(ref this.isLeftSideBarOpen, value);
        }

        public bool IsLeftSideBarFullyExpanded
        {
            get => this.isLeftSideBarFullyExpanded;
            set => this.SetProperty(ref this.isLeftSideBarFullyExpanded, value);
        }

        public bool IsRightSideBarOpen
        {
            get => this.isRightSideBarOpen;
            set => this.SetProperty(ref this.isRightSideBarOpen, value);
        }

        public bool IsDialogOpen
        {
            get => this.isDialogOpen;
            set => this.SetProperty(ref this.isDialogOpen, value);
        }

        public bool IsDialogClosable
        {
            get => this.isDialogClosable;
            set => this.SetProperty(ref this.isDialogClosable, value);
        }

        public ICommand CloseDialogCommand { get; }

        private void SideBarEventHandler(SideBarEventArgument e)
        {
            if (e.ToggleLeftSideBar)
            {
                this.IsLeftSideBarOpen = !this.IsLeftSideBarOpen;
            }
            else
            {
                if (!string.IsNullOrEmpty(e.LeftSideBarView))
                {
                    this.leftSideBarView = e.LeftSideBarView;
                    this.regionManager.RequestNavigate("LeftSideBarRegion", e.LeftSideBarView);
                }

                this.IsLeftSideBarOpen = e.IsLeftSideBarOpen || e.IsLeftSideBarMax;
            }

            this.IsLeftSideBarFullyExpanded = this.IsLeftSideBarOpen && e.IsLeftSideBarMax;

            this.eventAggregator.GetEvent<SideBarResponseEvent>().Publish(new SideBarResponseEventArgument
            {
                IsLeftSideBarOpen = this.IsLeftSideBarOpen,
                LeftSideBarView = this.leftSideBarView
            });
        }

        private void DialogEventHandler(DialogEventArgument e)
        {
            this.IsDialogClosable = e.IsClosable;
            this.IsDialogOpen = e.ShowDialog;
        }
    }
}
