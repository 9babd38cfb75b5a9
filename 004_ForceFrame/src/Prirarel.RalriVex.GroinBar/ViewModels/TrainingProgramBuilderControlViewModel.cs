/*
 * Drives a screen that creates a new training program or edits a stored one as an ordered list of
 * exercise items. OnNavigatedTo picks add or edit mode from the "Id" parameter and builds a
 * working TrainingProgram and item collection. OnNavigatedFrom unhooks the handlers and nulls that
 * state through Clear. Item edits, collection changes, validation errors and name changes all lead
 * back to re-evaluating the save command. Saving hands the program to the training context and
 * navigates back through the journal. Drag and drop reorders items, and schedule events from the
 * aggregator replace the program's dates.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Serilog;
using Prirarel.RalriVex.Core.Behaviors;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Services;
using Prirarel.RalriVex.Core.Events;

#endregion

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    internal class TrainingProgramBuilderControlViewModel : BindableBase, INavigationAware
    {
        private readonly GroinBarTrainingContext groinBarTrainingContext;
        private readonly AthleteContext athleteContext;
        private readonly IGroinBarService groinBarService;
        private readonly IEventAggregator eventAggregator;
        private readonly IDialogService dialogService;
        private readonly IConfigurationService configurationService;
        private readonly IPermissionsService permissionsService;
        private IRegionNavigationJournal journal;
        private IGroinBarExerciseConfigFinder exerciseConfigFinder;
        /// <summary>
        /// The stored program being edited, found by Id on navigation; null in add mode, and IsAdd
        /// and IsEdit are computed from it.
        /// </summary>
        private TrainingProgram baseModel;
        /// <summary>
        /// The working program that the view binds to and that is saved.
        /// </summary>
        private TrainingProgram trainingProgram;
        private ObservableCollection<ExerciseItem> exerciseItems;
        private DragDropAcceptDescription dropAcceptDescription;
        private ObservableCollection<string> errors;
        /// <summary>
        /// Running count of binding validation errors reported through ErrorCommand; saving is only
        /// allowed while it is zero.
        /// </summary>
        private int errorCount;
        /// <summary>
        /// Starts read-only; OnNavigatedTo decides the real value from the permission and the
        /// navigation parameters.
        /// </summary>
        private bool isReadOnly = true;

        #region Constructors

        /// <summary>
        /// Builds the commands and the drag-drop hooks without needing services, so the injecting
        /// constructor chains here first and only then fills in the services.
        /// </summary>
        public TrainingProgramBuilderControlViewModel()
        {
            this.isReadOnly = true;
            this.errorCount = 0;
            this.Errors = new ObservableCollection<string>();
            this.ViewExerciseItemConfigCommand = new DelegateCommand<ExerciseItem>(this.ViewExerciseItemConfig);
            this.CopyExerciseItemCommand = new DelegateCommand<ExerciseItem>(this.CopyExerciseItem);
            this.EditExerciseItemCommand = new DelegateCommand<ExerciseItem>(this.EditExerciseItem);
            this.DeleteExerciseItemCommand = new DelegateCommand<ExerciseItem>(this.DeleteExerciseItem);
            this.AddExerciseItemCommand = new DelegateCommand(this.AddExerciseItem);
            // Save re-evaluates its CanExecute whenever any of the observed properties raises
            // PropertyChanged; the handlers below also raise it by hand for changes these do not
            // cover.
            this.SaveTrainingProgramCommand = new DelegateCommand<DependencyObject>(this.SaveTrainingProgram, this.CanSaveTrainingProgram)
                                              .ObservesProperty(() => this.ErrorCount)
                                              .ObservesProperty(() => this.TrainingProgram)
                                              .ObservesProperty(() => this.TrainingProgram.Name)
                                              .ObservesProperty(() => this.ExerciseItems);
            // Cancel is only enabled while there is a journal with a back entry, and that is
            // re-checked whenever Journal is set or cleared.
            this.CancelCommand = new DelegateCommand(this.Cancel, this.CanCancel).ObservesProperty(() => this.Journal);
            this.ErrorCommand = new DelegateCommand<ValidationErrorEventArgs>(this.Error);
            this.ShowSchedulesCommand = new DelegateCommand(this.ShowSchedules);
            this.ToggleReadOnlyCommand = new DelegateCommand(this.ToggleReadOnly, this.CanToggleReadOnly);
            // Drops and drag-overs from the view reach this view model through these two events,
            // which the handlers further down use to reorder items.
            this.DropAcceptDescription = new DragDropAcceptDescription();
            this.DropAcceptDescription.DragDrop += this.DragDrop_EventHandler;
            this.DropAcceptDescription.DragOver += this.DragOver_EventHandler;
        }



        public TrainingProgramBuilderControlViewModel(GroinBarTrainingContext groinBarTrainingContext,
                                                      AthleteContext athleteContext,
                                                      IGroinBarService groinBarService,
                                                      IEventAggregator eventAggregator,
                                                      IDialogService dialogService,
                                                      IConfigurationService configurationService,
                                                      IPermissionsService permissionsService) : this()
        {
            this.groinBarTrainingContext = groinBarTrainingContext;
            this.athleteContext = athleteContext;
            this.groinBarService = groinBarService;
            this.eventAggregator = eventAggregator;
            this.dialogService = dialogService;
            this.configurationService = configurationService;
            this.permissionsService = permissionsService;

            // Starts false and follows the permission service, becoming true only while the
            // training program permission grants write access.
            this.IsEditTrainingProgramPermission = this.permissionsService.ObserveProperty(p => p.Permissions)
                                                       .Select(r => r.TrainingProgramPermission.HasWritePermission())
                                                       .ToReadOnlyReactivePropertySlim(false);    
            this.exerciseConfigFinder = this.groinBarTrainingContext.ExerciseConfigFinder;
            // Mirrors the athlete context's selected athlete so a change can refresh the test
            // histories of every item.
            this.SelectedAthlete = this.athleteContext.ObserveProperty(a => a.SelectedAthlete).ToReadOnlyReactiveProperty();

            this.SelectedAthlete.PropertyChanged += this.SelectedAthlete_PropertyChanged;
            this.eventAggregator.GetEvent<TrainingProgramSchedulesEvent>()
                .Subscribe(this.TrainingProgramSchedulesEventHandler);
        }



        /// <summary>
        /// When built through the parameterless constructor SelectedAthlete and eventAggregator are
        /// null, hence the checks before unhooking.
        /// </summary>
        ~TrainingProgramBuilderControlViewModel()
        {
            if (this.SelectedAthlete != null)
            {
                this.SelectedAthlete.PropertyChanged -= this.SelectedAthlete_PropertyChanged;
            }
            this.DropAcceptDescription.DragDrop -= this.DragDrop_EventHandler;
            this.DropAcceptDescription.DragOver -= this.DragOver_EventHandler;
            this.eventAggregator?.GetEvent<TrainingProgramSchedulesEvent>()
                .Unsubscribe(this.TrainingProgramSchedulesEventHandler);
        }

        #endregion
        


        /// <summary>
        /// Computed from baseModel, so SetModel raises change notifications for both when the model
        /// is replaced.
        /// </summary>
        public bool IsEdit => this.baseModel != null;
        public bool IsAdd => this.baseModel == null;

        public bool IsReadOnly
        {
            get => this.isReadOnly;
            private set => this.SetProperty(ref this.isReadOnly, value);
        }

        public TrainingProgram TrainingProgram
        {
            get => this.trainingProgram;
            set => this.SetProperty(ref this.trainingProgram, value);
        }

        public ObservableCollection<ExerciseItem> ExerciseItems
        {
            get => this.exerciseItems;
            set => this.SetProperty(ref this.exerciseItems, value);
        }

        public DragDropAcceptDescription DropAcceptDescription
        {
            get => this.dropAcceptDescription;
            set => this.SetProperty(ref this.dropAcceptDescription, value);
        }
        public IRegionNavigationJournal Journal
        {
            get => this.journal;
            set => this.SetProperty(ref this.journal, value);
        }

        public ObservableCollection<string> Errors
        {
            get => this.errors;
            set => this.SetProperty(ref this.errors, value);
        }

        public int ErrorCount
        {
            get => this.errorCount;
            set => this.SetProperty(ref this.errorCount, value);
        }

        public ReadOnlyReactiveProperty<AthleteListItem> SelectedAthlete { get; }
        public ReadOnlyReactivePropertySlim<bool> IsEditTrainingProgramPermission { get; }

        public ICommand ViewExerciseItemConfigCommand { get; private set; }
        public ICommand CopyExerciseItemCommand { get; private set; }
        public ICommand EditExerciseItemCommand { get; private set; }
        public ICommand DeleteExerciseItemCommand { get; private set; }
        public ICommand AddExerciseItemCommand { get; private set; }
        public ICommand SaveTrainingProgramCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand ErrorCommand { get; private set; }
        public ICommand ShowSchedulesCommand { get; }
        public ICommand HideSchedulesCommand { get; }
        public ICommand ToggleReadOnlyCommand { get; }



        #region INavigationAware implementation

        /// <summary>
        /// Returning true lets Prism reuse this one instance for every navigation to the view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// Setting Journal to null disables Cancel through its observed property.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            this.Clear();
            this.Journal = null;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            this.Journal = navigationContext.NavigationService.Journal;
            // A missing "Id" parameter yields Guid.Empty, which means add mode, as does an Id that
            // matches no stored program.
            Guid id = navigationContext.GetParameter("Id", Guid.Empty);
            this.SetModel(id == Guid.Empty  || this.groinBarTrainingContext.TrainingPrograms == null  
                                               ? null
                                               : this.groinBarTrainingContext.TrainingPrograms.FirstOrDefault(e => e.Id == id));
            // Without write permission the screen is always read-only; with it, a new program is
            // editable and an existing one is read-only unless the caller passes "IsReadOnly" as
            // false, because the parameter defaults to true.
            this.IsReadOnly = !this.IsEditTrainingProgramPermission.Value || (this.baseModel != null 
                                                                              && navigationContext.GetParameter("IsReadOnly", true));
            DiagnosticsClient.TrackPageView($"TrainingProgramBuilderControl-{(this.IsReadOnly ? "ReadOnly" : (this.IsAdd ? "Add": "Edit"))}");
            Log.Debug($"OnNavigatedTo TrainingProgramBuilderControlViewModel-{(this.IsReadOnly ? "ReadOnly" : (this.IsAdd ? "Add": "Edit"))}");
            if (this.baseModel == null)
            {
                this.TrainingProgram = new TrainingProgram();
                // Builds a format template with a {0} slot; the doubled braces keep the slot
                // literal, and the athlete part is left out when the selected athlete has no name,
                // giving "resource text - athlete name - {0}" or "resource text - {0}".
                string newModel = $"{Properties.Resources.NewExercise} - {(string.IsNullOrEmpty(this.athleteContext.SelectedAthlete?.FullName) ? string.Empty : this.athleteContext.SelectedAthlete.FullName + " - ")}{{0}}";

                // Takes the first number whose formatted name is not used by any stored program,
                // compared ignoring case; with "... 1" and "... 2" taken the new name ends in 3,
                // and a null program list accepts 1 at once.
                for (int i = 1; i < int.MaxValue - 1; i++)
                {
                    string newName = string.Format(newModel, i);
                    if (this.groinBarTrainingContext.TrainingPrograms?.Any(e => e.Name.Equals(newName, StringComparison.CurrentCultureIgnoreCase)) != true)
                    {
                        this.TrainingProgram.Name = newName;
                        break;
                    }
                }

                // A new program starts with one blank exercise item so the list is never empty on
                // open.
                this.ExerciseItems = new ObservableCollection<ExerciseItem>();
                this.AddExerciseItem();
            }
            else
            {
                // Edits go to a new TrainingProgram built from the stored one, and each stored
                // exercise is wrapped in an ExerciseItem with its config resolved.
                this.TrainingProgram = new TrainingProgram(this.baseModel);
                this.ExerciseItems = new ObservableCollection<ExerciseItem>(this.baseModel.Exercises.Select(e => {
                    ExerciseItem queueItem = new ExerciseItem(e);
                    queueItem.EnsureExerciseConfig(this.exerciseConfigFinder, false);
                    queueItem.PropertyChanged += this.ExerciseItem_PropertyChanged;
                    return queueItem;
                }));
                this.LogTrainingProgram();
            }
            this.NotifyButtons();
            // These handlers are hooked only after the collection is filled, so the initial adds
            // do not run ExerciseItems_CollectionChanged.
            this.TrainingProgram.PropertyChanged += this.TrainingProgram_PropertyChanged;
            this.ExerciseItems.CollectionChanged += this.ExerciseItems_CollectionChanged;
        }

        #endregion


        private void SetModel(TrainingProgram model)
        {
            this.baseModel = model;
            this.RaisePropertyChanged(nameof(this.IsAdd));
            this.RaisePropertyChanged(nameof(this.IsEdit));
        }

        /// <summary>
        /// A null item passes a null config to the dialog service.
        /// </summary>
        private void ViewExerciseItemConfig(ExerciseItem exerciseItem)
        {
            this.dialogService.ShowExerciseConfigVideo(exerciseItem?.ExerciseConfig);
        }

        /// <summary>
        /// The copy is appended at the end in edit mode; ExerciseItems_CollectionChanged then hooks
        /// its PropertyChanged.
        /// </summary>
        private void CopyExerciseItem(ExerciseItem exerciseItem)
        {
            ExerciseItem queueItem = new ExerciseItem(exerciseItem) { IsEditable = true };
            queueItem.EnsureExerciseConfig(this.exerciseConfigFinder, false);
            this.ExerciseItems.Add(queueItem);
        }

        private void EditExerciseItem(ExerciseItem exerciseItem)
        {
            if (exerciseItem != null)
            {
                exerciseItem.IsEditable = true;
                exerciseItem.EnsureExerciseConfig(this.exerciseConfigFinder, false);
            }
        }

        private void DeleteExerciseItem(ExerciseItem exerciseItem)
        {
            // Null items and items no longer in the list are ignored.
            if (exerciseItem != null && this.ExerciseItems.Contains(exerciseItem))
            {
                this.ExerciseItems.Remove(exerciseItem);
            }
        }

        private void AddExerciseItem()
        {
            // The new item gets its config resolved before it is added; its PropertyChanged is
            // hooked here directly.
            ExerciseItem newQueueItem = GroinBarExerciseItemExtension.NewExerciseItem();
            newQueueItem.EnsureExerciseConfig(this.exerciseConfigFinder, false);
            newQueueItem.PropertyChanged += this.ExerciseItem_PropertyChanged;

            this.ExerciseItems.Add(newQueueItem);
        }

        /// <summary>
        /// Saving needs a non-empty name, at least one item, no binding errors, no item with
        /// errors, and a view element passed as the parameter that satisfies IsValid.
        /// </summary>
        private bool CanSaveTrainingProgram(DependencyObject dependencyObject)
        {
            var canSaveRegular = !string.IsNullOrEmpty(this.TrainingProgram?.Name)
                                  && this.ExerciseItems?.Any() == true
                                  && this.ErrorCount == 0
                                  && this.CheckIfTrainingProgramIsValid(out _) 
                                  && dependencyObject.IsValid();
            // Each item still being edited re-evaluates its own CompleteEditingCommand whenever
            // save is re-checked, so both stay in step.
            if (this.ExerciseItems != null)
            {
                foreach (ExerciseItem exerciseItem in this.ExerciseItems)
                {
                    if (exerciseItem != null && exerciseItem.IsEditable)
                    {
                        ((DelegateCommand<DependencyObject>) exerciseItem.CompleteEditingCommand)
                           ?.RaiseCanExecuteChanged();
                    }
                }
            }

            return canSaveRegular;
        }

        /// <summary>
        /// Each item is locked and unhooked before the collection becomes the program's exercise
        /// list. After the context has stored it, Cancel navigates back.
        /// </summary>
        private async void SaveTrainingProgram(DependencyObject dependencyObject)
        {
            Log.Debug("SaveTrainingProgram");
            this.LogTrainingProgram();
            foreach(ExerciseItem exerciseItem in this.ExerciseItems)
            {
                exerciseItem.IsEditable = false;
                exerciseItem.PropertyChanged -= this.ExerciseItem_PropertyChanged;
            }
            this.TrainingProgram.Exercises = this.ExerciseItems;
            await this.groinBarTrainingContext.AddTrainingProgramAsync(this.TrainingProgram);

            this.Cancel();
        }

        /// <summary>
        /// Reports only the first item that has errors, and its position counts from 1 in the log;
        /// a null collection counts as valid.
        /// </summary>
        private bool CheckIfTrainingProgramIsValid(out IReadOnlyCollection<string> errorList)
        {
            errorList = null;
            if (this.ExerciseItems == null)
            {
                return true;
            }

            int i = 1;
            foreach (ExerciseItem item in this.ExerciseItems)
            {
                if (item.ErrorCount > 0)
                {
                    errorList = item.ErrorList;
                    Log.Error($"Exericse{i} has invalid properties: {string.Join(", ", errorList)}");
                    return false;
                }
                i++;
            }

            return true;
        }

        private bool CanCancel()
        {
            return this.Journal?.CanGoBack == true;
        }

        /// <summary>
        /// Used both by the Cancel button and after a save.
        /// </summary>
        private void Cancel()
        {
            this.Journal?.GoBack();
            this.eventAggregator.GetEvent<SideBarEvent>().Publish(new SideBarEventArgument() { IsLeftSideBarMax = false }); // If we close the control, we need to close the side bar.
        }

        /// <summary>
        /// The model is cleared first so IsAdd and IsEdit update; handlers are then removed from
        /// the program and from every item before the references are dropped, so old objects no
        /// longer call into this view model.
        /// </summary>
        private void Clear()
        {
            this.SetModel(null);
            if(this.TrainingProgram != null)
            {
                this.TrainingProgram.PropertyChanged -= this.TrainingProgram_PropertyChanged;
            }
            if(this.ExerciseItems?.Any() == true)
            {
                this.UnnotifyButtons();
                this.ExerciseItems.CollectionChanged -= this.ExerciseItems_CollectionChanged;
                foreach (ExerciseItem exerciseItem in this.ExerciseItems)
                {
                    exerciseItem.PropertyChanged -= this.ExerciseItem_PropertyChanged;
                }
            }
            this.ExerciseItems = null;
            this.TrainingProgram = null;
        }

        /// <summary>
        /// The field is changed directly rather than through ErrorCount, so no property change
        /// fires for it; the explicit RaiseCanExecuteChanged below is what re-checks save.
        /// </summary>
        private void Error(ValidationErrorEventArgs e)
        {
            switch (e.Action)
            {
                case ValidationErrorEventAction.Added:
                    this.errorCount++;
                    break;
                case ValidationErrorEventAction.Removed:
                    this.errorCount--;
                    break;
                default:
                    break;
            }
            ((DelegateCommand<DependencyObject>) this.SaveTrainingProgramCommand)?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Publishes the program's dates with the selection panel visible; this instance also
        /// subscribes to the same event, so TrainingProgramSchedulesEventHandler receives this
        /// publish too.
        /// </summary>
        private void ShowSchedules()
        {
            this.eventAggregator.GetEvent<TrainingProgramSchedulesEvent>().Publish(new TrainingProgramSchedulesEventArgument { IsSelectionVisible = true, ScheduleDateTimes = this.TrainingProgram.DateTimes });
        }

        /// <summary>
        /// CanToggleReadOnly limits switching to users with write permission.
        /// </summary>
        private void ToggleReadOnly()
        {
            this.IsReadOnly = !this.IsReadOnly;
        }

        private bool CanToggleReadOnly()
        {
            return this.IsEditTrainingProgramPermission.Value;
        }

        /// <summary>
        /// Moves the dragged item to the index of the item it is dropped on; with A, B, C, dropping
        /// A on C calls Move(0, 2) and gives B, C, A. Drops onto an element whose DataContext is
        /// not an ExerciseItem, onto the same item or with an item not in the list are ignored.
        /// </summary>
        private void DragDrop_EventHandler(DragEventArgs args)
        {
            if (args.Data.GetDataPresent(typeof(ExerciseItem)) == true)
            {
                if (args.Data.GetData(typeof(ExerciseItem)) is ExerciseItem exerciseItem)
                {
                    if (args.OriginalSource is FrameworkElement element)
                    {
                        if (!(element.DataContext is ExerciseItem))
                        {
                            return;
                        }

                        ExerciseItem targetItem = element.DataContext as ExerciseItem;

                        int sourceIndex = this.ExerciseItems.IndexOf(exerciseItem);
                        int targetIndex = this.ExerciseItems.IndexOf(targetItem);
                        if (sourceIndex!=-1 && targetIndex!=-1 && sourceIndex!=targetIndex)
                        {
                            // Setting the property to null and back makes bindings on
                            // ExerciseItems see a new value and rebuild the list.
                            ObservableCollection<ExerciseItem> tempCollection = this.ExerciseItems;
                            tempCollection.Move(sourceIndex, targetIndex);

                            this.ExerciseItems = null;
                            this.ExerciseItems = tempCollection;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only a move of ExerciseItem data is allowed; anything else shows no drop effect, while
        /// an allowed drag keeps the effects already set.
        /// </summary>
        private void DragOver_EventHandler(DragEventArgs args)
        {
            if (!(args.AllowedEffects.HasFlag(DragDropEffects.Move)
                  && args.Data.GetDataPresent(typeof(ExerciseItem))))
            {
                args.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Hooks PropertyChanged on every current item; it needs ExerciseItems to be non-null.
        /// </summary>
        private void NotifyButtons()
        {
            foreach (ExerciseItem exerciseItem in this.ExerciseItems)
            {
                exerciseItem.PropertyChanged += this.ExerciseItem_PropertyChanged;
            }
        }

        private void UnnotifyButtons()
        {
            foreach (ExerciseItem exerciseItem in this.ExerciseItems)
            {
                exerciseItem.PropertyChanged -= this.ExerciseItem_PropertyChanged;
            }
        }

        /// <summary>
        /// Added items are hooked and removed items unhooked, so only items in the list drive the
        /// save check.
        /// </summary>
        private void ExerciseItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var newItem in e.NewItems)
                {
                    ((ExerciseItem) newItem).PropertyChanged += this.ExerciseItem_PropertyChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (var oldItem in e.OldItems)
                {
                    ((ExerciseItem) oldItem).PropertyChanged -= this.ExerciseItem_PropertyChanged;
                }
            }
            // HACK refresh list
            ObservableCollection<ExerciseItem> exerciseItems = this.ExerciseItems;
            // Resetting the property to null and back makes bindings pick up the changed list, and
            // save is then re-checked because the item count changed.
            this.ExerciseItems = null;
            this.ExerciseItems = exerciseItems;
            ((DelegateCommand<DependencyObject>) this.SaveTrainingProgramCommand)?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// A change to Joint, Movement, Position or Laterality re-resolves the item's config with
        /// the flag set to true. Test histories are reloaded when the indexer returns empty text
        /// for all four names. An item entering edit mode without histories gets its config and
        /// histories loaded. Every change ends by re-checking save.
        /// </summary>
        private async void ExerciseItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is ExerciseItem exerciseItem)
            {
                switch (e.PropertyName)
                {
                    case "Joint":
                    case "Movement":
                    case "Position":
                    case "Laterality":
                        exerciseItem.EnsureExerciseConfig(this.groinBarTrainingContext.ExerciseConfigFinder, true);
                        if (string.IsNullOrEmpty(exerciseItem["Joint"]) && string.IsNullOrEmpty(exerciseItem["Movement"]) && string.IsNullOrEmpty(exerciseItem["Position"]) && string.IsNullOrEmpty(exerciseItem["Laterality"]))
                        {
                            await exerciseItem.UpdateTestHistories(this.groinBarService, this.athleteContext, 5);
                        }

                        break;
                    case "IsEditable":
                        if (exerciseItem.IsEditable && exerciseItem.TestHistories?.Any() != true)
                        {
                            exerciseItem.EnsureExerciseConfig(this.groinBarTrainingContext.ExerciseConfigFinder, false);
                            await exerciseItem.UpdateTestHistories(this.groinBarService, this.athleteContext, 5);
                        }
                        break;
                    default:
                        break;
                }
            }
            ((DelegateCommand<DependencyObject>) this.SaveTrainingProgramCommand)?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Only the Name property affects whether the program can be saved.
        /// </summary>
        private void TrainingProgram_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TrainingProgram.Name))
            {
                ((DelegateCommand<DependencyObject>) this.SaveTrainingProgramCommand)?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// A new athlete refreshes the config and test histories of every item; ToList takes a
        /// snapshot so awaiting between items does not enumerate a list that may change meanwhile.
        /// </summary>
        private async void SelectedAthlete_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Log.Debug("SelectedAthlete_PropertyChanged");
            if (this.SelectedAthlete.Value != null && this.ExerciseItems != null)
            {
                foreach (ExerciseItem exerciseItem in this.ExerciseItems.ToList())
                {
                    if (exerciseItem != null)
                    {
                        exerciseItem.EnsureExerciseConfig(this.groinBarTrainingContext.ExerciseConfigFinder, false);
                        await exerciseItem.UpdateTestHistories(this.groinBarService, this.athleteContext, 5);
                    }
                    else
                    {
                        Log.Error("Exercise is null");
                    }
                    
                }
            }
        }

        /// <summary>
        /// Null or empty date lists leave the program's dates unchanged; an ObservableCollection is
        /// used as is, and any other sequence is copied into a new one.
        /// </summary>
        private void TrainingProgramSchedulesEventHandler(TrainingProgramSchedulesEventArgument arg)
        {
            if (arg?.ScheduleDateTimes?.Any() == true)
            {
                this.TrainingProgram.DateTimes = arg.ScheduleDateTimes is ObservableCollection<DateTime> collection ? collection : new ObservableCollection<DateTime>(arg.ScheduleDateTimes);
            }
        }




        /// <summary>
        /// Writes the program, the selected athlete and one line per exercise numbered from 1; with
        /// no items only the program line is written.
        /// </summary>
        private void LogTrainingProgram()
        {
            Log.Information(
                $"Training Program: {this.TrainingProgram.Name} ({this.TrainingProgram.Id}), User[{this.SelectedAthlete.Value?.FullName} ({this.SelectedAthlete.Value?.Id})]");
            if (this.ExerciseItems?.Any() != true)
            {
                return;
            }

            int i = 0;
            foreach (ExerciseItem exerciseItem in this.ExerciseItems)
            {
                Log.Information(
                    $"Exercise {++i}: [{exerciseItem.Joint}] [{exerciseItem.Movement}] [{exerciseItem.Position}] [{exerciseItem.Laterality}] [{exerciseItem.ForceTarget}]([{string.Join(", ", exerciseItem.ForceTargets.Select(t => $"{t.Value} ({(t.IsEnabled ? "Enabled" : "Disabled")})"))}]) [{exerciseItem.ForceGoal}{exerciseItem.ForceGoalUnit}] or [{exerciseItem.AthletePercentage}] [{exerciseItem.Tolerance}{exerciseItem.ToleranceUnit}] Contraction[{exerciseItem.ContractionTime}] Rest[{exerciseItem.RestTime}] RestSet[{exerciseItem.RestAfterSet}]");
            }
        }
    }
}
