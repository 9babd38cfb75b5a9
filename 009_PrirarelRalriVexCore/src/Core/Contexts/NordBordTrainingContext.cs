/*
 * Runs a timed training program on top of the inherited test context. It loads training programs
 * for the selected team, either from a cache or by forced download, and lets one be selected. It
 * then steps through that program's exercises with a state machine: None, ProgramStart, GetReady,
 * Ramp, Training, RestRep, RestSet and Finished. ProceedToNextExercise picks the next state and
 * its countdown, and a 250 ms DispatcherTimer paired with a Stopwatch updates CountDownTimeSpan
 * and TimeProgress, calling ProceedToNextExercise again when the countdown reaches zero.
 * StartExercise and PauseExercise resume or halt that timer, and ProceedToNextRep turns left/right
 * rep counts into repetition progress. Finished sessions become summaries and per-rep force traces
 * that are queued for upload.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

using Newtonsoft.Json;

using Prism.Events;

using Serilog;

using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;
using Prirarel.RalriVex.Core.Services;
using Prirarel.RalriVex.Win32.USB;
using Prirarel.RalriVex.Win32.USB.Services;

#endregion

namespace Prirarel.RalriVex.Core.Contexts
{
    public class NordBordTrainingContext : NordBordTestContext, IContext
    {
        /// <summary>
        /// Tick interval of the countdown timer, so a phase can end up to about 250 ms after its
        /// countdown actually reaches zero.
        /// </summary>
        public static readonly TimeSpan DispatcherTimerUpdateTime = TimeSpan.FromMilliseconds(250);

        private readonly AthleteContext athleteContext;
        private readonly DispatcherTimer dispatcherTimer;
        private readonly IEventAggregator eventAggregator;
        private readonly INordBordService nordBordService;
        private readonly INordBordApiService nordBordApiService;
        private readonly Stopwatch stopWatch;
        private readonly IStorageService storageService;
        private readonly IUSBDeviceService usbDeviceService;
        private readonly ITrainingDataUploaderService trainingDataUploaderService;
        /// <summary>
        /// Remaining time of the current phase, recomputed on every tick from
        /// countDownTimeSpanInitial minus the stopwatch's elapsed time and clamped at zero.
        /// </summary>
        private TimeSpan countDownTimeSpan;
        /// <summary>
        /// Full length of the current phase, captured at the end of ProceedToNextExercise; the tick
        /// divides elapsed time by it to get TimeProgress.
        /// </summary>
        private TimeSpan countDownTimeSpanInitial;

        private int currentExerciseItemIndex;
        private bool isTrainingMode;

        private TrainingProgram selectedTrainingProgram;

        private int prepTimeInSeconds;
        private double timeProgress;
        /// <summary>
        /// Percent of progress per millisecond of countdown, 100 / phase length in ms, or 0 for a
        /// zero-length phase; for a 10 s rest it is 0.01.
        /// </summary>
        private double timeProgressModifier;
        /// <summary>
        /// Wall-clock time at which the timer was last started, used as a second elapsed-time
        /// source next to the stopwatch.
        /// </summary>
        private DateTime timeStamp;
        private string trainingMessage;
        private TrainingState trainingState;
        private bool recordForceTrace;
        private bool showForceTraceToCharts;
        private double? zoomBoundRate;

        public NordBordTrainingContext(AthleteContext athleteContext,
            NordBordTestHistoryContext nordBordTestHistoryContext,
            IDataUploaderService dataUploaderService,
            ITrainingDataUploaderService trainingDataUploaderService,
            IEventAggregator eventAggregator,
            INordBordApiService nordBordApiService,
            INordBordService nordBordService,
            IStorageService storageService,
            IUSBDeviceService usbDeviceService)
            : base(athleteContext, nordBordTestHistoryContext, dataUploaderService, eventAggregator,
                nordBordApiService, nordBordService, storageService, usbDeviceService)
        {
            this.athleteContext = athleteContext;
            this.eventAggregator = eventAggregator;
            this.nordBordService = nordBordService;
            this.nordBordApiService = nordBordApiService;
            this.storageService = storageService;
            this.usbDeviceService = usbDeviceService;
            this.trainingDataUploaderService = trainingDataUploaderService;

            this.TrainingPrograms = new ObservableCollection<TrainingProgram>();
            this.TrainingPrograms.CollectionChanged += this.TrainingPrograms_CollectionChanged;
            this.countDownTimeSpan = TimeSpan.Zero;
            this.countDownTimeSpanInitial = TimeSpan.Zero;

            this.dispatcherTimer = new DispatcherTimer
            {
                Interval = DispatcherTimerUpdateTime
            };

            this.stopWatch = new Stopwatch();

            this.dispatcherTimer.Tick += this.DispatcherTimer_Tick;
            // The context listens to its own PropertyChanged so that every change of
            // CurrentExerciseItem triggers a knee position download for the new item.
            this.PropertyChanged += this.CurrentExerciseItem_PropertyChanged;
            this.eventAggregator.GetEvent<TeamSelectedEvent>().Subscribe(this.TeamSelected_EventHandler);
            this.eventAggregator.GetEvent<RefreshEvent>().Subscribe(this.Refresh_EventHandler);
            this.eventAggregator.GetEvent<DeviceErrorEvent>().Subscribe(this.DeviceError_EventHandler);
            this.eventAggregator.GetEvent<LogoutEvent>().Subscribe(this.LogoutEventHandler);
        }

        public TimeSpan CountDownTimeSpan
        {
            get => this.countDownTimeSpan;
            set
            {
                this.SetProperty(ref this.countDownTimeSpan, value);
                // Progress is only resynchronised here when the countdown is exactly 5000 ms. It
                // becomes the elapsed share: with a 20 s phase the modifier is 0.005, so progress
                // is 100 - 5000 * 0.005 = 75.
                if (value.TotalMilliseconds == TimeSpan.FromSeconds(5).TotalMilliseconds)
                {
                    Log.Debug(
                        $"{nameof(this.CountDownTimeSpan)} Setter: TimeProgressWas[{this.timeProgress}], " +
                        $"Decrement={value.TotalMilliseconds}ms, TimeprogressModifier[{this.timeProgressModifier}], " +
                        $"newTimeProgress[{100 - value.TotalMilliseconds * this.timeProgressModifier}]");
                    this.TimeProgress = 100 - value.TotalMilliseconds * this.timeProgressModifier;
                }
            }
        }

        /// <summary>Destructor</summary>
        ~NordBordTrainingContext()
        {
            // Detaches the timer handler and all four aggregator subscriptions taken in the
            // constructor.
            this.dispatcherTimer.Tick -= this.DispatcherTimer_Tick;
            this.eventAggregator.GetEvent<TeamSelectedEvent>().Unsubscribe(this.TeamSelected_EventHandler);
            this.eventAggregator.GetEvent<RefreshEvent>().Unsubscribe(this.Refresh_EventHandler);
            this.eventAggregator.GetEvent<DeviceErrorEvent>().Unsubscribe(this.DeviceError_EventHandler);
            this.eventAggregator.GetEvent<LogoutEvent>().Unsubscribe(this.LogoutEventHandler);
        }

        /// <summary>
        /// Null when the index is out of range, including the empty list and a negative index,
        /// because ElementAtOrDefault is used.
        /// </summary>
        public ExerciseItem CurrentExerciseItem => this.ExerciseItems?.ElementAtOrDefault(this.CurrentExerciseItemIndex);

        public int CurrentExerciseItemIndex
        {
            get => this.currentExerciseItemIndex;
            set
            {
                // A negative index is clamped to 0 only when there are exercises; with an empty
                // list the negative value is stored as is.
                if (value < 0 && this.ExerciseItems.Count > 0)
                {
                    value = 0;
                }

                this.SetProperty(ref this.currentExerciseItemIndex, value);
                // CurrentExerciseItem and NextExerciseItem are computed from the index, so
                // bindings must be told about them explicitly.
                this.RaisePropertyChanged(nameof(this.CurrentExerciseItem));
                this.RaisePropertyChanged(nameof(this.NextExerciseItem));

                Log.Debug($"{nameof(this.CurrentExerciseItemIndex)} is {this.CurrentExerciseItemIndex}");
                // Button availability depends on the current exercise, so listeners are asked to
                // re-evaluate their can-execute state.
                this.eventAggregator?.GetEvent<TestButtonsCanExecuteChangedEvent>().Publish();
            }
        }

        public TrainingState CurrentTrainingState
        {
            get => this.trainingState;
            set => this.SetProperty(ref this.trainingState, value);
        }

        public ObservableCollection<ExerciseItem> ExerciseItems
        {
            // Without a selected program a new empty collection is returned on every read, so
            // anything added to it is lost.
            get => this.selectedTrainingProgram?.Exercises ?? new ObservableCollection<ExerciseItem>();
            set
            {
                // Setting exercises without a selected program is ignored.
                if (this.selectedTrainingProgram == null)
                {
                    return;
                }

                if (value == null)
                {
                    // On null the handler is taken off the old collection before it is replaced,
                    // so a detached list stops raising notifications here.
                    this.selectedTrainingProgram.Exercises.CollectionChanged -= this.Exercises_CollectionChanged;
                }

                this.selectedTrainingProgram.Exercises = value;

                if (value != null)
                {
                    this.selectedTrainingProgram.Exercises.CollectionChanged += this.Exercises_CollectionChanged;
                }

                this.RaisePropertyChanged(nameof(this.ExerciseItems));
            }
        }

        public ObservableCollection<TrainingProgram> TrainingPrograms { get; }

        /// <summary>
        /// Today's programs come first, then every program, each group sorted by name. A program
        /// scheduled for today therefore appears twice: once as a "Today" copy and once as itself.
        /// </summary>
        public ObservableCollection<TrainingProgram> FlattenedTrainingPrograms
        {
            get
            {
                var list = new List<TrainingProgram>();
                if (this.TodayTrainingPrograms?.Any() == true)
                {
                    list.AddRange(this.TodayTrainingPrograms.OrderBy(t => t.Name));
                }

                if (this.TrainingPrograms?.Any() == true)
                {
                    list.AddRange(this.TrainingPrograms.OrderBy(t => t.Name));
                }

                return new ObservableCollection<TrainingProgram>(list);
            }
        }


        public bool IsTrainingMode
        {
            get => this.isTrainingMode;
            set
            {
                // Switching modes clears the other mode's selection before the flag changes:
                // entering training drops the test type, leaving it drops the training program.
                if (this.isTrainingMode != value)
                {
                    if (value)
                    {
                        this.TestType = null;
                    }
                    else
                    {
                        this.SelectedTrainingProgram = null;
                    }
                }

                this.SetProperty(ref this.isTrainingMode, value);
            }
        }

        public ExerciseItem NextExerciseItem => this.ExerciseItems?.ElementAtOrDefault(this.CurrentExerciseItemIndex + 1);

        /// <summary>Gets or sets the amount of seconds between the proceeding from training program start to exercise item start.</summary>
        public int PrepTimeInSeconds
        {
            get => this.prepTimeInSeconds;
            set
            {
                // Zero and negative values are ignored, so the previous value stays; if a stored
                // setting is not positive, the field keeps its default of 0.
                if (value > 0)
                {
                    // The new value is written to settings through the SetProperty callback, so it
                    // survives restarts and is read back in InitializeAsync.
                    this.SetProperty(ref this.prepTimeInSeconds, value,
                        () => { this.storageService.SetSettings(nameof(this.PrepTimeInSeconds), value); });
                }
            }
        }

        public TrainingProgram SelectedTrainingProgram
        {
            get => this.selectedTrainingProgram;
            // The callback is an async lambda, so the setter returns before validation finishes.
            // The ValidatesExercises result is discarded here; StartExercise validates again
            // before leaving the None state.
            set => this.SetProperty(ref this.selectedTrainingProgram, value, async () =>
            {
                this.RaisePropertyChanged(nameof(this.ExerciseItems));
                // A new program always starts at its first exercise, and Clear resets the timers
                // and the state to None.
                this.CurrentExerciseItemIndex = 0;
                this.Clear();
                await this.ValidatesExercises();
            });
        }

        /// <summary>Gets or sets the value to indicate how much time (%) has expired during an </summary>
        public double TimeProgress
        {
            get => this.timeProgress;
            set => this.SetProperty(ref this.timeProgress, value);
        }

        /// <summary>Gets the result of the Filtering from TrainingPrograms of today</summary>
        public ObservableCollection<TrainingProgram> TodayTrainingPrograms
        {
            get
            {
                if (this.TrainingPrograms != null)
                {
                    // A program counts as today's when any of its DateTimes, converted to local
                    // time, falls on the local current date. Each match is copied with the copy
                    // constructor and grouped as "Today", leaving the original untouched.
                    return new ObservableCollection<TrainingProgram>(
                        this.TrainingPrograms
                            .Where(e => e.DateTimes.Any(d => d.ToLocalTime().Date == DateTimeOffset.Now.Date))
                            .Select(e => new TrainingProgram(e) {GroupName = "Today"}));
                }

                return new ObservableCollection<TrainingProgram>();
            }
        }

        public bool RecordForceTrace
        {
            get => this.recordForceTrace;
            set => this.SetProperty(ref this.recordForceTrace, value);
        }

        public bool ShowForceTraceToCharts
        {
            get => this.showForceTraceToCharts;
            set => this.SetProperty(ref this.showForceTraceToCharts, value);
        }

        public string TrainingMessage
        {
            get => this.trainingMessage;
            set => this.SetProperty(ref this.trainingMessage, value);
        }

        /// <summary>
        ///     Gets or sets the maximum permissible zoom bound rate [0-1] for the graph. <br />
        ///     e.g. If rate is .25, the maximum y-axis in the graph must not exceed 25% of the expected forces bound.
        /// </summary>
        public double? ZoomBoundRate
        {
            get => this.zoomBoundRate;
            set
            {
                // Settings are written only when SetProperty reports a change; null is stored as
                // null and other values as their string form.
                if (this.SetProperty(ref this.zoomBoundRate, value))
                {
                    this.storageService.SetSettings(nameof(this.ZoomBoundRate),
                        value.HasValue ? value.GetValueOrDefault().ToString() : null);
                }
            }
        }

        public async Task AddRemoveTrainingProgramAsync(TrainingProgram toAdd, TrainingProgram toRemove = null)
        {
            // Removal matches by Id, so a different instance with the same Id still removes the
            // listed program. The local list changes before the remote delete is awaited.
            if (toRemove != null && this.TrainingPrograms.Any(x => x.Id == toRemove.Id))
            {
                TrainingProgram removed = this.TrainingPrograms.FirstOrDefault(x => x.Id == toRemove.Id);
                this.TrainingPrograms.Remove(removed);
                await this.nordBordService.DeleteTrainingProgramAsync(this.athleteContext.SelectedTeamRegion, toRemove.Id);
            }

            if (toAdd != null)
            {
                this.TrainingPrograms.Add(toAdd);

                // Exercises without a test type get one resolved from the loaded TestTypes before
                // the program is uploaded.
                if (toAdd.Exercises?.Any(e => e.TestType == null) == true)
                {
                    foreach (ExerciseItem exercise in toAdd.Exercises)
                    {
                        if (exercise.TestType == null)
                        {
                            exercise.GetNordBordTestType(this.TestTypes);
                        }
                    }
                }

                await this.nordBordService.UploadTrainingProgramAsync(this.athleteContext.SelectedTeamRegion, toAdd);
            }

            // FlattenedTrainingPrograms is built on every read and is not tied to the collection's
            // events, so a change notification is raised here.
            this.RaisePropertyChanged(nameof(this.FlattenedTrainingPrograms));
            // Selecting toAdd also resets the exercise index and state; passing null for toAdd
            // deselects. If a service call throws, the local collection has already changed and
            // the selection is not updated.
            this.SelectedTrainingProgram = toAdd;
        }

        public override void Clear()
        {
            this.Clear(false);
        }

        public void Clear(bool resetExerciseItemIndex)
        {
            // The base test state is reset first, then the exercise progress is reinitialised and
            // the countdown, progress, stopwatch and timer are zeroed. The index is kept unless
            // resetExerciseItemIndex is true.
            base.Clear();
            this.InitializeExercise(resetExerciseItemIndex);
            this.CountDownTimeSpan = TimeSpan.Zero;
            this.countDownTimeSpanInitial = TimeSpan.Zero;
            this.TimeProgress = 0;
            this.timeProgressModifier = 0;
            this.stopWatch?.Stop();
            this.stopWatch?.Reset();
            this.dispatcherTimer?.Stop();
            this.HasTestRun = false;
            this.CurrentTrainingState = TrainingState.None;
        }

        public override async Task InitializeAsync()
        {
            // Settings are loaded before the programs: prep time defaults to 10 seconds and the
            // zoom bound rate defaults to no value.
            this.PrepTimeInSeconds = await this.storageService.RetrieveSettingAsync(nameof(this.PrepTimeInSeconds), 10);
            this.ZoomBoundRate = await this.storageService.RetrieveSettingAsync<double?>(nameof(this.ZoomBoundRate));
            await this.LoadExercises();
            await base.InitializeAsync();
        }

        /// <summary>Initializes all the exercise from ExerciseItems.</summary>
        /// <param name="resetExerciseItemIndex"></param>
        public void InitializeExercise(bool resetExerciseItemIndex = false)
        {
            // Outside training mode, or with no program selected, nothing is initialised.
            if (!this.IsTrainingMode || this.SelectedTrainingProgram == null)
            {
                return;
            }

            // Each exercise's progress is rebuilt using the sampling Frequency, which the summary
            // impulse calculation also uses.
            this.SelectedTrainingProgram.InitializeExercise(this.Frequency);

            if (resetExerciseItemIndex)
            {
                this.CurrentExerciseItemIndex = 0;
                this.CurrentTrainingState = TrainingState.None;
            }
        }

        /// <summary>Loads the exercises asynchronously.</summary>
        /// <param name="forceDownload">
        ///     if set to <c>
        ///             true
        ///         </c>
        ///     , force to download the data from the remote
        ///     server.
        /// </param>
        public async Task LoadExercises(bool forceDownload = false)
        {
            // The list is emptied up front, so an invalid team or an empty result leaves no
            // programs at all.
            if (this.TrainingPrograms.Count > 0)
            {
                this.TrainingPrograms.Clear();
            }

            List<TrainingProgram> trainingProgramsCopy;

            TeamRegion teamRegion = this.athleteContext.SelectedTeamRegion;
            // Without a valid team region nothing is fetched; only a warning is logged.
            if (!teamRegion.IsValid)
            {
                // use log to collect analytics
                Log.Warning($"{{{nameof(GroinBarTrainingContext)}}}.{{{nameof(this.LoadExercises)}}} No Team is selected",
                    nameof(GroinBarTrainingContext), nameof(this.LoadExercises));
                return;
            }

            IEnumerable<TrainingProgram> trainingPrograms;
            if (forceDownload)
            {
                trainingPrograms = await this.nordBordService.DownloadTrainingProgramsAsync(this.athleteContext.SelectedTeamRegion);
            }
            else
            {
                trainingPrograms = await this.nordBordService.RetrieveTrainingProgramsFromCache(this.athleteContext.SelectedTeamRegion); // Get TrainingProgram from ReactivelyCached for current TeamId
            }

            // The context works on copies made by CreateNewCopy, so edits to programs here are
            // made on those copies.
            trainingProgramsCopy = TrainingProgram.CreateNewCopy(trainingPrograms);

            // Programs are replaced only when the copy is non-empty.
            if (trainingProgramsCopy != null && trainingProgramsCopy.Any())
            {
                this.TrainingPrograms.Clear();
                this.TrainingPrograms.AddRange(trainingProgramsCopy);
            }
        }

        public void PauseExercise()
        {
            if (!this.IsTrainingMode)
            {
                return;
            }

            // Stop keeps the elapsed time, so a later StartExercise resumes the same countdown
            // instead of restarting it.
            this.stopWatch.Stop();
            this.dispatcherTimer?.Stop();
        }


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

            // Each state decides whether the timer resumes. None only validates and moves to
            // ProgramStart without starting, Finished does nothing, and Ramp shows the chart but
            // keeps the timer off. Training, RestRep, RestSet and states not listed, such as
            // ProgramStart and GetReady, fall through to the timer start below.
            switch (this.trainingState)
            {
                case TrainingState.None:
                    // Fetching targets for every exercise can fail on any one of them; in that
                    // case the program stays in None.
                    if (!await this.ValidatesExercises())
                    {
                        Log.Error($"{nameof(this.StartExercise)}: Failed in Validating Exercises. Does not proceed to next training state.");
                        return false;
                    }

                    this.CurrentTrainingState = TrainingState.ProgramStart;
                    this.ShowForceTraceToCharts = false;
                    this.RecordForceTrace = false;

                    Log.Information($"{nameof(this.StartExercise)}: Proceeds from [{TrainingState.None}] to [{TrainingState.ProgramStart}].");
                    return false;
                case TrainingState.Finished:
                    Log.Information($"{nameof(this.StartExercise)}: Already in [{TrainingState.Finished}] state.");
                    return false;
                case TrainingState.Ramp:
                    this.ShowForceTraceToCharts = true;
                    this.RecordForceTrace = false;

                    Log.Information($"{nameof(this.StartExercise)}: In [{TrainingState.Ramp}] state. Does not start timer.");
                    return true; // Does not start timer.
                case TrainingState.Training:
                    this.ShowForceTraceToCharts = true;
                    this.RecordForceTrace = true;

                    Log.Information($"{nameof(this.StartExercise)}: In [{TrainingState.Training}] state. Resume timer.");
                    break;
                case TrainingState.RestRep:
                    break;
                case TrainingState.RestSet:
                    break;
            }

            this.dispatcherTimer?.Start();
            // Start resumes rather than restarts the stopwatch. Resetting timeStamp here means the
            // wall-clock fallback only covers the time since resuming, and the tick's Math.Max
            // then uses the stopwatch's larger total.
            this.stopWatch.Start();
            this.timeStamp = DateTime.Now;
            return true;
        }

        public void ProceedToNextExercise(bool skipTraining = false)
        {
            // Timers are stopped first so no tick can re-enter while the state is changing. The
            // second switch below decides whether they run again.
            this.dispatcherTimer.Stop();
            this.stopWatch.Stop();

            // First switch, choosing the next state. Isometric exercises pass through Ramp before
            // Training, other contraction types go straight to Training, and Finished has no case,
            // so it stays Finished.
            switch (this.trainingState)
            {
                case TrainingState.None:
                    Log.Information($"Proceed from {TrainingState.None} to {TrainingState.ProgramStart}");
                    // The field is written directly rather than through CurrentTrainingState, so a
                    // single change notification is raised after both switches.
                    this.trainingState = TrainingState.ProgramStart;
                    break;
                case TrainingState.ProgramStart:
                    Log.Information($"Proceed from {TrainingState.ProgramStart} to {TrainingState.GetReady}");
                    this.trainingState = TrainingState.GetReady;
                    break;
                case TrainingState.GetReady:
                case TrainingState.RestRep:
                    if (this.CurrentExerciseItem.ContractionType == ContractionType.Isometric)
                    {
                        Log.Information($"Proceed from {this.trainingState} to {TrainingState.Ramp}");
                        this.trainingState = TrainingState.Ramp;
                    }
                    else
                    {
                        Log.Information($"Proceed from {this.trainingState} to {TrainingState.Training}");
                        this.trainingState = TrainingState.Training;
                    }

                    break;
                case TrainingState.Ramp:
                    Log.Information($"Proceed from {TrainingState.Ramp} to {TrainingState.Training}");
                    this.trainingState = TrainingState.Training;
                    break;
                case TrainingState.RestSet:
                    Log.Information($"Proceed from {TrainingState.RestSet} to next Exercise's {TrainingState.ProgramStart}");
                    // Moving on from a set rest advances to the next exercise and clears the live
                    // maximum and both sides' rep counts and results for it.
                    this.CurrentExerciseItemIndex++;

                    this.LiveMax = new ForceSet();
                    this.RepLeftCount = 0;
                    this.RepLeftResults.Clear();
                    this.RaisePropertyChanged(nameof(this.RepLeftResults));

                    this.RepRightCount = 0;
                    this.RepRightResults.Clear();
                    this.RaisePropertyChanged(nameof(this.RepRightResults));

                    this.trainingState = TrainingState.ProgramStart;
                    break;
                case TrainingState.Training:
                    // If the current repetition has not collected all its data, the move is
                    // postponed. OnCompletedRepetition_Handler calls this method again once the
                    // repetition reports completion, and the timers stay stopped until then.
                    if (!skipTraining && !this.CurrentExerciseItem.ExerciseProgress.CurrentRepetitionProgress.IsDone)
                    {
                        this.CurrentExerciseItem.ExerciseProgress.CurrentRepetitionProgress.OnCompletedRepetition += this.OnCompletedRepetition_Handler;
                        Log.Information("Extended the training time to receive a little bit more data to match expected data count.");
                        return;
                    }
                    else
                    {
                        if (this.CurrentExerciseItem.ContractionType == ContractionType.Isometric)
                        {
                            // An isometric exercise counts one repetition per Training phase; any
                            // other type is treated as having finished all Reps at once.
                            this.CurrentExerciseItem.ExerciseProgress.RepetitionIndex++;
                        }
                        else
                        {
                            this.CurrentExerciseItem.ExerciseProgress.RepetitionIndex = this.CurrentExerciseItem.Reps;
                        }
                    }

                    if (this.CurrentExerciseItem.IsRepDone)
                    {
                        // The last exercise goes to Finished; otherwise a set rest follows. For
                        // example, with 3 exercises and index 2, 2 + 1 >= 3 gives Finished.
                        if (this.currentExerciseItemIndex + 1 >= this.ExerciseItems.Count)
                        {
                            Log.Information($"Proceed from {TrainingState.Training} to {TrainingState.Finished}");
                            this.trainingState = TrainingState.Finished;
                        }
                        else
                        {
                            Log.Information($"Proceed from {TrainingState.Training} to {TrainingState.RestSet}");
                            this.trainingState = TrainingState.RestSet;
                        }
                    }
                    else
                    {
                        Log.Information($"Proceed from {TrainingState.Training} to {TrainingState.RestRep}");
                        this.trainingState = TrainingState.RestRep;
                    }

                    break;
            }

            // Force is recorded only in Training, so recording is switched off here and turned
            // back on by that case.
            this.RecordForceTrace = false;
            var startTimerNow = false;
            // Second switch, setting the countdown for the new state. When startTimerNow is true,
            // the timers are left stopped and the phase waits for StartExercise. When it is false,
            // they restart at once, as for GetReady, RestRep, RestSet, and Training on isometric
            // or NA exercises.
            switch (this.trainingState)
            {
                case TrainingState.ProgramStart:
                    this.TimeProgress = 0;
                    this.CountDownTimeSpan = TimeSpan.Zero;
                    this.ShowForceTraceToCharts = false;
                    startTimerNow = true;
                    break;
                case TrainingState.GetReady:
                    this.CountDownTimeSpan = TimeSpan.FromSeconds(this.PrepTimeInSeconds);
                    this.TimeProgress = 0;
                    // For example, a 10 s prep time gives 100 / 10000 = 0.01 percent per ms; a
                    // zero-length countdown gives 0 instead of dividing by zero.
                    this.timeProgressModifier = this.CountDownTimeSpan.TotalMilliseconds == 0 ? 0 : 100d / this.CountDownTimeSpan.TotalMilliseconds;
                    this.ShowForceTraceToCharts = false;
                    break;
                case TrainingState.Ramp:
                    this.CountDownTimeSpan = this.CurrentExerciseItem.ContractionTime;
                    this.TimeProgress = 0;
                    this.timeProgressModifier = this.CountDownTimeSpan.TotalMilliseconds == 0 ? 0 : 100d / this.CountDownTimeSpan.TotalMilliseconds;
                    this.ShowForceTraceToCharts = true;
                    startTimerNow = true;
                    break;
                case TrainingState.Training:
                    this.RecordForceTrace = true;
                    this.ShowForceTraceToCharts = true;
                    // Isometric and NA Training keeps the countdown left from the previous phase
                    // and runs on the timer; other contraction types wait with the timer stopped
                    // and advance through ProceedToNextRep.
                    if (this.CurrentExerciseItem.ContractionType is ContractionType.NA or ContractionType.Isometric)
                    {
                        break;
                    }

                    startTimerNow = true;
                    break;
                case TrainingState.RestRep:
                    this.CountDownTimeSpan = this.CurrentExerciseItem.RestTime;
                    this.TimeProgress = 0;
                    this.timeProgressModifier = this.CountDownTimeSpan.TotalMilliseconds == 0 ? 0 : 100d / this.CountDownTimeSpan.TotalMilliseconds;
                    this.ShowForceTraceToCharts = false;
                    break;
                case TrainingState.RestSet:
                    this.CountDownTimeSpan = this.CurrentExerciseItem.RestAfterSet;
                    this.TimeProgress = 0;
                    this.timeProgressModifier = this.CountDownTimeSpan.TotalMilliseconds == 0 ? 0 : 100d / this.CountDownTimeSpan.TotalMilliseconds;
                    this.ShowForceTraceToCharts = false;
                    break;
                case TrainingState.None:
                    this.CountDownTimeSpan = TimeSpan.Zero;
                    this.TimeProgress = 100;
                    this.ShowForceTraceToCharts = false;
                    startTimerNow = true;
                    break;
                case TrainingState.Finished:
                    this.CountDownTimeSpan = TimeSpan.Zero;
                    this.TimeProgress = 100;
                    this.ShowForceTraceToCharts = false;
                    // Marks the inherited test as finished; the timers stay stopped.
                    this.IsTestFinished = true;
                    startTimerNow = true;
                    break;
            }

            // The phase length is taken from the field after all cases, including cases that did
            // not assign a new countdown.
            this.countDownTimeSpanInitial = this.countDownTimeSpan;
            Log.Debug($"{nameof(this.ProceedToNextExercise)}: countdown[{this.CountDownTimeSpan}], countdownInitial[{this.countDownTimeSpanInitial}], Timeprogress[{this.TimeProgress}], timeProgressModifier[{this.timeProgressModifier}]");
            // Needed because trainingState was assigned directly in the first switch, bypassing
            // the property setter.
            this.RaisePropertyChanged(nameof(this.CurrentTrainingState));

            if (startTimerNow)
            {
                this.stopWatch.Stop();
                this.dispatcherTimer.Stop();
            }
            else
            {
                this.dispatcherTimer.Start();
                // Restart zeroes the stopwatch so each automatically running phase is measured
                // from its own start.
                this.stopWatch.Restart();
                this.timeStamp = DateTime.Now;
            }
        }

        public async Task<bool> UploadTrainingData()
        {
            // Either part can be null when the program has no exercises; both are passed to the
            // queue unchanged, together with the team, athlete and program ids.
            TrainingSessionSummary sessionSummary = this.GenerateTrainingSessionSummary();
            IEnumerable<TrainingSessionRepetitionForceTrace> sessionForceTraces = this.GenerateTrainingSessionRepetitionForceTrace();
            return await this.trainingDataUploaderService.QueueAsync(sessionSummary,
                sessionForceTraces,
                this.athleteContext.SelectedTeamId,
                this.athleteContext.SelectedAthlete.Id,
                this.SelectedTrainingProgram.Id);
        }

        public void ProceedToNextRep(bool isActualRepLeft = true)
        {
            // Rep counts are read from RepLeftCount and RepRightCount; isActualRepLeft only
            // matters for alternating laterality.
            Log.Debug("{ProceedToNextRep}({leftOrRight})", nameof(this.ProceedToNextRep), isActualRepLeft ? "left" : "right");
            if (!this.IsTrainingMode || this.CurrentExerciseItem == null)
            {
                return;
            }

            // Isometric and NA exercises ignore rep events; their repetitions advance in
            // ProceedToNextExercise instead.
            switch (this.CurrentExerciseItem.ContractionType)
            {
                case ContractionType.NA:
                case ContractionType.Isometric:
                    break;
                default:
                    switch (this.CurrentExerciseItem.Laterality)
                    {
                        case Laterality.Bilateral:
                            // For bilateral work the side with more reps sets progress; with 3
                            // left and 2 right the index becomes 3.
                            this.CurrentExerciseItem.ExerciseProgress.RepetitionIndex = Math.Max(this.RepLeftCount, this.RepRightCount);
                            break;
                        case Laterality.Left:
                            this.CurrentExerciseItem.ExerciseProgress.RepetitionIndex = this.RepLeftCount;
                            break;
                        case Laterality.Right:
                            this.CurrentExerciseItem.ExerciseProgress.RepetitionIndex = this.RepRightCount;
                            break;
                        case Laterality.UnilateralAlternating:
                            // An even RepIndex expects a left rep and an odd one a right rep, and
                            // only a matching side advances the index. From index 0 a left rep
                            // moves to 1, after which another left rep is ignored until a right
                            // one arrives.
                            if (this.CurrentExerciseItem.RepIndex % 2 == 0 == isActualRepLeft)
                            {
                                this.CurrentExerciseItem.ExerciseProgress.RepetitionIndex++;
                            }

                            break;
                        case Laterality.NA:
                            break;
                    }

                    if (this.CurrentExerciseItem.IsRepDone)
                    {
                        // The index is stepped back before calling ProceedToNextExercise(true); in
                        // the Training state that call then sets it to Reps for these contraction
                        // types and moves to the rest or finish state.
                        this.CurrentExerciseItem.ExerciseProgress.RepetitionIndex--;
                        this.ProceedToNextExercise(true);
                    }

                    break;
            }
        }

        private IEnumerable<TrainingSessionRepetitionForceTrace> GenerateTrainingSessionRepetitionForceTrace()
        {
            // No exercises means null rather than an empty list.
            if (this.SelectedTrainingProgram?.Exercises?.Any() != true)
            {
                Log.Warning("GenerateTrainingSessionRepetitionForceTrace: Empty Exercises.");
                return null;
            }

            DeviceProperties device = this.usbDeviceService?.SelectedDevice;

            var traces = new List<TrainingSessionRepetitionForceTrace>();
            foreach (ExerciseItem exerciseItem in this.SelectedTrainingProgram.Exercises)
            {
                if (exerciseItem.ExerciseProgress != null)
                {
                    // Only repetitions that have raw force data and a set DateTime become traces,
                    // one per repetition. The device name falls back to a fixed default when no
                    // device is selected.
                    traces.AddRange(exerciseItem.ExerciseProgress.RepetitionProgresses
                        .Where(r => r?.RawForceData?.Any() == true && r.DateTime != DateTimeOffset.MinValue)
                        .Select(r => new TrainingSessionRepetitionForceTrace
                        {
                            TeamId = this.athleteContext.SelectedTeamId,
                            AthleteId = this.athleteContext.SelectedAthlete.Id,
                            Device = device?.SelectDeviceFriendlyName ?? "NordBord",
                            SessionId = this.SelectedTrainingProgram.SessionId,
                            ExerciseId = exerciseItem.Id,
                            RepetitionDateUTC = r.DateTime.UtcDateTime,
                            RepetitionId = r.Id,
                            Forces = r.RawForceData
                        }));
                }
            }

            return traces;
        }

        private TrainingSessionSummary GenerateTrainingSessionSummary()
        {
            if (this.SelectedTrainingProgram?.Exercises?.Any() != true)
            {
                Log.Warning("GenerateTrainingSessionRepetitionForceTrace: Empty Exercises.");
                return null;
            }

            var summary = new TrainingSessionSummary
            {
                TeamId = this.athleteContext.SelectedTeamId,
                AthleteId = this.athleteContext.SelectedAthlete.Id,
                ProgramId = this.SelectedTrainingProgram.Id,
                SessionId = this.SelectedTrainingProgram.SessionId,
                SessionDateUTC = DateTimeOffset.Now.UtcDateTime,
                Exercises = new List<TrainingSessionExerciseSummary>()
            };

            if (this.SelectedTrainingProgram?.Exercises?.Any() == true)
            {
                foreach (ExerciseItem exerciseItem in this.SelectedTrainingProgram.Exercises)
                {
                    // Exercises that were never started, meaning their progress DateTime is still
                    // MinValue, are left out of the summary.
                    if (exerciseItem == null || exerciseItem.ExerciseProgress.DateTime == DateTimeOffset.MinValue)
                    {
                        continue;
                    }

                    var exerciseSummary = new TrainingSessionExerciseSummary
                    {
                        Id = exerciseItem.ExerciseProgress.Id,
                        ExerciseId = exerciseItem.Id,
                        ExerciseDateUTC = exerciseItem.ExerciseProgress.DateTime.UtcDateTime,
                        Repetitions = new List<TrainingSessionRepetitionSummary>()
                    };

                    // Counts only repetitions that are actually included, so numbering stays
                    // contiguous: if the first repetition has no data and the second does, the
                    // second is reported as repetition 0.
                    var repIndex = 0;
                    if (exerciseItem.ExerciseProgress?.RepetitionProgresses?.Any() == true)
                    {
                        foreach (ExerciseRepetitionProgress repetitionProgress in exerciseItem.ExerciseProgress.RepetitionProgresses)
                        {
                            if (repetitionProgress?.RawForceData?.Any() == true
                                && repetitionProgress.DateTime != DateTimeOffset.MinValue)
                            {
                                // Impulse per side uses, for each sample, the larger of the inner
                                // and outer force. The fixed threshold falls back to 25.0, the
                                // sampling Frequency is passed along, and a missing force list
                                // gives 0.
                                var repetitionSummary = new TrainingSessionRepetitionSummary
                                {
                                    Id = repetitionProgress.Id,
                                    Repetition = repIndex,
                                    RepetitionDateUTC = repetitionProgress.DateTime.UtcDateTime,
                                    StabilityLeft = repetitionProgress.StabilityLeft,
                                    StabilityRight = repetitionProgress.StabilityRight,
                                    TimeInZoneLeft = repetitionProgress.TimeInZoneLeft,
                                    TimeInZoneRight = repetitionProgress.TimeInZoneRight,
                                    ImpulseLeft = repetitionProgress.RawForceData?.Select(f => Math.Max(f.InnerLeftForce, f.OuterLeftForce)).CalculateImpulse(this.ImpulseThresholdFixed ?? 25.0, true, this.Frequency) ?? 0,
                                    ImpulseRight = repetitionProgress.RawForceData?.Select(f => Math.Max(f.InnerRightForce, f.OuterRightForce)).CalculateImpulse(this.ImpulseThresholdFixed ?? 25.0, true, this.Frequency) ?? 0,
                                };
                                exerciseSummary.Repetitions.Add(repetitionSummary);
                                repIndex++;
                            }
                        }
                    }

                    summary.Exercises.Add(exerciseSummary);
                }
            }

            return summary;
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Perform countdown
            TimeSpan diff = this.countDownTimeSpanInitial - this.stopWatch.Elapsed;
            // Countdown equals phase length minus stopwatch time, never below zero; for a 10 s
            // phase after 2.5 s it reads 7.5 s.
            this.CountDownTimeSpan = diff > TimeSpan.Zero ? diff : TimeSpan.Zero;

            long stopWatchMilliseconds = this.stopWatch.ElapsedMilliseconds;
            double stopWatchSince = (DateTime.Now - this.timeStamp).TotalMilliseconds;
            // The larger of stopwatch time and wall-clock time since timeStamp drives progress;
            // 2.5 s into a 10 s phase gives TimeProgress 25.
            double elapsedMilliseconds = Math.Max(stopWatchMilliseconds, stopWatchSince);
            this.TimeProgress = 100 * (elapsedMilliseconds / this.countDownTimeSpanInitial.TotalMilliseconds);

            Log.Debug($"{nameof(this.DispatcherTimer_Tick)}: El1[{stopWatchMilliseconds}ms], El2[{stopWatchSince}ms], El[{elapsedMilliseconds}], CdInitial[{this.countDownTimeSpanInitial.TotalMilliseconds}], swtick[{this.stopWatch.ElapsedTicks}], cdtick[{this.countDownTimeSpanInitial.Ticks}], TimeProgress[{this.TimeProgress}]");

            // Reaching zero advances the state machine, which stops this timer and starts it again
            // if the new phase runs automatically.
            if (this.countDownTimeSpan <= TimeSpan.Zero)
            {
                this.ProceedToNextExercise();
            }
        }

        /// <summary>
        /// Changes inside the selected program's exercise list refresh the same bindings as changes
        /// to the program list.
        /// </summary>
        private void Exercises_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) { this.RaisePropertyChangedToTrainingExercises(); }

        private void TrainingPrograms_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChangedToTrainingExercises();
        }

        /// <summary>Notify any binding to raise property changed.</summary>
        private void RaisePropertyChangedToTrainingExercises()
        {
            // Every derived list and the selection-dependent properties are recomputed on read, so
            // all of them are notified together.
            this.RaisePropertyChanged(nameof(this.TrainingPrograms));
            this.RaisePropertyChanged(nameof(this.TodayTrainingPrograms));
            this.RaisePropertyChanged(nameof(this.FlattenedTrainingPrograms));
            this.RaisePropertyChanged(nameof(this.SelectedTrainingProgram));
            this.RaisePropertyChanged(nameof(this.CurrentExerciseItemIndex));
            this.RaisePropertyChanged(nameof(this.CurrentExerciseItem));
            this.RaisePropertyChanged(nameof(this.NextExerciseItem));
        }

        /// <summary>
        /// A refresh bypasses the cache and downloads the team's programs again.
        /// </summary>
        private async void Refresh_EventHandler() { await this.LoadExercises(forceDownload: true); }

        private void DeviceError_EventHandler()
        {
            // After a device error the selection is re-enabled and the test is marked as no longer
            // running, so the user can choose again.
            this.IsSelectionEnabled = true;
            this.IsTestRunning = false;
        }

        private async Task<bool> ValidatesExercises()
        {
            // Targets are fetched one exercise after another. The first exercise whose actual
            // force goal is invalid stops the loop and returns false, and an empty list returns
            // true.
            foreach (ExerciseItem exercise in this.ExerciseItems)
            {
                await exercise.GetTargetsAsync(this.nordBordApiService, this.athleteContext, this.TestTypes, true);
                if (!exercise.IsActualForceGoalValid)
                {
                    return false;
                }
            }

            return true;
        }

        private void OnCompletedRepetition_Handler(object sender, CompletedRepetitionEventArgs e)
        {
            Log.Debug("Detected 100% completion on a rep.");
            // The handler unsubscribes itself first, so it fires once per postponement.
            // ProceedToNextExercise(false) then re-checks the repetition and subscribes again if
            // it is still not done.
            this.CurrentExerciseItem.ExerciseProgress.CurrentRepetitionProgress.OnCompletedRepetition -= this.OnCompletedRepetition_Handler;
            this.ProceedToNextExercise(false);
        }

        private void LogoutEventHandler()
        {
            // Logout resets the timers and index, empties the program list and the selected
            // program's exercises, then drops the selection, message and zoom setting. Setting
            // ZoomBoundRate to null also stores null in settings.
            this.Clear(true);
            this.CurrentTrainingState = TrainingState.None;
            this.TrainingPrograms.Clear();
            this.ExerciseItems.Clear();
            this.SelectedTrainingProgram = null;
            this.TrainingMessage = null;
            this.ZoomBoundRate = null;
        }

        private async void CurrentExerciseItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The context subscribes to its own PropertyChanged in the constructor, so everything
            // except CurrentExerciseItem changes is ignored here.
            if (!e.PropertyName.Equals(nameof(this.CurrentExerciseItem), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            try
            {
                if (this.athleteContext.SelectedAthlete != null && this.CurrentExerciseItem != null)
                {
                    // A current exercise without a test type asks for the knee position with
                    // Guid.Empty.
                    await this.DownloadKneePositionAsync(this.CurrentExerciseItem.TestType?.Id ?? Guid.Empty);
                }
            }
            catch (TaskCanceledException x)
            {
                Log.Information(x, "{CurrentExerciseItem_PropertyChanged} Cancelled:", nameof(this.CurrentExerciseItem_PropertyChanged));
            }
            catch (OperationCanceledException x)
            {
                Log.Information(x, "{CurrentExerciseItem_PropertyChanged} Cancelled:", nameof(this.CurrentExerciseItem_PropertyChanged));
            }
        }

        private async void TeamSelected_EventHandler((Team, bool) e)
        {
            // Item2 of the tuple chooses a forced download over the cached programs.
            await this.LoadExercises(forceDownload: e.Item2);
        }
    }
}
