/*
 * Fills the programs region with the test-type view the first time the hosting view runs
 * LoadedCommand, and ignores later runs.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Unity;
using System.Windows.Input;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Services;
using Prirarel.RalriVex.NordBord.Views;

namespace Prirarel.RalriVex.NordBord.ViewModels
{
    internal class ProgramControlViewModel : Prism.Mvvm.BindableBase
    {
        readonly IRegionManager regionManager;
        readonly IEventAggregator eventAggregator;

        /// <summary>
        /// Set after the first navigation, so a view that raises its loaded event again does not
        /// re-navigate the programs region.
        /// </summary>
        bool isLoaded;

        public ICommand LoadedCommand { get; private set; }

        /// <summary>
        /// Parameterless constructor for Design Time support.
        /// </summary>
        public ProgramControlViewModel()
        {
            // Load repeats the CanLoad check, so executing the command directly after the first
            // load also does nothing.
            LoadedCommand = new DelegateCommand(Load, CanLoad);
        }

        public ProgramControlViewModel(IRegionManager regionManager, IEventAggregator eventAggregator)
            : this()
        {
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;
        }

        ~ProgramControlViewModel()
        {
        }

        bool CanLoad()
        {
            return !isLoaded;
        }

        void Load()
        {
            if (CanLoad())
            {
                regionManager.RequestNavigate("ProgramsRegion", nameof(Views.TestTypeControl));
                isLoaded = true;
            }
        }
    }
}
