/*
 * Holds API requests in a queue and replays them to the server. QueueAsync appends a method, URI
 * and content entry to UploadList and saves the whole list through the storage service.
 * StartUpload runs a background task that loads the list from storage when it is empty and sends
 * the entries in order. It stops at the first failure, exception or cancellation, then drops the
 * sent entries, saves the rest and reloads athletes on the UI dispatcher. Construction or team
 * selection with a non-empty team, login and going online start uploads; logout cancels them.
 * uploadListLock guards list changes and their saving, and taskCount plus the running-task check
 * block a second concurrent upload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Prism.Events;
using Prism.Mvvm;
using Serilog;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Events;

namespace Prirarel.RalriVex.Core.Services
{
    public class OfflineService : BindableBase, IOfflineService
    {
        /// <summary>
        /// One pending request, saved as an element of the whole list. ToString appends the content
        /// on a new line only when it is not null.
        /// </summary>
        public class OfflineMetaData
        {
            public HttpMethod HttpMethod { get; set; }
            public string RequestUri { get; set; }
            public string Content { get; set; }
            public override string ToString() => $"{HttpMethod}: {RequestUri}{(Content != null ? Environment.NewLine + Content : string.Empty)}";
        }

        private readonly AthleteContext athleteContext;
        private readonly IApiService apiService;
        private readonly IAuthenticationService authenticationService;
        private readonly IConnectivityService connectivityService;
        private readonly IEventAggregator eventAggregator;
        private readonly IStorageService storageService;

        /// <summary>
        /// Taken around every in-place change or replacement of the list together with its save, so
        /// the stored copy matches memory.
        /// </summary>
        private readonly object uploadListLock = new object();
        /// <summary>
        /// Replaced on each started upload, so CancelUpload affects only the most recent task.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Incremented before an upload task starts and decremented in its finally block;
        /// StartUpload refuses to start while it is above zero.
        /// </summary>
        private int taskCount;
        private List<OfflineMetaData> uploadList;
        private Task uploadTask;

        public OfflineService()
        {
            this.uploadList = new List<OfflineMetaData>();
            this.taskCount = 0;
        }

        public OfflineService(AthleteContext athleteContext,
                              IApiService apiService,
                              IAuthenticationService authenticationService,
                              IConnectivityService connectivityService,
                              IEventAggregator eventAggregator,
                              IStorageService storageService)
            : this()
        {
            this.athleteContext = athleteContext;
            this.apiService = apiService;
            this.authenticationService = authenticationService;
            this.connectivityService = connectivityService;
            this.eventAggregator = eventAggregator;
            this.storageService = storageService;

            // Starts an upload at once if a team is already selected; later team selections are
            // handled by the PropertyChanged subscription.
            this.athleteContext.PropertyChanged += AthleteContext_PropertyChanged;

            if (this.athleteContext.SelectedTeamId != Guid.Empty)
            {
                StartUpload();
            }

            this.eventAggregator.GetEvent<LoginEvent>().Subscribe(LoginEventHandler);
            this.eventAggregator.GetEvent<LogoutEvent>().Subscribe(LogoutEventHandler);
            this.eventAggregator.GetEvent<ConnectivityEvent>().Subscribe(ConnectivityEventHandler);
        }

        /// <summary>
        /// eventAggregator is null when only the parameterless constructor ran, hence the
        /// null-conditional calls.
        /// </summary>
        ~OfflineService()
        {
            this.eventAggregator?.GetEvent<LoginEvent>().Unsubscribe(LoginEventHandler);
            this.eventAggregator?.GetEvent<LogoutEvent>().Unsubscribe(LogoutEventHandler);
            this.eventAggregator?.GetEvent<ConnectivityEvent>().Unsubscribe(ConnectivityEventHandler);
        }

        public List<OfflineMetaData> UploadList
        {
            get => this.uploadList;
            // SetProperty notifies only when the list reference changes. Adding in place does not
            // notify, which is why QueueAsync raises PropertyChanged itself.
            set => SetProperty(ref this.uploadList, value);
        }

        public void CancelUpload() => this.cancellationTokenSource?.Cancel();

        public async Task QueueAsync(HttpMethod httpMethod, string requestUri, string content)
        {
            // Logs at most the first 10 characters of the content.
            Log.Information($"{nameof(OfflineService)}.{nameof(QueueAsync)}({httpMethod},{requestUri},{(content == null ? null : new string(content.Take(10).ToArray()))}...");
            // Queueing without a login throws instead of storing the request.
            if (!this.authenticationService.IsLoggedIn)
            {
                throw new InvalidOperationException("Not logged in");
            }

            // An empty in-memory list is loaded from storage first, so the new entry is appended
            // to saved entries rather than overwriting them when the list is written back.
            if ((this.UploadList?.Any() ?? false) == false)
            {
                await ReadFromLocal();
            }

            lock (this.uploadListLock)
            {
                this.UploadList.Add(new OfflineMetaData
                                        {
                                            HttpMethod = httpMethod,
                                            RequestUri = requestUri,
                                            Content = content
                                        });
                // The full list is rewritten to storage on every enqueue.
                WriteToLocal(this.UploadList);
            }
            RaisePropertyChanged(nameof(this.UploadList));
        }

        /// <summary>
        /// Returns without starting when the user is not logged in (and then also cancels any
        /// upload), when an earlier task is still running, when connectivity is offline or unknown
        /// (a null IsOnline counts as false), or while taskCount is above zero.
        /// </summary>
        public void StartUpload()
        {
            if (this.authenticationService.IsLoggedIn == false)
            {
                CancelUpload();
                return;
            }

            if ((this.uploadTask != null && this.uploadTask.IsCanceled == false
                                       && this.uploadTask.IsFaulted == false && this.uploadTask.IsCompleted == false)
                || this.connectivityService.IsOnline.GetValueOrDefault() == false
                || this.taskCount > 0)
                return;

            // Counted before Task.Run, so a call arriving before the task body begins already sees
            // a running upload.
            this.taskCount++;
            this.cancellationTokenSource = new CancellationTokenSource();
            var cancelationToken = this.cancellationTokenSource.Token;

            // CancellationToken.None lets the body always run, so the finally decrement always
            // happens. Cancellation is checked per entry inside the loop instead.
            this.uploadTask = Task.Run(async () =>
                                       {
                                           try
                                           {
                                               if ((this.UploadList?.Any() ?? false) == false)
                                               {
                                                   await ReadFromLocal();
                                               }

                                               int index;
                                               // index outlives the loop and counts the entries
                                               // handled before stopping. For example, with 5
                                               // entries and a failure on the third, index ends at
                                               // 2 and only the first two are removed.
                                               for (index = 0; index < this.UploadList.Count; index++)
                                               {
                                                   if (cancelationToken.IsCancellationRequested)
                                                   {
                                                       Log.Debug($"{nameof(OfflineService)}.{nameof(StartUpload)} is cancelled");
                                                       break;
                                                   }

                                                   var metadata = this.UploadList[index];
                                                   // Null entries or entries with an empty URI are
                                                   // skipped but still counted as handled, so the trim
                                                   // removes them.
                                                   if (metadata == null || string.IsNullOrEmpty(metadata.RequestUri))
                                                   {
                                                       continue;
                                                   }
 
                                                   bool result = false;
                                                   try
                                                   {
                                                       // Methods other than Delete and Post leave result
                                                       // false, which stops the loop at that entry.
                                                       if (metadata.HttpMethod == HttpMethod.Delete)
                                                       {
                                                           result = await this.apiService
                                                                            .DeleteAsync(metadata.RequestUri, false);
                                                       }
                                                       else if (metadata.HttpMethod == HttpMethod.Post)
                                                       {
                                                           // A Post with no content is skipped through continue
                                                           // and treated as handled, so it is removed with the
                                                           // sent entries.
                                                           if (string.IsNullOrEmpty(metadata.Content))
                                                           {
                                                                Log.Warning($"{nameof(OfflineService)}.{nameof(StartUpload)} There is no content to Post");
                                                                continue;
                                                           }
                                                           result = await this.apiService
                                                                            .PostContentAsync(metadata.RequestUri,
                                                                                              metadata.Content);
                                                       }
                                                   }
                                                   catch (Exception e)
                                                   {
                                                    Log.Error(e, $"{nameof(OfflineService)}.{nameof(StartUpload)} Task Error:");
                                                       // The entry that threw stays at position index and
                                                       // is retried on the next upload.
                                                       break;
                                                   }

                                                   if (result == false)
                                                   {
                                                    Log.Error($"{nameof(OfflineService)}.{nameof(StartUpload)} Task Failed");
                                                       break;
                                                   }
                                               }

                                               // When nothing was handled (index 0), the list,
                                               // storage and athlete data are left untouched.
                                               if (index > 0)
                                               {
                                                   lock (this.uploadListLock)
                                                   {
                                                       // Skip(index) keeps the failed entry and everything
                                                       // after it, including entries queued during the
                                                       // upload. Assigning a new list raises
                                                       // PropertyChanged.
                                                       this.UploadList = this.uploadList.Skip(index).ToList();
                                                       WriteToLocal(this.UploadList);
                                                   }

                                                   // Athletes are downloaded again because the sent
                                                   // requests may have changed server data.
                                                   RefreshAthletes();
                                               }
                                           }
                                           finally
                                           {
                                               // Runs even when the body throws, so a later
                                               // StartUpload is not blocked for good.
                                               this.taskCount--;
                                           }
                                       }, CancellationToken.None);
        }

        private void AthleteContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to a non-empty team id starts an upload.
            if (e.PropertyName == nameof(this.athleteContext.SelectedTeamId)
                && this.athleteContext.SelectedTeamId != Guid.Empty)
            {
                StartUpload();
            }
        }

        private void RefreshAthletes()
        {
            // BeginInvoke queues the reload on the UI thread without waiting, and the async lambda
            // runs fire-and-forget.
            Application.Current.Dispatcher.BeginInvoke(new Action(async () =>
                                                      {
                                                          await this.athleteContext.LoadAthletes(forceDownload: true);
                                                      }));
        }

        private void LoginEventHandler() => StartUpload();
        private void LogoutEventHandler() => CancelUpload();

        private void ConnectivityEventHandler(bool online)
        {
            // Only a switch to online triggers an upload; offline events do nothing here.
            if (online)
            {
                StartUpload();
            }
        }

        private async Task ReadFromLocal()
        {
            // A null result from storage becomes an empty list, so later Count and Add calls work.
            List<OfflineMetaData> metaDatas = await this.storageService.RetrieveSecureAsync<List<OfflineMetaData>>(true);
            this.UploadList = metaDatas ?? new List<OfflineMetaData>();
        }

        /// <summary>
        /// Replaces the stored copy with the given list as a whole.
        /// </summary>
        private void WriteToLocal(List<OfflineMetaData> metaDatas) => this.storageService.InsertSecure(metaDatas);
    }
}
