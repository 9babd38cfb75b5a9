/*
 * Keeps a per-team list of training programs waiting to be uploaded, held in Akavache's secure
 * blob cache, and works through that list whenever uploading may have become possible. Each
 * program is stored under its own item key, and its id is kept in a list stored under a team key;
 * QueueTrainingProgram and UnqueueTrainingProgram update both. The upload loop is posted to the
 * WPF dispatcher at construction and again on login, on coming online and when the selected team
 * region changes. It uploads each stored program through the lazily resolved groin bar service and
 * removes the ones that succeed. A one-slot semaphore serialises every read and write of the list.
 */
using Akavache;
using Prism.Events;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Unity;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    /// <summary>
    /// Training Program Uploader Service
    /// To queue Training Programs tot be uploaded to the API
    /// </summary>
    public class GroinBarTrainingProgramUploaderService : ITrainingProgramUploaderService
    {
        /// <summary>
        /// The list key is formatted with the team id only, so each team has one list of program
        /// ids.
        /// </summary>
        private const string TrainingProgramUploadListKeyFormat = "{0}-gb-trainingprogram-uploadqueue";
        /// <summary>
        /// The item key combines team id and program id, so queuing the same program for the same
        /// team again overwrites the stored copy.
        /// </summary>
        private const string TrainingProgramUploadItemKeyFormat = "{0}-{1}-gb-trainingprogram-uploaditem";

        private readonly IUnityContainer unityContainer;
        private readonly Contexts.AthleteContext athleteContext;
        private readonly IAuthenticationService authenticationService;
        private readonly IConnectivityService connectivityService;
        private readonly IEventAggregator eventAggregator;
        private readonly IGroinBarExerciseConfigService groinBarExerciseConfigService;
        /// <summary>
        /// This is resolved from the container by Initialise rather than injected, and stays null
        /// until a resolve returns a service.
        /// </summary>
        private IGroinBarService groinBarService;

        /// <summary>
        /// A new source is created for each loop run and cleared when that run ends. Cancelling it
        /// also tells the run's finally block to start another run.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// This is a copy of the athlete context's selected region. It is replaced only when a
        /// different valid region is selected.
        /// </summary>
        private TeamRegion teamRegion;
        /// <summary>
        /// This stops a second loop from starting while one is running. It is set and cleared only
        /// in UploadTrainingPrograms.
        /// </summary>
        private bool isActive;
        /// <summary>
        /// With a count of 1, only one list read or read-modify-write runs at a time. Without it, a
        /// queue and a removal running together could lose each other's change.
        /// </summary>
        private SemaphoreSlim locker;

        #region Constructors

        /// <summary>
        /// Training Program Uploader Service Default Constructor
        /// </summary>
        public GroinBarTrainingProgramUploaderService()
        {
            this.cancellationTokenSource = null;
            this.teamRegion = default(TeamRegion);
            this.isActive = false;
            this.locker = new SemaphoreSlim(1, 1);
        }

        /// <summary>
        /// Training Program Uploader Service Constructor
        /// </summary>
        /// <param name="unityContainer"></param>
        /// <param name="athleteContext"></param>
        /// <param name="authenticationService"></param>
        /// <param name="connectivityService"></param>
        /// <param name="eventAggregator"></param>
        /// <param name="groinBarExerciseConfigService"></param>
        public GroinBarTrainingProgramUploaderService(IUnityContainer unityContainer, Contexts.AthleteContext athleteContext, IAuthenticationService authenticationService, IConnectivityService connectivityService, IEventAggregator eventAggregator, IGroinBarExerciseConfigService groinBarExerciseConfigService)
            : this()
        {
            this.unityContainer = unityContainer ?? throw new ArgumentNullException(nameof(unityContainer));
            this.athleteContext = athleteContext ?? throw new ArgumentNullException(nameof(athleteContext));
            this.authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
            this.connectivityService = connectivityService ?? throw new ArgumentNullException(nameof(connectivityService));
            this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            this.groinBarExerciseConfigService = groinBarExerciseConfigService ?? throw new ArgumentNullException(nameof(groinBarExerciseConfigService));

            // The region is captured before StartUpload, so the first run already has a region to
            // check.
            this.teamRegion = this.athleteContext.SelectedTeamRegion;
            this.athleteContext.PropertyChanged += this.AthleteContext_PropertyChanged;

            this.eventAggregator.GetEvent<LoginEvent>().Subscribe(this.LoginEventHandler);
            this.eventAggregator.GetEvent<LogoutEvent>().Subscribe(this.LogoutEventHandler);
            this.eventAggregator.GetEvent<ConnectivityEvent>().Subscribe(this.ConnectivityEventHandler);

            // StartUpload only posts the loop to the dispatcher, so the constructor returns before
            // any upload starts.
            this.StartUpload();
        }

        /// <summary>
        /// Training Program Uploader Service Destructor
        /// </summary>
        ~GroinBarTrainingProgramUploaderService()
        {
            // Null checks are needed because an instance built with the parameterless constructor
            // never sets the context or the aggregator.
            if (this.athleteContext != null)
            {
                this.athleteContext.PropertyChanged -= this.AthleteContext_PropertyChanged;
            }

            this.eventAggregator?.GetEvent<LoginEvent>().Unsubscribe(this.LoginEventHandler);
            this.eventAggregator?.GetEvent<LogoutEvent>().Unsubscribe(this.LogoutEventHandler);
            this.eventAggregator?.GetEvent<ConnectivityEvent>().Unsubscribe(this.ConnectivityEventHandler);
        }

        #endregion // Constructors

        #region Public Methods

        /// <summary>
        /// Queue Training Program
        /// </summary>
        /// <param name="teamId"></param>
        /// <param name="trainingProgram"></param>
        /// <returns></returns>
        public async Task<bool> QueueTrainingProgram(Guid teamId, TrainingProgram trainingProgram)
        {
            Serilog.Log.Information("QueueTrainingProgram: Queueing for offline upload");
            try
            {
                // Empty ids or a null program return false without writing anything to the cache.
                if (teamId == Guid.Empty || trainingProgram == null || trainingProgram.Id == Guid.Empty)
                {
                    Serilog.Log.Error("QueueTrainingProgram Invalid inputs");
                    return false;
                }
                if (!this.authenticationService.IsLoggedIn)
                {
                    Serilog.Log.Error("QueueTrainingProgram Not logged in");
                    return false;
                }
                // The service must be resolvable before anything is queued, even though queuing
                // itself never calls it.
                if (!this.Initialise())
                {
                    Serilog.Log.Error("QueueTrainingProgram Failed to initialise");
                    return false;
                }

                var trainingProgramId = trainingProgram.Id;
                var key = string.Format(TrainingProgramUploadItemKeyFormat, teamId, trainingProgramId);
                // The program is written before its id is added to the list. That way, a loop that
                // finds the id can also find the stored program.
                await BlobCache.Secure.InsertObject(key, trainingProgram).ToTask();

                // Passing Guid.Empty as the removal id means only the add branch runs. If the
                // program is already listed, its id moves to the end.
                await this.AddRemoveQueueAsync(teamId, trainingProgramId, Guid.Empty);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "QueueTrainingProgram Failed:");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unqueue Training Program
        /// </summary>
        /// <param name="teamId"></param>
        /// <param name="trainingProgramId"></param>
        /// <returns></returns>
        public async Task<bool> UnqueueTrainingProgram(Guid teamId, Guid trainingProgramId)
        {
            Serilog.Log.Information("UnqueueTrainingProgram: Un-queueing for offline upload");
            try
            {
                if (teamId == Guid.Empty || trainingProgramId == Guid.Empty)
                {
                    Serilog.Log.Error("UnqueueTrainingProgram Invalid inputs");
                    return false;
                }
                if (!this.authenticationService.IsLoggedIn)
                {
                    Serilog.Log.Error("UnqueueTrainingProgram Not logged in");
                    return false;
                }

                var key = string.Format(TrainingProgramUploadItemKeyFormat, teamId, trainingProgramId);
                // The stored program is invalidated first, then its id is taken off the list. If
                // the loop finds an id whose item is gone, it drops that id.
                await BlobCache.Secure.InvalidateObject<TrainingProgram>(key).ToTask();

                await this.AddRemoveQueueAsync(teamId, Guid.Empty, trainingProgramId);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "UnqueueTrainingProgram Failed:");
                return false;
            }

            return true;
        }

        #endregion // Public Methods

        #region Private Methods

        /// <summary>
        /// The service is resolved at most once. Returns false if the resolve yields null.
        /// </summary>
        private bool Initialise()
        {
            if (this.groinBarService == null)
            {
                this.groinBarService = this.unityContainer.Resolve<IGroinBarService>();
            }

            return this.groinBarService != null;
        }

        private void CancelUpload()
        {
            // This does nothing when no loop is running, because the source is null then.
            this.cancellationTokenSource?.Cancel();
        }

        private void StartUpload()
        {
            // Each call posts a separate run. Runs posted while a loop is active stop at the
            // isActive check.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.UploadTrainingPrograms();
            }));
        }

        /// <summary>
        /// The loop reads the list by position on every pass. After a success, the id is removed,
        /// so the next program moves into the same index. After a failure, the index is incremented
        /// to skip that program. Example: with list [A,B,C], A fails and index becomes 1; B
        /// succeeds and is removed, leaving [A,C], so index 1 now gives C. A position past the end
        /// returns Guid.Empty, which ends the run.
        /// </summary>
        private async void UploadTrainingPrograms()
        {
            // When logged out, this cancels any running loop instead of uploading.
            if (!this.authenticationService.IsLoggedIn)
            {
                this.CancelUpload();
                return;
            }

            if (!this.Initialise())
            {
                return;
            }

            // Takes a local copy so that a region change mid-run cannot switch the team for the
            // uploads in progress. The run is cancelled instead.
            var teamRegion = this.teamRegion;
            if (!teamRegion.IsValid)
            {
                return;
            }

            if (this.isActive)
            {
                return;
            }

            try
            {
                this.isActive = true;
                this.cancellationTokenSource = new CancellationTokenSource();
                var cancellationToken = this.cancellationTokenSource.Token;

                int index = 0;
                var teamId = teamRegion.TeamId;
                while (!cancellationToken.IsCancellationRequested)
                {
                    // Cancellation is checked only before each item. An upload already in progress
                    // is not interrupted, because the token is not passed to it.
                    var trainingProgramId = await this.GetQueuedProgramId(teamId, index);
                    if (trainingProgramId == Guid.Empty)
                    {
                        break;
                    }

                    var key = string.Format(TrainingProgramUploadItemKeyFormat, teamId, trainingProgramId);
                    // The factory returns null, so an id with no stored program yields null
                    // instead of raising an exception.
                    var trainingProgram = await BlobCache.Secure.GetOrCreateObject<TrainingProgram>(key, () => null).ToTask();

                    // Staying true when the program is missing means an id without an item is
                    // removed from the list.
                    var add = true;

                    if (trainingProgram != null)
                    {
                        // The exercise config is attached to the program before the upload.
                        trainingProgram.EnsureExerciseConfig(await this.groinBarExerciseConfigService.GetExerciseConfigFinder(teamRegion, false));
                        // A false result keeps both the stored item and its id, so the program is
                        // retried on a later run.
                        add = await this.groinBarService.UploadTrainingProgramAsync(teamRegion, trainingProgram, false);

                        if (add)
                        {
                            // The stored copy is removed before the event is published and before
                            // the id leaves the list.
                            await BlobCache.Secure.InvalidateObject<TrainingProgram>(key).ToTask();

                            this.eventAggregator.GetEvent<TrainingProgramUploadedEvent>().Publish(trainingProgram);
                        }
                        else
                        {
                            index++;
                        }
                    }

                    if (add)
                    {
                        await this.AddRemoveQueueAsync(teamId, Guid.Empty, trainingProgramId);
                    }
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "UploadTrainingPrograms Failed:");
            }
            finally
            {
                // The flag must be read before the source is cleared. Example: a region change
                // cancels the run; the loop exits at its next check, and this block starts a new
                // run for the new region. After logout, the restarted run sees the user is not
                // logged in and returns.
                var restart = this.cancellationTokenSource?.IsCancellationRequested == true;
                this.cancellationTokenSource = null;
                this.isActive = false;

                if (restart)
                {
                    this.StartUpload();
                }
            }
        }

        private void AthleteContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only valid regions are acted on. An invalid selection keeps the previous region and
            // starts nothing.
            if (e.PropertyName == nameof(this.athleteContext.SelectedTeamRegion))
            {
                if (this.athleteContext.SelectedTeamRegion.IsValid)
                {
                    // If the same region is selected again, the upload just restarts without
                    // cancelling. Only a different region cancels the current run and replaces the
                    // stored region.
                    if (!object.Equals(this.teamRegion, this.athleteContext.SelectedTeamRegion))
                    {
                        this.CancelUpload();

                        this.teamRegion = this.athleteContext.SelectedTeamRegion;
                    }

                    this.StartUpload();
                }
            }
        }

        private void LoginEventHandler()
        {
            this.StartUpload();
        }

        private void LogoutEventHandler()
        {
            // Cancelling makes the current run stop at its next check. Its finally block then
            // posts a run, which exits because the user is logged out.
            this.CancelUpload();
        }

        private void ConnectivityEventHandler(bool online)
        {
            // Going offline does nothing here. A running loop continues, and its uploads return
            // whatever the service reports.
            if (online)
            {
                this.StartUpload();
            }
        }

        private async Task<System.Collections.Generic.List<Guid>> GetQueueAsync(Guid teamId)
        {
            var key = string.Format(TrainingProgramUploadListKeyFormat, teamId);
            // The list is stored as an enumerable of Guid. If it is absent, the result is a new
            // empty list.
            var queue = await BlobCache.Secure.GetOrCreateObject<System.Collections.Generic.IEnumerable<Guid>>(key, () => null).ToTask();

            return queue?.ToList() ?? new System.Collections.Generic.List<Guid>();
        }

        private async Task SetQueueAsync(Guid teamId, System.Collections.Generic.List<Guid> queue)
        {
            var key = string.Format(TrainingProgramUploadListKeyFormat, teamId);
            // Writes the whole list back, replacing the stored one.
            await BlobCache.Secure.InsertObject(key, queue.AsEnumerable()).ToTask();
        }

        /// <summary>
        /// The lock is held across the read, the change and the write. Removal runs first, then the
        /// add, which drops any earlier occurrence of the id before appending it. The result is
        /// that each id appears at most once, and a newly added id is always last.
        /// </summary>
        private async Task AddRemoveQueueAsync(Guid teamId, Guid addProgramId, Guid removeProgramId)
        {
            try
            {
                await this.locker.WaitAsync();

                var queue = await this.GetQueueAsync(teamId);

                if (removeProgramId != Guid.Empty)
                {
                    queue.RemoveAll(id => id == removeProgramId);
                }
                if (addProgramId != Guid.Empty)
                {
                    queue.RemoveAll(id => id == addProgramId);
                    queue.Add(addProgramId);
                }

                await this.SetQueueAsync(teamId, queue);
            }
            finally
            {
                this.locker.Release();
            }
        }

        private async Task<Guid> GetQueuedProgramId(Guid teamId, int index)
        {
            try
            {
                await this.locker.WaitAsync();

                var queue = await this.GetQueueAsync(teamId);
                // Past the end, this returns Guid.Empty, which the loop treats as the end of the
                // list.
                return queue.ElementAtOrDefault(index);
            }
            finally
            {
                this.locker.Release();
            }
        }

        #endregion // Private Methods
    }
}
