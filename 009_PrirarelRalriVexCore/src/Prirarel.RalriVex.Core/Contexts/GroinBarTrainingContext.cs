namespace Prirarel.RalriVex.Core.Contexts
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Threading;
    using Prism.Events;
    using Serilog;
    using Prirarel.RalriVex.Core.Events;
    using Prirarel.RalriVex.Core.Extensions;
    using Prirarel.RalriVex.Core.Models;
    using Prirarel.RalriVex.Core.Models.Enums;
    using Prirarel.RalriVex.Core.Services;
    using Prirarel.RalriVex.Win32.USB;
    using Prirarel.RalriVex.Win32.USB.Services;

    /// <summary>
    /// This class handles the training mode of the Groin Bar Test.
    /// It uses dispatcherTimer and Stopwatch to toggle the Training Mode phase: '*Get Ready*' -> '*Ramp*' -> '*Training*' -> '*Rest*'.
    /// Most of them happens automatically, except 'Ramp' state, which needs user interaction.
    /// </summary>
    public class GroinBarTrainingContext : GroinBarTestContext, IContext
    {
        /// <summary>
        /// The dispatcher timer update time
        /// </summary>
        public static readonly TimeSpan DispatcherTimerUpdateTime = TimeSpan.FromMilliseconds(250);

        /// <summary>
        /// The athlete context service
        /// </summary>
        private readonly AthleteContext athleteContext;

        /// <summary>
        /// The dispatcher timer
        /// for Countdown
        /// </summary>
        private readonly DispatcherTimer dispatcherTimer;

        /// <summary>
        /// The event aggregator service
        /// </summary>
        private readonly IEventAggregator eventAggregator;

        /// <summary>
        /// The groin bar service
        /// </summary>
        private readonly IGroinBarService groinBarService;

        /// <summary>
        /// The groin bar API service
        /// </summary>
        private readonly IGroinBarApiService groinBarApiService;

        /// <summary>
        /// The stop watch
        /// for Actual timer
        /// </summary>
        private readonly Stopwatch stopWatch;

        /// <summary>
        /// The storage service
        /// </summary>
        private readonly IStorageService storageService;

        /// <summary>
        /// The USB device service
        /// </summary>
        private readonly IUSBDeviceService usbDeviceService;

        /// <summary>
        /// The training data uploader service.
        /// </summary>
        private readonly ITrainingDataUploaderService trainingDataUploaderService;

        /// <summary>
        /// The count down time span.
        /// </summary>
        private TimeSpan countDownTimeSpan;

        /// <summary>
        /// The count down time span.
        /// </summary>
        private TimeSpan countDownTimeSpanInitial;

        /// <summary>
        /// The current exercise item index.
        /// </summary>
        private int currentExerciseItemIndex;

        /// <summary>
        /// The current exercise item valid state.
        /// </summary>
        private bool isCurrentExerciseItemValid;

        /// <summary>
        /// Whether any exercise item is in valid state.
        /// </summary>
        private bool isAnyExerciseItemValid;

        /// <summary>
        /// Whether training mode or not.
        /// </summary>
        private bool isTrainingMode;

        /// <summary>
        /// The selected training program object.
        /// </summary>
        private TrainingProgram selectedTrainingProgram;

        /// <summary>
        /// The prep time in seconds.
        /// </summary>
        private int prepTimeInSeconds;

        /// <summary>
        /// The time progress completion state. Ranges from 0.0 to 100.0
        /// </summary>
        private double timeProgress;

        /// <summary>
        /// The time progress modifier.
        /// </summary>
        private double timeProgressModifier;

        /// <summary>
        /// The timestamp when <see cref="dispatcherTimer"/> starts.
        /// </summary>
        private DateTime timeStamp;

        /// <summary>
        /// The training message.
        /// </summary>
        private string trainingMessage;

        /// <summary>
        /// The current training state.
        /// </summary>
        private TrainingState currentTrainingState;

        /// <summary>
        /// Whether record the force trace or not.
        /// </summary>
        private bool recordForceTrace;

        /// <summary>
        /// Whether show force trace to charts or not.
        /// </summary>
        private bool showForceTraceToCharts;

        /// <summary>
        /// The zoom bound rate.
        /// </summary>
        private double? zoomBoundRate;

        /// <summary>
        /// Initializes a new instance of the <see cref="GroinBarTrainingContext"/> class.
        /// </summary>
        /// <param name="athleteContext">The athlete context.</param>
        /// <param name="groinBarTestHistoryContext">The groin bar test history context.</param>
        /// <param name="dataUploaderService">The data uploader service.</param>
        /// <param name="trainingDataUploaderService">The training data uploader service.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="groinBarApiService">The groin bar API service.</param>
        /// <param name="groinBarService">The groin bar service.</param>
        /// <param name="groinBarExerciseConfigService">The groin bar exercise configuration service.</param>
        /// <param name="storageService">The storage service.</param>
        /// <param name="usbDeviceService">The USB device service.</param>
        public GroinBarTrainingContext(
            AthleteContext athleteContext,
            GroinBarTestHistoryContext groinBarTestHistoryContext,
            IDataUploaderService dataUploaderService,
            ITrainingDataUploaderService trainingDataUploaderService,
            IEventAggregator eventAggregator,
            IGroinBarApiService groinBarApiService,
            IGroinBarService groinBarService,
            IGroinBarExerciseConfigService groinBarExerciseConfigService,
            IStorageService storageService,
            IUSBDeviceService usbDeviceService)
            : base(athleteContext, groinBarTestHistoryContext, dataUploaderService, eventAggregator, groinBarApiService, groinBarService, groinBarExerciseConfigService, storageService, usbDeviceService)
        {
            this.athleteContext = athleteContext;
            this.eventAggregator = eventAggregator;
            this.groinBarService = groinBarService;
            this.groinBarApiService = groinBarApiService;
            this.storageService = storageService;
            this.usbDeviceService = usbDeviceService;
            this.trainingDataUploaderService = trainingDataUploaderService;

            this.TrainingPrograms = new ObservableCollection<TrainingProgram>();
            // Any add or remove re-raises all the derived list and item properties.
            this.TrainingPrograms.CollectionChanged += this.TrainingPrograms_CollectionChanged;

            // initialize timer
            this.countDownTimeSpan = TimeSpan.Zero;
            this.countDownTimeSpanInitial = TimeSpan.Zero;

            // Without an explicit dispatcher, a DispatcherTimer uses the creating thread's
            // dispatcher. It must therefore be created on the UI thread, where its ticks are
            // raised.
            this.dispatcherTimer = new DispatcherTimer
            {
                Interval = DispatcherTimerUpdateTime,
            };

            this.stopWatch = new Stopwatch();

            this.dispatcherTimer.Tick += this.DispatcherTimer_Tick;

            // subscribe
            this.eventAggregator.GetEvent<TeamSelectedEvent>()
                .Subscribe(this.TeamSelected_EventHandler);

            this.eventAggregator.GetEvent<RefreshEvent>()
                .Subscribe(this.Refresh_EventHandler);

            this.eventAggregator.GetEvent<DeviceErrorEvent>()
                .Subscribe(this.DeviceError_EventHandler);

            this.eventAggregator.GetEvent<LogoutEvent>()
                .Subscribe(this.LogoutEventHandler);

            this.eventAggregator.GetEvent<TrainingProgramUploadedEvent>()
                .Subscribe(this.TrainingProgramUploadedEventHandler);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="GroinBarTrainingContext"/> class.
        /// </summary>
        ~GroinBarTrainingContext()
        {
            // unsubscribe
            this.dispatcherTimer.Tick -= this.DispatcherTimer_Tick;

            // Prism's default subscriptions hold weak references, so they do not keep this
            // instance alive until the finalizer runs.
            this.eventAggregator.GetEvent<TeamSelectedEvent>()
                .Unsubscribe(this.TeamSelected_EventHandler);

            this.eventAggregator.GetEvent<RefreshEvent>()
                .Unsubscribe(this.Refresh_EventHandler);

            this.eventAggregator.GetEvent<DeviceErrorEvent>()
                .Unsubscribe(this.DeviceError_EventHandler);

            this.eventAggregator.GetEvent<LogoutEvent>()
                .Unsubscribe(this.LogoutEventHandler);

            this.eventAggregator.GetEvent<TrainingProgramUploadedEvent>()
                .Unsubscribe(this.TrainingProgramUploadedEventHandler);
        }

        /// <summary>
        /// Gets the count down time span.
        /// </summary>
        /// <value>
        /// The count down time span.
        /// </value>
        public TimeSpan CountDownTimeSpan
        {
            get
            {
                return this.countDownTimeSpan;
            }

            set
            {
                this.SetProperty(ref this.countDownTimeSpan, value);

                // Only a value of exactly 5 000 ms recomputes TimeProgress from the modifier. With
                // a modifier of 0.01 (a 10 s total) this gives 100 - 5 000 × 0.01 = 50. Any other
                // value leaves TimeProgress to the caller or the tick.
                if (value.TotalMilliseconds == TimeSpan.FromSeconds(5.0).TotalMilliseconds)
                {
                    Log.Debug($"{nameof(this.CountDownTimeSpan)} Setter: TimeProgressWas[{this.TimeProgress}], " + $"Decrement={value.TotalMilliseconds}ms, TimeprogressModifier[{this.timeProgressModifier}], newTimeProgress[{100 - value.TotalMilliseconds * this.timeProgressModifier}]");
                    this.TimeProgress = 100 - value.TotalMilliseconds * this.timeProgressModifier;
                }
            }
        }

        /// <summary>
        /// Gets the current exercise item.
        /// </summary>
        /// <value>
        /// The current exercise item.
        /// </value>
        public ExerciseItem CurrentExerciseItem
        {
            get
            {
                // Null when the index is outside the list.
                return this.ExerciseItems?.ElementAtOrDefault(this.CurrentExerciseItemIndex);
            }
        }

        /// <summary>
        /// Gets or sets the index of the current exercise item.
        /// </summary>
        /// <value>
        /// The index of the current exercise item.
        /// </value>
        public int CurrentExerciseItemIndex
        {
            get
            {
                return this.currentExerciseItemIndex;
            }

            set
            {
                // Negative indexes clamp to 0 only when there are items. There is no upper clamp:
                // an index past the end makes CurrentExerciseItem and NextExerciseItem null.
                if (value < 0 && this.ExerciseItems.Count > 0)
                {
                    value = 0;
                }

                this.SetProperty(ref this.currentExerciseItemIndex, value);
                // Validity is recomputed before the change notifications, so bindings see the
                // flags for the new index.
                this.UpdateExerciseItemValid();

                this.RaisePropertyChanged(nameof(this.CurrentExerciseItem));
                this.RaisePropertyChanged(nameof(this.NextExerciseItem));
                Log.Debug($"{nameof(this.CurrentExerciseItemIndex)} is {this.CurrentExerciseItemIndex}");

                // Button state is re-evaluated on every assignment, even when the index did not
                // change.
                this.eventAggregator?.GetEvent<TestButtonsCanExecuteChangedEvent>().Publish();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="CurrentExerciseItem"/> is ready to start.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the <see cref="CurrentExerciseItem" /> is ready to start; otherwise, <c>false</c>.
        /// </value>
        public bool IsCurrentExerciseItemValid
        {
            get
            {
                return this.isCurrentExerciseItemValid;
            }

            private set
            {
                this.SetProperty(ref this.isCurrentExerciseItemValid, value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has valid exercise item to start.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has valid exercise item to start; otherwise, <c>false</c>.
        /// </value>
        public bool IsAnyExerciseItemValid
        {
            get
            {
                return this.isAnyExerciseItemValid;
            }

            private set
            {
                this.SetProperty(ref this.isAnyExerciseItemValid, value);
            }
        }

        /// <summary>
        /// Gets the current training state.
        /// </summary>
        /// <value>
        /// The current training state.
        /// </value>
        public TrainingState CurrentTrainingState
        {
            get
            {
                return this.currentTrainingState;
            }

            set
            {
                var oldValue = this.currentTrainingState;
                // Logs only real transitions; assigning the current state again is silent.
                if (this.SetProperty(ref this.currentTrainingState, value))
                {
                    Log.Information($"{nameof(this.CurrentTrainingState)}: Proceed from {oldValue} to {value}");
                }
            }
        }

        /// <summary>
        /// Gets or sets the exercise items.
        /// </summary>
        /// <value>
        /// The exercise items.
        /// </value>
        public ObservableCollection<ExerciseItem> ExerciseItems
        {
            get
            {
                // With no program selected, each read returns a new empty collection, so changes
                // made to it are lost.
                return this.selectedTrainingProgram?.Exercises ?? new ObservableCollection<ExerciseItem>();
            }

            set
            {
                // Without a selected program the setter does nothing.
                if (this.selectedTrainingProgram != null)
                {
                    if (value == null)
                    {
                        this.selectedTrainingProgram.Exercises.CollectionChanged -= this.Exercises_CollectionChanged;
                    }

                    this.selectedTrainingProgram.Exercises = value;

                    if (value != null)
                    {
                        this.selectedTrainingProgram.Exercises.CollectionChanged += this.Exercises_CollectionChanged;
                    }

                    this.RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets the training programs.
        /// </summary>
        /// <value>
        /// The training programs.
        /// </value>
        public ObservableCollection<TrainingProgram> TrainingPrograms { get; }

        /// <summary>
        /// Gets the <see cref="TrainingPrograms"/> flattened.
        /// Contains <see cref="TodayTrainingPrograms"/> + <see cref="TrainingPrograms"/>
        /// </summary>
        /// <value>
        /// The training programs flattened.
        /// </value>
        public ObservableCollection<TrainingProgram> FlattenedTrainingPrograms
        {
            get
            {
                var list = new List<TrainingProgram>();

                // Today's programs come first, then the full list, each sorted by name. A program
                // dated today therefore appears twice, once as a copy grouped as "Today".
                if (this.TodayTrainingPrograms?.Any() == true)
                {
                    list.AddRange(this.TodayTrainingPrograms.OrderBy(t => t.Name));
                }

                if (this.TrainingPrograms?.Any() == true)
                {
                    list.AddRange(this.TrainingPrograms.OrderBy(t => t.Name));
                }

                // The filter applies only when IsBarFrameAttached is explicitly false; null counts
                // as attached. Without the frame, only programs whose exercises all use the Dyno
                // joint remain. A program with a null or empty exercise list is kept.
                if (!(this.IsBarFrameAttached ?? true))
                {
                    return new ObservableCollection<TrainingProgram>(list.Where(p => p?.Exercises?.All(e => e.Joint == Joint.Dyno) ?? true));
                }

                // A new collection is built on every read.
                return new ObservableCollection<TrainingProgram>(list);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is training mode.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is training mode; otherwise, <c>false</c>.
        /// </value>
        public bool IsTrainingMode
        {
            get
            {
                return this.isTrainingMode;
            }

            set
            {
                // The callback runs only when the value changes. Entering training mode clears the
                // test type selection. Leaving it deselects the program, which also resets the
                // index and the run.
                this.SetProperty(ref this.isTrainingMode, value, async () =>
                {
                    if (value)
                    {
                        this.SetFlattenedTestType(null);
                    }
                    else
                    {
                        await this.SetSelectedTrainingProgramAsync(null);
                    }
                });
            }
        }

        /// <summary>
        /// Gets the next exercise item.
        /// </summary>
        /// <value>
        /// The next exercise item.
        /// </value>
        public ExerciseItem NextExerciseItem
        {
            get
            {
                // Null on the last item.
                return this.ExerciseItems?.ElementAtOrDefault(this.CurrentExerciseItemIndex + 1);
            }
        }

        /// <summary>
        /// Gets or sets the prep time in seconds.
        /// </summary>
        /// <value>
        /// The prep time in seconds.
        /// </value>
        public int PrepTimeInSeconds
        {
            get
            {
                return this.prepTimeInSeconds;
            }

            set
            {
                // Zero or negative values are ignored and the last value is kept. Accepted changes
                // are persisted under the property name.
                if (value > 0)
                {
                    this.SetProperty(ref this.prepTimeInSeconds, value, () =>
                    {
                        this.storageService.SetSettings(nameof(this.PrepTimeInSeconds), value);
                    });
                }
            }
        }

        /// <summary>
        /// Gets the selected training program.
        /// </summary>
        /// <value>
        /// The selected training program.
        /// </value>
        public TrainingProgram SelectedTrainingProgram
        {
            get
            {
                return this.selectedTrainingProgram;
            }

            private set
            {
                this.SetProperty(ref this.selectedTrainingProgram, value);
            }
        }

        /// <summary>
        /// Gets the time progress.
        /// </summary>
        /// <value>
        /// The time progress.
        /// </value>
        public double TimeProgress
        {
            get
            {
                return this.timeProgress;
            }

            set
            {
                this.SetProperty(ref this.timeProgress, value);
            }
        }

        /// <summary>
        /// Gets the today's training programs.
        /// </summary>
        /// <value>
        /// The today training programs.
        /// </value>
        public ObservableCollection<TrainingProgram> TodayTrainingPrograms
        {
            get
            {
                if (this.TrainingPrograms != null)
                {
                    // Dates are compared in local time against today's local date. Each match
                    // becomes a separate TrainingProgram object built from the original.
                    return new ObservableCollection<TrainingProgram>(
                        this.TrainingPrograms.Where(e =>
                            e.DateTimes.Any(d => d.ToLocalTime().Date == DateTimeOffset.Now.Date))
                            .Select(e => new TrainingProgram(e) { GroupName = "Today" }));
                }

                return new ObservableCollection<TrainingProgram>();
            }
        }

        /// <summary>
        /// Gets or sets whether record the force trace or not.
        /// </summary>
        /// <value>
        /// The record force trace.
        /// </value>
        public bool RecordForceTrace
        {
            get
            {
                return this.recordForceTrace;
            }

            set
            {
                this.SetProperty(ref this.recordForceTrace, value);
            }
        }

        /// <summary>
        /// Gets or sets whether show force trace to charts or not.
        /// </summary>
        /// <value>
        /// The show force trace to charts.
        /// </value>
        public bool ShowForceTraceToCharts
        {
            get
            {
                return this.showForceTraceToCharts;
            }

            set
            {
                this.SetProperty(ref this.showForceTraceToCharts, value);
            }
        }

        /// <summary>
        /// Gets the training message.
        /// </summary>
        /// <value>
        /// The training message.
        /// </value>
        public string TrainingMessage
        {
            get
            {
                return this.trainingMessage;
            }

            set
            {
                this.SetProperty(ref this.trainingMessage, value);
            }
        }

        /// <summary>
        /// Gets the zoom bound rate.
        /// </summary>
        /// <value>
        /// The zoom bound rate.
        /// </value>
        public double? ZoomBoundRate
        {
            get
            {
                return this.zoomBoundRate;
            }

            set
            {
                if (this.SetProperty(ref this.zoomBoundRate, value))
                {
                    // Persisted as a string; null is stored as null and restores as null in
                    // InitializeAsync.
                    this.storageService.SetSettings(nameof(this.ZoomBoundRate), value?.ToString());
                }
            }
        }

        /// <summary>
        /// Sets the selected training program asynchronous.
        /// </summary>
        /// <param name="selectedTrainingProgram">The selected training program.</param>
        /// <returns></returns>
        public async Task SetSelectedTrainingProgramAsync(TrainingProgram selectedTrainingProgram)
        {
            // Selecting the already-selected program changes nothing, so its progress and targets
            // are kept.
            if (Equals(this.SelectedTrainingProgram, selectedTrainingProgram))
            {
                return;
            }

            this.SelectedTrainingProgram = selectedTrainingProgram;
            this.RaisePropertyChanged(nameof(this.ExerciseItems));

            // The program is assigned first so that Clear reinitializes the new program's
            // exercises. The index is reset here because the parameterless Clear keeps it.
            this.CurrentExerciseItemIndex = 0;

            this.Clear();
            this.eventAggregator.GetEvent<TestTypeSelectedEvent>().Publish(this.SelectedTrainingProgram?.Name);

            // Targets are fetched after Clear so the validity flags reflect the new program.
            await this.UpdateTargetsAsync();
        }

        /// <summary>
        /// Adds a training program asynchronous.
        /// </summary>
        /// <param name="toAdd">To add.</param>
        /// <returns>Task</returns>
        public async Task AddTrainingProgramAsync(TrainingProgram toAdd)
        {
            // do not prevent adding same name as not necessarily guarantee that the updated program is the same.
            if (toAdd != null)
            {
                // A program with the same Id is replaced rather than duplicated; names are not
                // compared.
                var found = this.TrainingPrograms.FirstOrDefault(x => x.Id == toAdd.Id);
                if (found != null)
                {
                    this.TrainingPrograms.Remove(found);
                }

                toAdd.EnsureExerciseConfig(this.ExerciseConfigFinder);

                toAdd.SetModified();
                // The program joins the local list before the upload call, so it is listed
                // whatever the upload's outcome.
                this.TrainingPrograms.Add(toAdd);

                await this.groinBarService.UploadTrainingProgramAsync(this.athleteContext.SelectedTeamRegion, toAdd, queueOffline: true);
            }

            // A null argument still refreshes the list and deselects the current program.
            this.RaisePropertyChanged(nameof(this.FlattenedTrainingPrograms));
            await this.SetSelectedTrainingProgramAsync(toAdd);
        }

        /// <summary>
        /// Deletes the training program asynchronous.
        /// </summary>
        /// <param name="toRemove">To remove.</param>
        /// <returns>Task.</returns>
        public async Task RemoveTrainingProgramAsync(TrainingProgram toRemove)
        {
            if (toRemove != null && this.TrainingPrograms.Any(x => x.Id == toRemove.Id))
            {
                var found = this.TrainingPrograms.FirstOrDefault(x => x.Id == toRemove.Id);
                // The program is removed locally before the server delete is requested.
                this.TrainingPrograms.Remove(found);
                await this.groinBarService.DeleteTrainingProgramAsync(this.athleteContext.SelectedTeamRegion, toRemove.Id);
            }

            this.RaisePropertyChanged(nameof(this.FlattenedTrainingPrograms));
            // The selection is always cleared, even when nothing matched.
            await this.SetSelectedTrainingProgramAsync(null);
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public override void Clear()
        {
            this.Clear(false);
        }

        /// <summary>
        /// Clears the specified reset exercise item index.
        /// </summary>
        /// <param name="resetExerciseItemIndex">if set to <c>true</c> [reset exercise item index].</param>
        public void Clear(bool resetExerciseItemIndex)
        {
            // Base state is cleared first, then the training-specific state.
            base.Clear();

            // initialize
            this.InitializeExercise(resetExerciseItemIndex);

            // reset timer
            this.CountDownTimeSpan = TimeSpan.Zero;
            // CountDownTimeSpan is reset through its property for change notification; the
            // snapshot is reset through the field.
            this.countDownTimeSpanInitial = TimeSpan.Zero;

            this.TimeProgress = 0;
            this.timeProgressModifier = 0;
            this.stopWatch?.Stop();
            this.stopWatch?.Reset();
            this.dispatcherTimer?.Stop();

            this.HasTestRun = false;

            this.CurrentTrainingState = TrainingState.None;

            // Validity is recomputed after the reset, because targets and items may have changed.
            this.UpdateExerciseItemValid();
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <returns>
        /// Task
        /// </returns>
        public override async Task InitializeAsync()
        {
            // Defaults to 10 s when nothing is stored. A stored value of zero or less is rejected
            // by the setter, which leaves the previous value (0 on first load).
            this.PrepTimeInSeconds = await this.storageService.RetrieveSettingAsync<int>(nameof(this.PrepTimeInSeconds), 10);
            this.ZoomBoundRate = await this.storageService.RetrieveSettingAsync<double?>(nameof(this.ZoomBoundRate));

            // Training programs are loaded before the base initialization runs.
            await this.LoadExercises();
            await base.InitializeAsync();
        }

        /// <summary>
        /// Initializes the exercise.
        /// </summary>
        /// <param name="resetExerciseItemIndex">if set to <c>true</c> [reset exercise item index].</param>
        public void InitializeExercise(bool resetExerciseItemIndex = false)
        {
            // Outside training mode, or with no program, nothing is reinitialized.
            if (!this.IsTrainingMode || this.SelectedTrainingProgram == null)
            {
                return;
            }

            this.SelectedTrainingProgram.InitializeExercise(this.Frequency);

            if (resetExerciseItemIndex)
            {
                this.CurrentExerciseItemIndex = 0;
                this.CurrentTrainingState = TrainingState.None;
            }
        }

        /// <summary>
        /// Loads the exercises asynchronous.
        /// </summary>
        /// <returns>Task</returns>
        public async Task LoadExercises(bool forceDownload = false)
        {
            // The list is cleared first, so an invalid team or an empty result leaves it empty.
            if (this.TrainingPrograms.Count > 0)
            {
                this.TrainingPrograms.Clear();
            }

            List<TrainingProgram> copied;
            var selectedTeamRegion = this.athleteContext.SelectedTeamRegion;

            if (!selectedTeamRegion.IsValid)
            {
                Log.Warning("{GroinBarTrainingContext}.{LoadExercises} No Team is selected", nameof(GroinBarTrainingContext), nameof(this.LoadExercises));
                return;
            }

            IList<TrainingProgram> exercisePrograms;
            // A forced load bypasses the cache and downloads.
            if (forceDownload)
            {
                exercisePrograms = await this.groinBarService.DownloadTrainingProgramsAsync(this.athleteContext.SelectedTeamRegion);
            }
            else
            {
                exercisePrograms = await this.groinBarService.RetrieveTrainingProgramsFromCache(this.athleteContext.SelectedTeamRegion);
            }

            copied = TrainingProgram.CreateNewCopy(exercisePrograms);

            // Only a non-empty result replaces the list.
            if (copied != null && copied.Any())
            {
                this.TrainingPrograms.Clear();
                this.TrainingPrograms.AddRange(copied);
            }
        }

        /// <summary>
        /// Pauses the exercise.
        /// </summary>
        public void PauseExercise()
        {
            if (!this.IsTrainingMode)
            {
                return;
            }

            // Stop keeps the stopwatch's elapsed time, and the state is not changed, so
            // StartExercise can resume from the same point.
            this.stopWatch.Stop();
            this.dispatcherTimer?.Stop();
        }

        /// <summary>
        /// Cancels the exercise.
        /// </summary>
        /// <param name="force">if set to <c>true</c> [force].</param>
        public void CancelExercise(bool force)
        {
            if (!this.IsTrainingMode)
            {
                return;
            }

            // A forced cancel drops all progress and moves the index back to 0.
            if (force)
            {
                this.Clear(true);
                return;
            }

            switch (this.CurrentTrainingState)
            {
                // ProgramStart resets everything. ProgramStartNext becomes StartClosed and keeps
                // the index, so StartExercise later returns to the same item. Every other state is
                // left running.
                case TrainingState.ProgramStart:
                    this.Clear(true);
                    break;

                case TrainingState.ProgramStartNext:
                    this.CurrentTrainingState = TrainingState.StartClosed;
                    break;
            }
        }

        /// <summary>
        /// Skips the exercise.
        /// </summary>
        public void SkipExercise()
        {
            if (!this.IsTrainingMode)
            {
                return;
            }

            switch (this.CurrentTrainingState)
            {
                case TrainingState.ProgramStart:
                case TrainingState.ProgramStartNext:
                    {
                        // Skipping the last item finishes the program immediately.
                        if (this.CurrentExerciseItemIndex + 1 >= this.ExerciseItems.Count)
                        {
                            this.CurrentTrainingState = TrainingState.Finished;
                            this.CountDownTimeSpan = TimeSpan.Zero;
                            this.TimeProgress = 100;
                            this.ShowForceTraceToCharts = false;
                            this.IsTestFinished = true;
                        }
                        else
                        {
                            // The state passes through Skip before settling on ProgramStartNext,
                            // so state-change observers see both transitions.
                            this.CurrentTrainingState = TrainingState.Skip;
                            this.CurrentExerciseItemIndex++;

                            this.LiveMaxAbduction = new ForceSet();
                            this.LiveMaxAdduction = new ForceSet();

                            this.CurrentTrainingState = TrainingState.ProgramStartNext;
                        }

                        break;
                    }

                default:
                    return;
            }

            // Keeps the tick's reference duration in step with the countdown left by the skip.
            this.countDownTimeSpanInitial = this.countDownTimeSpan;
        }

        /// <summary>
        /// Starts the exercise.
        /// </summary>
        public async Task<bool> StartExercise()
        {
            if (!this.IsTrainingMode)
            {
                return false;
            }

            if (this.CurrentExerciseItem == null)
            {
                return false;
            }

            // States with no case below (ProgramStart, ProgramStartNext, GetReady, RestRep,
            // RestSet) fall through and start the timers. In ProgramStart and ProgramStartNext the
            // stored countdown is zero, so the first tick, about 250 ms later, moves on to
            // GetReady.
            switch (this.CurrentTrainingState)
            {
                // From None this only refreshes the targets and enters ProgramStart. It returns
                // false without starting the timers, so a second call is needed to begin.
                case TrainingState.None:
                    {
                        await this.UpdateTargetsAsync();
                        this.CurrentTrainingState = TrainingState.ProgramStart;
                        this.ShowForceTraceToCharts = false;
                        this.RecordForceTrace = false;
                        Log.Information($"{nameof(this.StartExercise)}: Proceeds from [{TrainingState.None}] to [{TrainingState.ProgramStart}].");
                        return false;
                    }

                case TrainingState.StartClosed:
                case TrainingState.Skip:
                    {
                        // After a cancel or skip, only the first item returns to ProgramStart; any
                        // later item returns to ProgramStartNext.
                        this.CurrentTrainingState = this.CurrentExerciseItemIndex == 0 ? TrainingState.ProgramStart : TrainingState.ProgramStartNext;

                        this.ShowForceTraceToCharts = false;
                        this.RecordForceTrace = false;
                        return false;
                    }

                case TrainingState.Finished:
                    {
                        Log.Information($"{nameof(this.StartExercise)}: Already in [{TrainingState.Finished}] state.");
                        return false;
                    }

                // Ramp waits for user interaction: the chart is shown but nothing is recorded and
                // the timer is not started. It still returns true.
                case TrainingState.Ramp:
                    {
                        this.ShowForceTraceToCharts = true;
                        this.RecordForceTrace = false;
                        Log.Information($"{nameof(this.StartExercise)}: In [{TrainingState.Ramp}] state. Does not start timer.");
                        return true;
                    }

                // Resuming uses Start rather than Restart, so the stopwatch continues from its
                // elapsed time at the pause and the countdown picks up where it stopped.
                case TrainingState.Training:
                    {
                        this.ShowForceTraceToCharts = true;
                        this.RecordForceTrace = true;
                        Log.Information($"{nameof(this.StartExercise)}: In [{TrainingState.Training}] state. Resume timer.");
                        break;
                    }
            }

            // start
            this.dispatcherTimer?.Start();
            this.stopWatch.Start();
            this.timeStamp = DateTime.Now;
            return true;
        }

        /// <summary>
        /// Proceeds to next exercise.
        /// </summary>
        public void ProceedToNextExercise(bool skipTraining = false)
        {
            // stop
            this.dispatcherTimer.Stop();
            // Both clocks are stopped before every transition; only non-aborting states restart
            // them below. Per repetition the order is GetReady (or RestRep), Ramp, Training, then
            // RestRep, RestSet or Finished.
            this.stopWatch.Stop();

            // update Training state
            switch (this.CurrentTrainingState)
            {
                case TrainingState.None:
                    {
                        this.CurrentTrainingState = TrainingState.ProgramStart;
                        break;
                    }

                case TrainingState.ProgramStart:
                case TrainingState.ProgramStartNext:
                    {
                        this.CurrentTrainingState = TrainingState.GetReady;
                        break;
                    }

                case TrainingState.Skip:
                    {
                        this.CurrentTrainingState = TrainingState.ProgramStartNext;
                        break;
                    }

                case TrainingState.GetReady:
                // RestRep leads straight back to Ramp, so only the first repetition of an item
                // goes through GetReady.
                case TrainingState.RestRep:
                    {
                        this.CurrentTrainingState = TrainingState.Ramp;
                        break;
                    }

                case TrainingState.Ramp:
                    {
                        this.CurrentTrainingState = TrainingState.Training;
                        break;
                    }

                case TrainingState.RestSet:
                    {
                        // A finished rest between sets moves to the next item. The live max force
                        // sets are replaced so the new item does not start with the previous
                        // item's maxima.
                        this.CurrentExerciseItemIndex++;

                        this.LiveMaxAbduction = new ForceSet();
                        this.LiveMaxAdduction = new ForceSet();

                        this.CurrentTrainingState = TrainingState.ProgramStartNext;
                        break;
                    }

                case TrainingState.Training:
                    {
                        // While the repetition has not collected all its data, the timers stay
                        // stopped (they were stopped at the top). The method returns before
                        // RecordForceTrace is cleared, so recording continues until the
                        // repetition's completion event calls back in. Passing skipTraining as
                        // true ends the repetition at once.
                        if (!skipTraining && !this.CurrentExerciseItem.ExerciseProgress.CurrentRepetitionProgress.IsDone)
                        {
                            // add event and it will be executed on completion of RepetitionProgress
                            this.CurrentExerciseItem.ExerciseProgress.CurrentRepetitionProgress.OnCompletedRepetition += this.OnCompletedRepetition_Handler;

                            // extend training
                            Log.Information("Extended the training time to receive a little bit more data to match expected data count.");
                            return;
                        }
                        else
                        {
                            // end of training
                            this.CurrentExerciseItem.ExerciseProgress.RepetitionIndex++;

                            // An item whose repetitions are all done ends the program if it was
                            // the last item. Otherwise it rests for RestAfterSet before the next
                            // item.
                            if (this.CurrentExerciseItem.IsRepDone)
                            {
                                if (this.CurrentExerciseItemIndex + 1 >= this.ExerciseItems.Count)
                                {
                                    this.CurrentTrainingState = TrainingState.Finished;
                                }
                                else
                                {
                                    this.CurrentTrainingState = TrainingState.RestSet;
                                }
                            }
                            else
                            {
                                this.CurrentTrainingState = TrainingState.RestRep;
                            }
                        }

                        break;
                    }
            }

            // Recording stops for every state reached here; only Training turns it back on below.
            this.RecordForceTrace = false;

            // abort if it's at Finished state or skipped state
            var isAbort = false;
            // Aborting states leave both clocks stopped and wait for an explicit call. All other
            // states restart the clocks with their new countdown.
            switch (this.CurrentTrainingState)
            {
                case TrainingState.ProgramStart:
                case TrainingState.ProgramStartNext:
                case TrainingState.StartClosed:
                    this.TimeProgress = 0;
                    this.CountDownTimeSpan = TimeSpan.Zero;
                    this.ShowForceTraceToCharts = false;
                    isAbort = true;
                    break;

                case TrainingState.GetReady:
                    this.CountDownTimeSpan = TimeSpan.FromSeconds(this.PrepTimeInSeconds);
                    // TimeProgress is assigned after CountDownTimeSpan because the
                    // CountDownTimeSpan setter can rewrite TimeProgress. At that point
                    // timeProgressModifier still holds the previous state's value.
                    this.TimeProgress = 0;
                    // The modifier is progress percent per millisecond of the state's duration. A
                    // 10 s prep gives 100 / 10 000 = 0.01. A zero duration yields 0 instead of
                    // dividing by zero.
                    this.timeProgressModifier = this.CountDownTimeSpan.TotalMilliseconds == 0 ? 0d : 100.0 / this.CountDownTimeSpan.TotalMilliseconds;
                    this.ShowForceTraceToCharts = false;
                    break;

                case TrainingState.Ramp:
                    // Entering Ramp loads the contraction time but aborts, so the timer stays
                    // stopped and none of the countdown is used up. Training sets no countdown of
                    // its own, so it runs for this same ContractionTime. Example: a 6 s
                    // contraction shows 6 s throughout Ramp, then counts those 6 s down in
                    // Training.
                    this.CountDownTimeSpan = this.CurrentExerciseItem.ContractionTime;
                    this.TimeProgress = 0;
                    this.timeProgressModifier = this.CountDownTimeSpan.TotalMilliseconds == 0 ? 0d : 100.0 / this.CountDownTimeSpan.TotalMilliseconds;
                    this.ShowForceTraceToCharts = true;
                    isAbort = true;
                    break;

                // Training keeps the countdown loaded on entry to Ramp, since the timer never ran
                // during Ramp.
                case TrainingState.Training:
                    this.RecordForceTrace = true;
                    this.ShowForceTraceToCharts = true;

                    break;

                case TrainingState.RestRep:
                    this.CountDownTimeSpan = this.CurrentExerciseItem.RestTime;
                    this.TimeProgress = 0;
                    this.timeProgressModifier = this.CountDownTimeSpan.TotalMilliseconds == 0 ? 0d : 100.0 / this.CountDownTimeSpan.TotalMilliseconds;
                    this.ShowForceTraceToCharts = false;
                    break;

                case TrainingState.RestSet:
                    this.CountDownTimeSpan = this.CurrentExerciseItem.RestAfterSet;
                    this.TimeProgress = 0;
                    this.timeProgressModifier = this.CountDownTimeSpan.TotalMilliseconds == 0 ? 0d : 100.0 / this.CountDownTimeSpan.TotalMilliseconds;
                    this.ShowForceTraceToCharts = false;
                    break;

                case TrainingState.None:
                    this.CountDownTimeSpan = TimeSpan.Zero;
                    this.TimeProgress = 100;
                    this.ShowForceTraceToCharts = false;
                    isAbort = true;
                    break;

                case TrainingState.Finished:
                    this.CountDownTimeSpan = TimeSpan.Zero;
                    this.TimeProgress = 100;
                    this.ShowForceTraceToCharts = false;
                    this.IsTestFinished = true;
                    isAbort = true;
                    break;
            }

            // Every tick measures against this snapshot, so it must be taken after the switch
            // above has set the new countdown.
            this.countDownTimeSpanInitial = this.countDownTimeSpan;
            Log.Debug($"{nameof(this.ProceedToNextExercise)}: countdown[{this.CountDownTimeSpan}], countdownInitial[{this.countDownTimeSpanInitial}], Timeprogress[{this.TimeProgress}], timeProgressModifier[{this.timeProgressModifier}]");

            if (isAbort)
            {
                this.stopWatch.Stop();
                this.dispatcherTimer.Stop();
            }
            else
            {
                // Restart zeroes the stopwatch and timeStamp is reset with it, so both clocks
                // measure the new state from the same point.
                this.dispatcherTimer.Start();
                this.stopWatch.Restart();
                this.timeStamp = DateTime.Now;
            }
        }

        /// <summary>
        /// Uploads the training data.
        /// </summary>
        /// <returns>Whether upload process has started or not.</returns>
        public async Task<bool> UploadTrainingData()
        {
            var sessionSummary = this.GenerateTrainingSessionSummary();
            var repetitionForceTrace = this.GenerateTrainingSessionRepetitionForceTrace();

            // Returns the queue result; the program, team and athlete ids come from the current
            // selection.
            return await this.trainingDataUploaderService.QueueAsync(
                sessionSummary,
                repetitionForceTrace,
                this.athleteContext.SelectedTeamId,
                this.athleteContext.SelectedAthlete.Id,
                this.SelectedTrainingProgram.Id);
        }

        /// <summary>
        /// Override this method to handle <see cref="GroinBarTrainingContext.IsBarFrameAttached"/> change.
        /// </summary>
        protected override void IsBarFrameAttachedChangedHandler()
        {
            base.IsBarFrameAttachedChangedHandler();
            this.RaisePropertyChanged(nameof(this.FlattenedTrainingPrograms));
        }

        /// <summary>
        /// Generates the training session repetition force trace.
        /// </summary>
        /// <returns>TrainingSessionRepetitionForceTrace</returns>
        private IEnumerable<TrainingSessionRepetitionForceTrace> GenerateTrainingSessionRepetitionForceTrace()
        {
            // Returns null when the program has no exercises.
            if (!(this.SelectedTrainingProgram?.Exercises?.Any() == true))
            {
                Log.Warning($"{nameof(this.GenerateTrainingSessionRepetitionForceTrace)}: Empty {nameof(this.SelectedTrainingProgram.Exercises)}.");
                return null;
            }

            var device = this.usbDeviceService?.SelectedDevice;

            var repetitionForceTraces = new List<TrainingSessionRepetitionForceTrace>();
            foreach (var exerciseItem in this.SelectedTrainingProgram.Exercises)
            {
                if (exerciseItem.ExerciseProgress != null)
                {
                    // Only repetitions with raw samples and a set timestamp are kept;
                    // DateTimeOffset.MinValue marks a repetition that never ran.
                    repetitionForceTraces.AddRange(exerciseItem.ExerciseProgress.RepetitionProgresses
                        .Where(r => r?.RawForceData?.Any() == true && r.DateTime != DateTimeOffset.MinValue)
                        .Select(r => new TrainingSessionRepetitionForceTrace
                        {
                            TeamId = this.athleteContext.SelectedTeamId,
                            AthleteId = this.athleteContext.SelectedAthlete.Id,
                            Device = device?.SelectDeviceFriendlyName ?? "ForceFrame",
                            SessionId = this.SelectedTrainingProgram.SessionId,
                            ExerciseId = exerciseItem.Id,
                            RepetitionDateUTC = r.DateTime.UtcDateTime,
                            RepetitionId = r.Id,
                            Forces = r.RawForceData,
                        }));
                }
            }

            return repetitionForceTraces;
        }

        /// <summary>
        /// Generates the training session summary.
        /// </summary>
        /// <returns>TrainingSessionSummary</returns>
        private TrainingSessionSummary GenerateTrainingSessionSummary()
        {
            if (!(this.SelectedTrainingProgram?.Exercises?.Any() == true))
            {
                Log.Warning($"{nameof(this.GenerateTrainingSessionRepetitionForceTrace)}: Empty {nameof(this.SelectedTrainingProgram.Exercises)}.");
                return null;
            }

            // if we present InstanceId, then we don't need to pass through the whole trainingProgram.
            var instanceId = this.SelectedTrainingProgram?.InstanceId;

            // When InstanceId is set, only that id is sent and TrainingProgram is left null.
            // Otherwise the whole program is embedded. SessionDateUTC is the time the summary is
            // built.
            var result = new TrainingSessionSummary
            {
                TeamId = this.athleteContext.SelectedTeamId,
                AthleteId = this.athleteContext.SelectedAthlete.Id,
                ProgramId = this.SelectedTrainingProgram.Id,
                SessionId = this.SelectedTrainingProgram.SessionId,
                SessionDateUTC = DateTimeOffset.Now.UtcDateTime,
                Exercises = new List<TrainingSessionExerciseSummary>(),
                ProgramInstanceId = instanceId,
                TrainingProgram = string.IsNullOrWhiteSpace(instanceId) ? this.SelectedTrainingProgram : null,
            };

            if (this.selectedTrainingProgram?.Exercises?.Any() == true)
            {
                foreach (var exerciseItem in this.SelectedTrainingProgram.Exercises)
                {
                    // Exercises that never started (progress DateTime is MinValue) are left out.
                    if (exerciseItem != null &&
                        (exerciseItem.ExerciseProgress.DateTime != DateTimeOffset.MinValue))
                    {
                        var exerciseSummary = new TrainingSessionExerciseSummary
                        {
                            Id = exerciseItem.ExerciseProgress.Id,
                            ExerciseId = exerciseItem.Id,
                            ExerciseDateUTC = exerciseItem.ExerciseProgress.DateTime.UtcDateTime,
                            Repetitions = new List<TrainingSessionRepetitionSummary>(),
                        };

                        // Repetition numbers start at 0 and advance only for kept repetitions.
                        // Example: reps 0 and 2 recorded and rep 1 empty are numbered 0 and 1.
                        int repetitionKey = 0;

                        if (exerciseItem.ExerciseProgress?.RepetitionProgresses?.Any() == true)
                        {
                            foreach (var repetitionProgress in exerciseItem.ExerciseProgress.RepetitionProgresses)
                            {
                                if (repetitionProgress?.RawForceData?.Any() == true && repetitionProgress.DateTime != DateTimeOffset.MinValue)
                                {
                                    // Per sample each side uses the larger of inner and outer
                                    // force; inner 120 with outer 80 gives 120. The threshold is
                                    // ImpulseThresholdFixed, or 25 when that is null, at the
                                    // current Frequency.
                                    var repetitionSummary = new TrainingSessionRepetitionSummary()
                                    {
                                        Id = repetitionProgress.Id,
                                        Repetition = repetitionKey,
                                        RepetitionDateUTC = repetitionProgress.DateTime.UtcDateTime,
                                        StabilityLeft = repetitionProgress.StabilityLeft,
                                        StabilityRight = repetitionProgress.StabilityRight,
                                        TimeInZoneLeft = repetitionProgress.TimeInZoneLeft,
                                        TimeInZoneRight = repetitionProgress.TimeInZoneRight,
                                        ImpulseLeft = repetitionProgress.RawForceData?.Select(f => Math.Max(f.InnerLeftForce, f.OuterLeftForce)).CalculateImpulse(this.ImpulseThresholdFixed ?? 25, isFixedThreshold: true, this.Frequency) ?? 0,
                                        ImpulseRight = repetitionProgress.RawForceData?.Select(f => Math.Max(f.InnerRightForce, f.OuterRightForce)).CalculateImpulse(this.ImpulseThresholdFixed ?? 25, isFixedThreshold: true, this.Frequency) ?? 0,
                                    };

                                    exerciseSummary.Repetitions.Add(repetitionSummary);
                                    repetitionKey++;
                                }
                            }
                        }

                        result.Exercises.Add(exerciseSummary);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Handles the <see cref="DispatcherTimer.Tick" /> event of the dispatcherTimer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Remaining time is the countdown snapshot taken when the state began, minus the
            // stopwatch's elapsed time. Example: 10 s initial and 2.5 s elapsed leave 7.5 s. The
            // result is clamped so it never goes below zero.
            var newCountDown = this.countDownTimeSpanInitial - this.stopWatch.Elapsed;
            this.CountDownTimeSpan = newCountDown > TimeSpan.Zero ? newCountDown : TimeSpan.Zero;

            var el1 = this.stopWatch.ElapsedMilliseconds;
            var el2 = (DateTime.Now - this.timeStamp).TotalMilliseconds;

            // Progress uses whichever of the stopwatch and wall-clock elapsed time is larger, so a
            // lagging clock cannot hold it back. After a pause and resume, the stopwatch keeps its
            // earlier elapsed time while timeStamp is reset to now, so the stopwatch value wins.
            var el = Math.Max(el1, el2);

            // Example: 2 500 ms elapsed of a 10 000 ms countdown gives 25.
            this.TimeProgress = 100 * (el / this.countDownTimeSpanInitial.TotalMilliseconds);
            Log.Debug($"{nameof(this.DispatcherTimer_Tick)}: El1[{el1}ms], El2[{el2}ms], El[{el}], CdInitial[{this.countDownTimeSpanInitial.TotalMilliseconds}], swtick[{this.stopWatch.ElapsedTicks}], cdtick[{this.countDownTimeSpanInitial.Ticks}], TimeProgress[{this.TimeProgress}]");

            // Only the tick that brings the countdown to zero advances the state machine.
            // ProceedToNextExercise then stops the timers or restarts them for the next state.
            if (this.CountDownTimeSpan > TimeSpan.Zero)
            {
                return;
            }

            this.ProceedToNextExercise();
        }

        /// <summary>
        /// Handles the CollectionChanged event of the Exercises collection.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void Exercises_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChangedToTrainingExercises();
        }

        /// <summary>
        /// Handles the CollectionChanged event of the TrainingPrograms collection.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void TrainingPrograms_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChangedToTrainingExercises();
        }

        /// <summary>
        /// Raises the property changed to training exercises.
        /// </summary>
        private void RaisePropertyChangedToTrainingExercises()
        {
            this.RaisePropertyChanged(nameof(this.TrainingPrograms));
            this.RaisePropertyChanged(nameof(this.TodayTrainingPrograms));
            this.RaisePropertyChanged(nameof(this.FlattenedTrainingPrograms));
            this.RaisePropertyChanged(nameof(this.SelectedTrainingProgram));
            this.RaisePropertyChanged(nameof(this.CurrentExerciseItemIndex));
            this.RaisePropertyChanged(nameof(this.CurrentExerciseItem));
            this.RaisePropertyChanged(nameof(this.NextExerciseItem));
        }

        /// <summary>
        /// Handles the RefreshEvent.
        /// </summary>
        private async void Refresh_EventHandler()
        {
            // The exercise config is refreshed before the programs, and both bypass the cache.
            await this.UpdateExerciseConfigFinderAsync(forceDownload: true);
            await this.LoadExercises(forceDownload: true);
        }

        /// <summary>
        /// Handles the <see cref="DeviceErrorEvent"/> event.
        /// </summary>
        private void DeviceError_EventHandler()
        {
            // allow values to be overrwritten
            this.IsSelectionEnabled = true;
            // Only the selection and running flags are reset here; the training timers and state
            // are left as they are.
            this.IsTestRunning = false;
        }

        /// <summary>
        /// Updates the current exercise item actual force goal asynchronous.
        /// </summary>
        /// <returns>Task.</returns>
        private async Task UpdateTargetsAsync()
        {
            if (this.ExerciseItems != null)
            {
                // Targets are fetched one exercise at a time; validity is updated once, after all
                // have been fetched.
                foreach (var exercise in this.ExerciseItems)
                {
                    await exercise.GetTargetsAsync(this.groinBarService, this.athleteContext, this.ExerciseConfigFinder, true);
                }
            }

            this.UpdateExerciseItemValid();
        }

        /// <summary>
        /// Updates the exercise item valid.
        /// </summary>
        private void UpdateExerciseItemValid()
        {
            this.IsCurrentExerciseItemValid = this.CurrentExerciseItem != null && this.CurrentExerciseItem.IsActualForceGoalValid;
            // False when there are no items.
            this.IsAnyExerciseItemValid = this.ExerciseItems?.Any(exercise => exercise.IsActualForceGoalValid) == true;
        }

        /// <summary>
        /// Called when [completed repetition handler].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CompletedRepetitionEventArgs"/> instance containing the event data.</param>
        private void OnCompletedRepetition_Handler(object sender, CompletedRepetitionEventArgs e)
        {
            Log.Debug($"Detected 100% completion on a rep.");
            // Unsubscribing here, before ProceedToNextExercise advances RepetitionIndex, keeps
            // this handler from running again for the same repetition.
            this.CurrentExerciseItem.ExerciseProgress.CurrentRepetitionProgress.OnCompletedRepetition -= this.OnCompletedRepetition_Handler;
            this.ProceedToNextExercise(skipTraining: false);
        }

        /// <summary>
        /// Logouts the event handler.
        /// </summary>
        private async void LogoutEventHandler()
        {
            // Cleared while the program is still selected, so its exercise progress is reset
            // before it is deselected.
            this.Clear(resetExerciseItemIndex: true);
            this.CurrentTrainingState = TrainingState.None;

            this.TrainingPrograms.Clear();
            // This empties the selected program's exercise list, or a discarded empty collection
            // when none is selected.
            this.ExerciseItems.Clear();

            this.TrainingMessage = null;
            // Setting null also persists the cleared zoom setting.
            this.ZoomBoundRate = null;
            await this.SetSelectedTrainingProgramAsync(null);
        }

        /// <summary>
        /// Handles the <see cref="TeamSelectedEvent" /> event.
        /// </summary>
        /// <param name="e">The e.</param>
        private async void TeamSelected_EventHandler((Team team, bool value) e)
        {
            // The event's flag decides whether config and programs are downloaded or read from the
            // cache.
            await this.UpdateExerciseConfigFinderAsync(forceDownload: e.value);
            await this.LoadExercises(forceDownload: e.value);
        }

        /// <summary>
        /// Handles the <see cref="TrainingProgramUploadedEvent" /> event.
        /// Add instanceId into SelectedTrainingProgram
        /// </summary>
        /// <param name="trainingProgram"></param>
        private void TrainingProgramUploadedEventHandler(TrainingProgram trainingProgram)
        {
            // sanity check if trainingProgram is not null
            if (trainingProgram == null || !trainingProgram.IsInstanceId)
            {
                return;
            }

            // if trainingProgram is not in TrainingPrograms list, ignore them.
            var originalTrainingProgram = this.TrainingPrograms.FirstOrDefault(x => x.Id == trainingProgram.Id);
            // The instance id is copied only once, and only onto a program already in the list.
            // ModifiedDate is copied with it. Once it is set, session summaries send only the id.
            if (originalTrainingProgram == null || originalTrainingProgram.IsInstanceId)
            {
                return;
            }

            originalTrainingProgram.InstanceId = trainingProgram.InstanceId;
            originalTrainingProgram.ModifiedDate = trainingProgram.ModifiedDate;

            this.RaisePropertyChanged(nameof(this.FlattenedTrainingPrograms));
        }
    }
}
