/*
 * Keeps a per-team queue of items waiting for the API in the secure Akavache cache, so pending
 * uploads outlast the run of the program. Each item is stored under its own key, and the team's
 * queue list holds the item ids in order. QueueItemAsync stores an item, appends its id and starts
 * the upload loop. The loop sends the selected team's items from the head one by one through the
 * subclass's UploadItemAsync and removes each one the API takes. Login, token refresh, going
 * online, selecting another team and the end of a cancelled run start it again, and logout cancels
 * it. Only one loop runs at a time, and every change to a queue list goes through one semaphore.
 */
using Akavache;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    /// <summary>
    /// Upload queue of tests or sessions: each team's queued items are kept in the secure cache (so across runs)
    /// until the API takes them; the selected team's queue is uploaded on queueing, login, getting online,
    /// team selection and restart (an uploader starts with the queue kept from the last run: its constructor ends
    /// with <see cref="RestartUploads"/>).
    /// </summary>
    /// <typeparam name="TItem">the queued item</typeparam>
    public abstract class UploaderServiceBase<TItem> : BindableBase, IUploaderService
        where TItem : class
    {
        private readonly string uploadListKeyFormat;
        private readonly string uploadItemKeyFormat;
        /// <summary>
        /// locker serializes the read-modify-write of queue lists in ChangeQueueAsync. activeLocker
        /// guards isActive and cancellationTokenSource so that only one upload loop starts at a
        /// time.
        /// </summary>
        private readonly SemaphoreSlim locker;
        private readonly object activeLocker;

        /// <summary>
        /// Set when a loop starts and cleared in its finally block, so it exists only while a loop
        /// runs.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private bool isActive;
        private UploadStatus currentStatus;
        private int uploadCount;

        /// <param name="queueName">name of the queue in the cache keys, e.g. "nb-test"</param>
        protected UploaderServiceBase(string queueName, AthleteContext athleteContext, IAuthenticationService authenticationService, IEventAggregator eventAggregator)
        {
            // queueName keeps each subclass's keys apart: "nb-test" gives
            // "{0}-nb-test-uploadqueue" for the team's list and "{0}-{1}-nb-test-uploaditem" for
            // each team and item id.
            this.uploadListKeyFormat = "{0}-" + queueName + "-uploadqueue";
            this.uploadItemKeyFormat = "{0}-{1}-" + queueName + "-uploaditem";
            this.locker = new SemaphoreSlim(1, 1);
            this.activeLocker = new object();
            this.AthleteContext = athleteContext;
            this.AuthenticationService = authenticationService;
            this.EventAggregator = eventAggregator;

            // These handlers drive the upload loop: team selection, login, token refresh and going
            // online start it, and logout cancels it.
            this.AthleteContext.PropertyChanged += this.AthleteContext_PropertyChanged;
            this.EventAggregator.GetEvent<LoginEvent>().Subscribe(this.RestartUploads);
            this.EventAggregator.GetEvent<LoginTokenRefreshEvent>().Subscribe(this.RestartUploads);
            this.EventAggregator.GetEvent<LogoutEvent>().Subscribe(this.CancelAllUploads);
            this.EventAggregator.GetEvent<ConnectivityEvent>().Subscribe(this.ConnectivityEventHandler);
        }

        ~UploaderServiceBase()
        {
            this.AthleteContext.PropertyChanged -= this.AthleteContext_PropertyChanged;
            this.EventAggregator.GetEvent<LoginEvent>().Unsubscribe(this.RestartUploads);
            this.EventAggregator.GetEvent<LoginTokenRefreshEvent>().Unsubscribe(this.RestartUploads);
            this.EventAggregator.GetEvent<LogoutEvent>().Unsubscribe(this.CancelAllUploads);
            this.EventAggregator.GetEvent<ConnectivityEvent>().Unsubscribe(this.ConnectivityEventHandler);
        }

        public UploadStatus CurrentStatus
        {
            get => this.currentStatus;
            set => this.SetProperty(ref this.currentStatus, value);
        }

        /// <summary>
        /// Number of the selected team's items waiting for upload
        /// </summary>
        public int UploadCount
        {
            get => this.uploadCount;
            private set => this.SetProperty(ref this.uploadCount, value);
        }

        protected AthleteContext AthleteContext { get; }

        protected IAuthenticationService AuthenticationService { get; }

        protected IEventAggregator EventAggregator { get; }

        /// <summary>
        /// Declared async void so event handlers can fire it and go on; UploadAsync catches the
        /// loop's own errors. When a loop already runs or nobody is logged in, the call only
        /// refreshes UploadCount.
        /// </summary>
        public async void RestartUploads()
        {
            await this.UploadAsync();
        }

        public void CancelAllUploads()
        {
            // The running loop stops before its next item, not inside the current API call, and
            // its finally block then restarts uploads. After logout, that restart finds no login
            // and only updates the count.
            this.cancellationTokenSource?.Cancel();
        }

        public async Task DeletePendingUploads(Guid teamId)
        {
            // The status stays Deleting until a later loop sets Uploading and then None, because
            // the loop's finally block resets only Uploading.
            this.CurrentStatus = UploadStatus.Deleting;
            await this.ChangeQueueAsync(teamId, queue =>
            {
                foreach (var itemId in queue)
                {
                    // Item removals are fired without waiting and their errors are ignored. A loop
                    // that still reaches a removed item finds null and drops its id.
                    BlobCache.Secure.InvalidateObject<TItem>(string.Format(this.uploadItemKeyFormat, teamId, itemId)).Subscribe(_ => { }, _ => { });
                }

                queue.Clear();
            });
        }

        /// <summary>
        /// Keeps the item in the team's queue and starts the upload
        /// </summary>
        protected async Task<bool> QueueItemAsync(Guid teamId, Guid itemId, TItem item)
        {
            if (teamId == Guid.Empty || itemId == Guid.Empty || item == null)
            {
                Serilog.Log.Error("{Uploader}.QueueItemAsync: Invalid inputs", this.GetType().Name);
                return false;
            }

            try
            {
                // The item is written before its id enters the queue, because a loop that read the
                // id first would find no item and drop the id.
                await BlobCache.Secure.InsertObject(string.Format(this.uploadItemKeyFormat, teamId, itemId), item).ToTask();
                await this.ChangeQueueAsync(teamId, queue =>
                {
                    // Removing before adding moves a re-queued id to the end without duplicating
                    // it; for example, [A, B] with A queued again gives [B, A].
                    queue.Remove(itemId);
                    queue.Add(itemId);
                });
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "{Uploader}.QueueItemAsync Failed:", this.GetType().Name);
                return false;
            }

            // True means the item was stored and the upload started, not that it was uploaded.
            this.RestartUploads();
            return true;
        }

        /// <summary>
        /// Sends one queued item to the API
        /// </summary>
        /// <returns>whether the API took it</returns>
        protected abstract Task<bool> UploadItemAsync(TeamRegion teamRegion, TItem item);

        private async Task UploadAsync()
        {
            // The team is read once, so a loop keeps uploading the team that was selected when it
            // started.
            var teamRegion = this.AthleteContext.SelectedTeamRegion;
            if (!teamRegion.IsValid)
            {
                return;
            }

            var teamId = teamRegion.TeamId;
            bool start;
            lock (this.activeLocker)
            {
                start = !this.isActive && this.AuthenticationService.IsLoggedIn;
                if (start)
                {
                    this.isActive = true;
                    this.cancellationTokenSource = new CancellationTokenSource();
                }
            }

            if (!start)
            {
                // When no loop is started, the count is still refreshed for the selected team.
                this.UploadCount = (await this.GetQueueAsync(teamId)).Count;
                return;
            }

            // Copied into a local because the field is cleared in finally and may be replaced by a
            // later loop.
            var cancellationToken = this.cancellationTokenSource.Token;
            try
            {
                this.CurrentStatus = UploadStatus.Uploading;
                while (!cancellationToken.IsCancellationRequested)
                {
                    var queue = await this.GetQueueAsync(teamId);
                    this.UploadCount = queue.Count;
                    if (queue.Count == 0)
                    {
                        break;
                    }

                    // Items go in queue order. A failed upload stops the loop and leaves the item
                    // at the head, so later items wait until a restart retries it.
                    var itemId = queue[0];
                    var key = string.Format(this.uploadItemKeyFormat, teamId, itemId);
                    var item = await BlobCache.Secure.GetOrCreateObject<TItem>(key, () => null).ToTask();
                    // A missing item (null) is treated as done: its key is removed and its id
                    // dropped, as for an uploaded item.
                    if (item != null && !await this.UploadItemAsync(teamRegion, item))
                    {
                        Serilog.Log.Warning("{Uploader}: {itemId} not uploaded, kept for later", this.GetType().Name, itemId);
                        break;
                    }

                    await BlobCache.Secure.InvalidateObject<TItem>(key).ToTask();
                    await this.ChangeQueueAsync(teamId, q => q.Remove(itemId));
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "{Uploader}.UploadAsync Failed:", this.GetType().Name);
            }
            finally
            {
                bool restart;
                lock (this.activeLocker)
                {
                    // A cancelled run restarts. After a team change, CancelAllUploads and then
                    // RestartUploads run; the second call finds this loop still active, so this
                    // restart is what starts the loop for the new team.
                    restart = this.cancellationTokenSource.IsCancellationRequested;
                    this.isActive = false;
                    this.cancellationTokenSource = null;
                }

                // Only Uploading is reset, so a Deleting status set during the loop is kept.
                if (this.CurrentStatus == UploadStatus.Uploading)
                {
                    this.CurrentStatus = UploadStatus.None;
                }

                if (restart)
                {
                    this.RestartUploads();
                }
            }
        }

        private void AthleteContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(this.AthleteContext.SelectedTeamRegion))
            {
                this.CancelAllUploads();
                this.RestartUploads();
            }
        }

        private void ConnectivityEventHandler(bool online)
        {
            if (online)
            {
                this.RestartUploads();
            }
        }

        private async Task<List<Guid>> GetQueueAsync(Guid teamId)
        {
            // A missing list reads as null and becomes an empty list, and the copy lets callers
            // change it freely.
            var queue = await BlobCache.Secure.GetOrCreateObject<IEnumerable<Guid>>(string.Format(this.uploadListKeyFormat, teamId), () => null).ToTask();
            return queue?.ToList() ?? new List<Guid>();
        }

        private async Task ChangeQueueAsync(Guid teamId, Action<List<Guid>> change)
        {
            List<Guid> queue;
            // Without the semaphore, two changes reading the same list could each write it back
            // and lose the other's change, for example a newly queued id lost while the loop
            // removes another.
            await this.locker.WaitAsync();
            try
            {
                queue = await this.GetQueueAsync(teamId);
                change(queue);
                // Stored as IEnumerable<Guid>, the type GetQueueAsync reads back.
                await BlobCache.Secure.InsertObject(string.Format(this.uploadListKeyFormat, teamId), queue.AsEnumerable()).ToTask();
            }
            finally
            {
                this.locker.Release();
            }

            // UploadCount shows only the selected team's queue; changes to other teams' queues
            // leave it as it is.
            if (teamId == this.AthleteContext.SelectedTeamId)
            {
                this.UploadCount = queue.Count;
            }
        }
    }
}
