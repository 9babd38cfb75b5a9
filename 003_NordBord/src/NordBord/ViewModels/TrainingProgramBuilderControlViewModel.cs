/*
 * Backs an editor page that either creates a new training program or edits a copy of one picked by
 * an Id navigation parameter. Arriving on the page builds the program and its exercise items and
 * hooks their change handlers. Leaving the page unhooks them and resets the state. Saving is
 * allowed only when the name, the item list, the view's validation error counter, each item's own
 * errors and the view's validity all pass. Saving then hands the edited copy and the original to
 * the training context and navigates back. Change handlers keep the save command's state current,
 * reload test histories, and reorder items on drag-drop.
 */
using LiveCharts;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Prirarel.RalriVex.Core.Behaviors;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Services;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.NordBord.Properties;

namespace Prirarel.RalriVex.NordBord.ViewModels
{
    internal class TrainingProgramBuilderControlViewModel : BindableBase, INavigationAware
    {
        private readonly NordBordTrainingContext nordBordTrainingContext;
        private readonly AthleteContext athleteContext;
        private readonly INordBordApiService nordBordApiService;
        private readonly IEventAggregator eventAggregator;

        private IRegionNavigationJournal journal;
        /// <summary>
        /// The program found in the context when editing, or null for a new program. Saving passes
        /// it alongside the edited copy, so it is never modified directly here.
        /// </summary>
        private TrainingProgram baseModel;

        private TrainingProgram trainingProgram;
        private ObservableCollection<ExerciseItem> exerciseItems;
        private DragDropAcceptDescription dropAcceptDescription;
        private ObservableCollection<string> errors;
        /// <summary>
        /// Counts validation errors the view reports through ErrorCommand. Error changes this field
        /// directly rather than through the property, so it raises the save command's can-execute
        /// itself.
        /// </summary>
        private int errorCount = 0;

        /// <summary>
        /// Builds the commands and the drag-drop description only. The service fields stay unset
        /// here, so the constructor that takes the contexts chains to this one.
        /// </summary>
        public TrainingProgramBuilderControlViewModel()
        {
            Errors = new ObservableCollection<string>();
            CopyExerciseItemCommand = new DelegateCommand<ExerciseItem>(CopyExerciseItem);
            EditExerciseItemCommand = new DelegateCommand<ExerciseItem>(EditExerciseItem);
            DeleteExerciseItemCommand = new DelegateCommand<ExerciseItem>(DeleteExerciseItem);
            AddExerciseItemCommand = new DelegateCommand(AddExerciseItem);
            // ObservesProperty makes the command re-run CanSaveTrainingProgram whenever any of
            // these properties raises PropertyChanged, including Name on whichever TrainingProgram
            // is current.
            SaveTrainingProgramCommand = new DelegateCommand<DependencyObject>(SaveTrainingProgram, CanSaveTrainingProgram)
                .ObservesProperty(() => ErrorCount)
                .ObservesProperty(() => TrainingProgram)
                .ObservesProperty(() => TrainingProgram.Name)
                .ObservesProperty(() => ExerciseItems);
            CancelCommand = new DelegateCommand(Cancel, CanCancel)
                .ObservesProperty(() => Journal);
            ErrorCommand = new DelegateCommand<ValidationErrorEventArgs>(Error);
            ShowSchedulesCommand = new DelegateCommand(ShowSchedules);

            DropAcceptDescription = new DragDropAcceptDescription();
            DropAcceptDescription.DragDrop += DragDrop_EventHandler;
            DropAcceptDescription.DragOver += DragOver_EventHandler;
        }

        public TrainingProgramBuilderControlViewModel(NordBordTrainingContext nordBordTrainingContext, AthleteContext athleteContext, INordBordApiService nordBordApiService, IEventAggregator eventAggregator)
            : this()
        {
            this.nordBordTrainingContext = nordBordTrainingContext;
            this.athleteContext = athleteContext;
            this.nordBordApiService = nordBordApiService;
            this.eventAggregator = eventAggregator;

            // Mirrors athleteContext.SelectedAthlete. A change of its Value triggers a reload of
            // the test histories of every exercise item.
            SelectedAthlete = this.athleteContext.ObserveProperty(a => a.SelectedAthlete).ToReadOnlyReactiveProperty();
            SelectedAthlete.PropertyChanged += SelectedAthlete_PropertyChanged;

            // Receives schedule results published on this event and writes them into
            // TrainingProgram.DateTimes.
            this.eventAggregator.GetEvent<TrainingProgramSchedulesEvent>().Subscribe(TrainingProgramSchedulesEventHandler);
        }

        ~TrainingProgramBuilderControlViewModel()
        {
            if (SelectedAthlete != null)
                SelectedAthlete.PropertyChanged -= SelectedAthlete_PropertyChanged;

            DropAcceptDescription.DragDrop -= DragDrop_EventHandler;
            DropAcceptDescription.DragOver -= DragOver_EventHandler;

            eventAggregator?.GetEvent<TrainingProgramSchedulesEvent>().Unsubscribe(TrainingProgramSchedulesEventHandler);
        }

        public TrainingProgram TrainingProgram
        {
            get { return trainingProgram; }
            set { SetProperty(ref trainingProgram, value); }
        }

        public ObservableCollection<ExerciseItem> ExerciseItems
        {
            get { return exerciseItems; }
            set { SetProperty(ref exerciseItems, value); }
        }

        public DragDropAcceptDescription DropAcceptDescription
        {
            get { return dropAcceptDescription; }
            set { SetProperty(ref dropAcceptDescription, value); }
        }

        public IRegionNavigationJournal Journal
        {
            get { return journal; }
            set { SetProperty(ref journal, value); }
        }

        public ObservableCollection<string> Errors
        {
            get { return errors; }
            set { SetProperty(ref errors, value); }
        }

        public int ErrorCount
        {
            get { return errorCount; }
            set { SetProperty(ref errorCount, value); }
        }

        public ReadOnlyReactiveProperty<AthleteListItem> SelectedAthlete { get; }

        public ICommand CopyExerciseItemCommand { get; private set; }
        public ICommand EditExerciseItemCommand { get; private set; }
        public ICommand DeleteExerciseItemCommand { get; private set; }
        public ICommand AddExerciseItemCommand { get; private set; }
        public ICommand SaveTrainingProgramCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand ErrorCommand { get; private set; }
        public ICommand ShowSchedulesCommand { get; }
        public ICommand HideSchedulesCommand { get; }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes Prism reuse this one instance for every navigation to the view,
            // which is why OnNavigatedFrom must clear state and unhook handlers.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            Clear();

            Journal = null;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            DiagnosticsClient.TrackPageView("TrainingProgramBuilderControl");

            Journal = navigationContext.NavigationService.Journal;

            // With no Id parameter, a new program is created. For example, with an athlete named
            // "A B" the template is "<NewExercise> - A B - {0}". If names ending in 1 and 2
            // already exist, ignoring case in the current culture, the loop picks 3.
            if (!navigationContext.Parameters.TryGetValue(nameof(TrainingProgram.Id), out Guid id))
            {
                TrainingProgram = new TrainingProgram();
                // When the selected athlete is missing or has no name, the athlete part is dropped
                // and the template becomes "<NewExercise> - {0}".
                string defaultNewName = Resources.NewExercise + " - " + (string.IsNullOrEmpty(athleteContext.SelectedAthlete?.FullName) ? string.Empty : athleteContext.SelectedAthlete.FullName + " - ") + "{0}";
                for (int i = 1; i < int.MaxValue - 1; i++)
                {
                    string newName = string.Format(defaultNewName, i);
                    bool exists = nordBordTrainingContext.TrainingPrograms.Any(e => e.Name.Equals(newName, StringComparison.CurrentCultureIgnoreCase));
                    if (!exists)
                    {
                        TrainingProgram.Name = newName;
                        break;
                    }
                }
                // A new program starts with one blank item, which AddExerciseItem hooks for
                // property changes.
                ExerciseItems = new ObservableCollection<ExerciseItem>();
                AddExerciseItem();
            }
            else
            {
                // The edit path copies the program and each of its exercises, so edits made on
                // this page do not reach baseModel before saving.
                baseModel = nordBordTrainingContext.TrainingPrograms.FirstOrDefault(e => e.Id == id);
                TrainingProgram = new TrainingProgram(baseModel);
                ExerciseItems = new ObservableCollection<ExerciseItem>(baseModel.Exercises.Select(e => { var copy = new ExerciseItem(e); copy.PropertyChanged += ExerciseItem_PropertyChanged; return copy; }));

                Log.Debug("OnNavigatedTo TrainingProgramBuilderControlViewModel");
                LogTrainingProgram();
            }

            // Attaches ExerciseItem_PropertyChanged to every item currently in the collection.
            NotifyButtons();
            // The handlers are attached only after the collection is filled, so the initial items
            // do not pass through ExerciseItems_CollectionChanged.
            TrainingProgram.PropertyChanged += TrainingProgram_PropertyChanged;
            ExerciseItems.CollectionChanged += ExerciseItems_CollectionChanged;
        }

        private void CopyExerciseItem(ExerciseItem exerciseItem)
        {
            // The copy opens in edit mode. Its property-change hook is attached by
            // ExerciseItems_CollectionChanged when it is added.
            var copy = new ExerciseItem(exerciseItem) { IsEditable = true };
            ExerciseItems.Add(copy);
        }

        private void EditExerciseItem(ExerciseItem exerciseItem)
        {
            if (exerciseItem != null)
                exerciseItem.IsEditable = true;
        }

        private void DeleteExerciseItem(ExerciseItem exerciseItem)
        {
            // Removal raises CollectionChanged, whose handler detaches the removed item's
            // property-change hook.
            if (exerciseItem != null && ExerciseItems.Contains(exerciseItem))
                ExerciseItems.Remove(exerciseItem);
        }

        private void AddExerciseItem()
        {
            var copy = NordBordExerciseItemExtension.NewExerciseItem();
            copy.PropertyChanged += ExerciseItem_PropertyChanged;
            ExerciseItems.Add(copy);
        }

        private bool CanSaveTrainingProgram(DependencyObject dependencyObject)
        {
            // The checks short-circuit left to right, so the view's IsValid call on the command
            // parameter runs only when every earlier check passes.
            bool canExecute = !string.IsNullOrEmpty(TrainingProgram?.Name)
                && ExerciseItems?.Any() == true
                && ErrorCount == 0
                && CheckIfTrainingProgramIsValid(out _)
                && dependencyObject.IsValid(true, true);

            // Each time save's can-execute is evaluated, the complete-editing button of every item
            // in edit mode is told to re-evaluate as well.
            if (ExerciseItems != null)
            {
                foreach (var exercise in ExerciseItems)
                {
                    if (exercise != null && exercise.IsEditable)
                        ((DelegateCommand<DependencyObject>)exercise.CompleteEditingCommand).RaiseCanExecuteChanged();
                }
            }
            
            return canExecute;
        }

        /// <summary>
        /// Turns every item read-only and detaches its hook before the collection is given to the
        /// program. The context call then receives the copy and baseModel, which is null for a new
        /// program. Cancel afterwards navigates back.
        /// </summary>
        private async void SaveTrainingProgram(DependencyObject dependencyObject)
        {
            Log.Debug("SaveTrainingProgram");
            LogTrainingProgram();

            foreach (var exercise in ExerciseItems)
            {
                exercise.IsEditable = false;
                exercise.PropertyChanged -= ExerciseItem_PropertyChanged;
            }

            TrainingProgram.Exercises = ExerciseItems;

            await nordBordTrainingContext.AddRemoveTrainingProgramAsync(TrainingProgram, baseModel);
            Cancel();
        }

        /// <summary>
        /// Stops at the first item whose ErrorCount is above zero, hands out that item's ErrorList
        /// and logs it. A null collection counts as valid and leaves errorList null.
        /// </summary>
        private bool CheckIfTrainingProgramIsValid(out IReadOnlyCollection<string> errorList)
        {
            errorList = null;
            if (ExerciseItems == null)
                return true;

            int k = 1;
            foreach (var exerciseItem in ExerciseItems)
            {
                if (exerciseItem.ErrorCount > 0)
                {
                    errorList = exerciseItem.ErrorList;
                    Log.Error($"Exericse{k++} has invalid properties: {string.Join(", ", errorList)}");
                    return false;
                }
            }

            return true;
        }

        private bool CanCancel()
        {
            return Journal?.CanGoBack == true;
        }

        /// <summary>
        /// Also runs after a successful save. Besides going back in the journal, it publishes a
        /// side-bar event with IsLeftSideBarMax set to false.
        /// </summary>
        private void Cancel()
        {
            Journal?.GoBack();
            eventAggregator.GetEvent<SideBarEvent>().Publish(new SideBarEventArgument { IsLeftSideBarMax = false });
        }

        private void Clear()
        {
            // Unhooks handlers before nulling the properties. The item hooks and CollectionChanged
            // are detached only when the collection has at least one item.
            baseModel = null;

            if (TrainingProgram != null)
                TrainingProgram.PropertyChanged -= TrainingProgram_PropertyChanged;

            if (ExerciseItems?.Any() == true)
            {
                UnnotifyButtons();

                ExerciseItems.CollectionChanged -= ExerciseItems_CollectionChanged;
                foreach (var item in ExerciseItems)
                {
                    item.PropertyChanged -= ExerciseItem_PropertyChanged;
                }
            }

            ExerciseItems = null;
            TrainingProgram = null;
        }

        private void Error(ValidationErrorEventArgs e)
        {
            // Added increments the count and Removed decrements it. Any other action leaves the
            // count as it is but still re-evaluates save.
            switch (e.Action)
            {
                case ValidationErrorEventAction.Added:
                    ++errorCount;
                    break;
                case ValidationErrorEventAction.Removed:
                    --errorCount;
                    break;
            }
            ((DelegateCommand<DependencyObject>)SaveTrainingProgramCommand).RaiseCanExecuteChanged();
        }

        private void ShowSchedules()
        {
            // This class is also subscribed to this event type, so its own
            // TrainingProgramSchedulesEventHandler receives this publication too.
            eventAggregator.GetEvent<TrainingProgramSchedulesEvent>().Publish(new TrainingProgramSchedulesEventArgument { IsSelectionVisible = true, ScheduleDateTimes = TrainingProgram.DateTimes });
        }

        private void DragDrop_EventHandler(DragEventArgs args)
        {
            // Drops that do not carry an ExerciseItem, or do not land on an element whose
            // DataContext is an ExerciseItem, are ignored.
            if (!args.Data.GetDataPresent(typeof(ExerciseItem)))
                return;

            var source = args.Data.GetData(typeof(ExerciseItem)) as ExerciseItem;
            var element = args.OriginalSource as FrameworkElement;
            if (source == null || element == null)
                return;

            if (!(element.DataContext is ExerciseItem destination))
                return;

            int sourceIndex = ExerciseItems.IndexOf(source);
            int destinationIndex = ExerciseItems.IndexOf(destination);
            // For example, with [A, B, C] and A dropped onto C, the indices are 0 and 2, and Move
            // produces [B, C, A].
            if (sourceIndex != -1 && destinationIndex != -1 && sourceIndex != destinationIndex)
            {
                var exerciseItems = ExerciseItems;

                exerciseItems.Move(sourceIndex, destinationIndex);
                // Setting null and then the same collection raises PropertyChanged twice, forcing
                // bindings to re-read the list.
                ExerciseItems = null;
                ExerciseItems = exerciseItems;
            }
        }

        private void DragOver_EventHandler(DragEventArgs args)
        {
            // Only move operations carrying an ExerciseItem are accepted. Anything else is shown
            // as a no-drop target.
            if (!args.AllowedEffects.HasFlag(DragDropEffects.Move) || !args.Data.GetDataPresent(typeof(ExerciseItem)))
                args.Effects = DragDropEffects.None;
        }

        private void NotifyButtons()
        {
            foreach (ExerciseItem x in ExerciseItems)
                x.PropertyChanged += ExerciseItem_PropertyChanged;
        }

        private void UnnotifyButtons()
        {
            foreach (ExerciseItem x in ExerciseItems)
                x.PropertyChanged -= ExerciseItem_PropertyChanged;
        }

        private void ExerciseItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Move action lists the same item in both NewItems and OldItems, so the hook is
            // added and then removed, leaving its subscription count unchanged.
            if (e.NewItems != null)
            {
                foreach (ExerciseItem item in e.NewItems)
                    item.PropertyChanged += ExerciseItem_PropertyChanged;
            }

            if (e.OldItems != null)
            {
                foreach (ExerciseItem item in e.OldItems)
                    item.PropertyChanged -= ExerciseItem_PropertyChanged;
            }

            // Reassigning the property refreshes bindings. Through ObservesProperty, each
            // assignment also makes save re-evaluate.
            var exerciseItems = ExerciseItems;
            ExerciseItems = null;
            ExerciseItems = exerciseItems;
            ((DelegateCommand<DependencyObject>)SaveTrainingProgramCommand).RaiseCanExecuteChanged();
        }

        private async void ExerciseItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ((DelegateCommand<DependencyObject>)this.SaveTrainingProgramCommand).RaiseCanExecuteChanged();

            if (sender is ExerciseItem exerciseItem)
            {
                switch (e.PropertyName)
                {
                    case nameof(exerciseItem.Joint):
                    case nameof(exerciseItem.Movement):
                    case nameof(exerciseItem.Position):
                        {
                            // Histories reload only when the item's indexer returns an empty
                            // string for all three of Joint, Movement and Position.
                            if (string.IsNullOrEmpty(exerciseItem[nameof(exerciseItem.Joint)]) && string.IsNullOrEmpty(exerciseItem[nameof(exerciseItem.Movement)]) && string.IsNullOrEmpty(exerciseItem[nameof(exerciseItem.Position)]))
                            {
                                await exerciseItem.UpdateTestHistories(nordBordApiService, athleteContext, 5, nordBordTrainingContext.TestTypes);
                            }
                            break;
                        }
                    case nameof(exerciseItem.IsEditable):
                        {
                            // Entering edit mode loads histories only if none are loaded yet.
                            // Leaving edit mode does nothing here.
                            if (exerciseItem.IsEditable && exerciseItem?.TestHistories?.Any() != true)
                            {
                                await exerciseItem.UpdateTestHistories(nordBordApiService, athleteContext, 5, nordBordTrainingContext.TestTypes);
                            }
                            break;
                        }
                }
            }
        }

        private void TrainingProgram_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Name affects save among the program's own properties, so other changes are
            // ignored.
            if (e.PropertyName == nameof(TrainingProgram.Name))
            {
                ((DelegateCommand<DependencyObject>)SaveTrainingProgramCommand).RaiseCanExecuteChanged();
            }
        }

        private async void SelectedAthlete_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Log.Debug("SelectedAthlete_PropertyChanged");

            if (SelectedAthlete.Value != null && ExerciseItems != null)
            {
                // Iterates over a snapshot because each await yields, and the collection may
                // change before the loop resumes. Items reload one after another, not in parallel.
                foreach (var exercise in ExerciseItems.ToList())
                {
                    if (exercise != null)
                        await exercise.UpdateTestHistories(nordBordApiService, athleteContext, 5, nordBordTrainingContext.TestTypes);
                    else
                        Log.Error("Exercise is null");
                }
            }
        }

        private void TrainingProgramSchedulesEventHandler(TrainingProgramSchedulesEventArgument arg)
        {
            // An empty or null schedule list leaves DateTimes unchanged. An incoming
            // ObservableCollection<DateTime> is used as is, and any other sequence is copied into
            // a new one.
            if (arg?.ScheduleDateTimes?.Any() == true)
                TrainingProgram.DateTimes = arg.ScheduleDateTimes as ObservableCollection<DateTime> ?? new ObservableCollection<DateTime>(arg.ScheduleDateTimes);
        }

        /// <summary>
        /// Writes one summary line for the program and selected athlete, then one line per exercise
        /// numbered from 1. When there are no items, only the summary line is written.
        /// </summary>
        private void LogTrainingProgram()
        {
            Log.Information($"Training Program: {TrainingProgram.Name} ({TrainingProgram.Id}), User[{SelectedAthlete.Value?.FullName} ({SelectedAthlete.Value?.Id})]");
            if (ExerciseItems?.Any() != true)
                return;

            int k = 0;
            foreach (var exerciseItem in ExerciseItems)
            {
                Log.Information($"Exercise {++k}: [{exerciseItem.Joint}] [{exerciseItem.Movement}] [{exerciseItem.Position}] [{exerciseItem.Laterality}] [{exerciseItem.ForceTarget}]([{string.Join(", ", exerciseItem.ForceTargets.Select(t => $"{t.Value} ({(t.IsEnabled ? "Enabled" : "Disabled")})"))}]) [{exerciseItem.ForceGoal}{exerciseItem.ForceGoalUnit}] or [{exerciseItem.AthletePercentage}] [{exerciseItem.Tolerance}{exerciseItem.ToleranceUnit}] Contraction[{exerciseItem.ContractionTime}] Rest[{exerciseItem.RestTime}] RestSet[{exerciseItem.RestAfterSet}]");
            }
        }
    }
}
