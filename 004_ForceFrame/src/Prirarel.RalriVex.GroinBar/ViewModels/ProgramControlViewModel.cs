/*
 * Controls what the ProgramsRegion shows. The first Loaded command navigates to the test type
 * view, and after that each change of the context's training mode switches the region between the
 * training program view and the test type view. IsProgramTrainingOrTest is kept in two-way sync
 * with the context's IsTrainingMode, while IsSelectionEnabled only mirrors the context.
 */
using System.Windows.Input;

using Reactive.Bindings;
using Reactive.Bindings.Extensions;

using Prism.Mvvm;
using Prism.Commands;
using Prism.Regions;

using Prirarel.RalriVex.Core;
using Prirarel.RalriVex.Core.Contexts;
using System.ComponentModel;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    class ProgramControlViewModel : BindableBase
    {
        IRegionManager regionManager;
        GroinBarTrainingContext groinBarTrainingContext;

        /// <summary>
        /// Once set, this blocks any further navigation from LoadedCommand for this instance.
        /// </summary>
        bool isLoaded;

        public ReactiveProperty<bool> IsProgramTrainingOrTest { get; private set; }
        public ReadOnlyReactiveProperty<bool> IsSelectionEnabled { get; private set; }

        /* Commands */
        public ICommand LoadedCommand { get; private set; }

        public ProgramControlViewModel()
        {
            LoadedCommand = new DelegateCommand(this.Load, this.CanLoad);
        }

        public ProgramControlViewModel(IRegionManager regionManager, GroinBarTrainingContext groinBarTrainingContext)
            : this()
        {
            this.regionManager = regionManager;
            this.groinBarTrainingContext = groinBarTrainingContext;

            // The sync runs both ways, so writing this from the view updates the context.
            // DistinctUntilChanged suppresses repeats of the same value, and
            // RaiseLatestValueOnSubscribe gives subscribers the current value.
            this.IsProgramTrainingOrTest = this.groinBarTrainingContext
                  .ToReactivePropertyAsSynchronized(t => t.IsTrainingMode, ReactivePropertyMode.RaiseLatestValueOnSubscribe | ReactivePropertyMode.DistinctUntilChanged);

            // The handler reacts to later mode changes; the region's first view comes from Load.
            this.IsProgramTrainingOrTest.PropertyChanged += IsProgramTrainingOrTestChanged;

            this.IsSelectionEnabled = this.groinBarTrainingContext.ObserveProperty(t => t.IsSelectionEnabled, true).ToReadOnlyReactiveProperty();
        }

        /// <summary>
        /// When the parameterless constructor was used alone, the property is null and nothing
        /// needs detaching.
        /// </summary>
        ~ProgramControlViewModel()
        {
            if (this.IsProgramTrainingOrTest != null)
            {
                this.IsProgramTrainingOrTest.PropertyChanged -= IsProgramTrainingOrTestChanged;
            }
        }

        private bool CanLoad()
        {
            return !isLoaded;
        }

        /// <summary>
        /// Load checks CanLoad itself because Execute can run without CanExecute being consulted
        /// first.
        /// </summary>
        private void Load()
        {
            if (CanLoad())
            {
                regionManager.RequestNavigate("ProgramsRegion", "TestTypeControl");
                isLoaded = true;
            }
        }

        /// <summary>
        /// A true value selects TrainingProgramControl and a false value selects TestTypeControl,
        /// each within ProgramsRegion.
        /// </summary>
        void IsProgramTrainingOrTestChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsProgramTrainingOrTest.Value)
            {
                regionManager.RequestNavigate("ProgramsRegion", "TrainingProgramControl");
            }
            else
            {
                regionManager.RequestNavigate("ProgramsRegion", "TestTypeControl");
            }
        }
    }
}
