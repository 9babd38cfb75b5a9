/*
 * Each RequestResponseEvent item is logged at debug level and pushed into a subject. The subject
 * is buffered into one-second windows, and windows with no items are dropped. Each remaining batch
 * is added to ResponseLog and published as a read-only copy through ResponseLogEvent. That work is
 * posted to the SynchronizationContext captured when the service was created.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Prism.Events;
using Serilog;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    /// <summary>
    /// Keeps the log of the requests, responses and updates published with <see cref="RequestResponseEvent"/>
    /// and hands each second's new items on with <see cref="ResponseLogEvent"/>.
    /// </summary>
    public class ResponseLogService : IResponseLogService
    {
        private static readonly TimeSpan PublishPeriod = TimeSpan.FromSeconds(1);

        private readonly IEventAggregator eventAggregator;
        private readonly SynchronizationContext synchronizationContext;
        private readonly Subject<IResponseLogItem> newItems;

        public ResponseLogService(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
            // Captured in the constructor. It is null when the service is created on a thread
            // without a context, and batches are then handled on the buffer's timer thread.
            this.synchronizationContext = SynchronizationContext.Current;
            this.ResponseLog = new ObservableCollection<IResponseLogItem>();
            this.newItems = new Subject<IResponseLogItem>();
            // A time-based Buffer emits a list every second even when nothing came in; the Where
            // drops those empty lists, so no empty batch is published.
            this.newItems
                .Buffer(PublishPeriod)
                .Where(items => items.Count > 0)
                .Subscribe(this.PublishResponseLog);

            this.eventAggregator.GetEvent<RequestResponseEvent>().Subscribe(this.RequestResponseEventHandler);
        }

        ~ResponseLogService()
        {
            this.eventAggregator.GetEvent<RequestResponseEvent>().Unsubscribe(this.RequestResponseEventHandler);
        }

        public ObservableCollection<IResponseLogItem> ResponseLog { get; }

        private void RequestResponseEventHandler(IResponseLogItem item)
        {
            // Null items are neither logged nor buffered.
            if (item == null)
            {
                return;
            }

            Log.Debug(item.ToLogString());
            this.newItems.OnNext(item);
        }

        // The log is shown by a window: it changes on the thread that made the service (the UI thread in the programs).
        private void PublishResponseLog(IList<IResponseLogItem> items)
        {
            void Publish(object state)
            {
                foreach (var item in items)
                {
                    this.ResponseLog.Add(item);
                }

                // ToList copies the batch, so subscribers get a read-only list detached from the
                // buffer's list.
                this.eventAggregator.GetEvent<ResponseLogEvent>().Publish(items.ToList().AsReadOnly());
            }

            if (this.synchronizationContext == null)
            {
                Publish(null);
            }
            else
            {
                // Post is asynchronous: the items reach ResponseLog some time after this returns.
                this.synchronizationContext.Post(Publish, null);
            }
        }
    }
}
