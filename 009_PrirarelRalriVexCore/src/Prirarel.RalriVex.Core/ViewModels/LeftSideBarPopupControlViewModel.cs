/*
 * Turns two event-aggregator events into messages on one PopupViewModel. A LeftBarPopupEvent
 * payload goes straight to the popup. A batch of response-log items is filtered to the notified
 * entries, and each entry is formatted from a resource string chosen by its error and response
 * flags. The results are joined into a single popup whose display time depends on whether any item
 * failed. Subscriptions are made in the constructor that takes the aggregator and removed in the
 * finalizer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Events;
using Prism.Mvvm;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Helpers;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.ViewModels
{
    public class LeftSideBarPopupControlViewModel : BindableBase
    {
        private readonly IEventAggregator eventAggregator;

        /// <summary>
        /// The injecting constructor chains to this one, so PopupViewModel is set whichever
        /// constructor is used.
        /// </summary>
        public LeftSideBarPopupControlViewModel()
        {
            PopupViewModel = new PopupViewModel { OwnerName = nameof(LeftSideBarPopupControlViewModel) };
        }

        public LeftSideBarPopupControlViewModel(IEventAggregator eventAggregator)
            : this()
        {
            this.eventAggregator = eventAggregator;

            // RegisterEvent
            this.eventAggregator.GetEvent<LeftBarPopupEvent>().Subscribe(this.LeftBarPopupEventHandler);
            this.eventAggregator.GetEvent<ResponseLogEvent>().Subscribe(this.ResponseLogEventHandler);
        }

        /// <summary>
        /// Uses ?. because an instance built with the parameterless constructor has no aggregator
        /// and never subscribed.
        /// </summary>
        ~LeftSideBarPopupControlViewModel()
        {
            // UnregisterEvent
            eventAggregator?.GetEvent<ResponseLogEvent>().Unsubscribe(this.ResponseLogEventHandler);
            eventAggregator?.GetEvent<LeftBarPopupEvent>().Unsubscribe(this.LeftBarPopupEventHandler);
        }

        public PopupViewModel PopupViewModel { get; }

        private void LeftBarPopupEventHandler((string message, bool localize, TimeSpan? period, object[] args) e)
        {
            PopupViewModel.ShowPopup(e.message, e.localize, e.period, e.args);
        }

        private void ResponseLogEventHandler(IReadOnlyList<IResponseLogItem> items)
        {
            if (items == null || items.Count == 0)
            {
                return;
            }

            // 感性中のメッセージを組み立てる
            var messages = items
                .Where(info => info.IsNotified)
                .Select(info =>
                {
                    // Picks one of four resource keys from the two flags, for example IsError true
                    // and IsResponse false gives "RequestError".
                    var name = info.IsError
                        ? (info.IsResponse
                            ? "ResponseError"
                            : "RequestError")
                        : (info.IsResponse
                            ? "ResponseOk"
                            : "RequestOk");
                    // Format arguments are {0} Source, {1} Status and {2} StatusValue, where a
                    // null StatusValue is formatted as its type's default value.
                    return string.Format(StringUtils.GetAppResourceString(name, name), info.Source, info.Status, info.StatusValue.GetValueOrDefault());
                })
                .ToList();

            // 通知すべきメッセージがなければ処理切り上げ
            if (messages.Count == 0)
            {
                return;
            }

            // いずれか失敗してたら15秒、全部成功してたら5秒表示する
            var period = items.Any(info => info.IsError)
                ? TimeSpan.FromSeconds(15)
                : TimeSpan.FromSeconds(5);
            // The text is already resolved from resources, so localize is false, and the lines are
            // joined with CRLF.
            PopupViewModel.ShowPopup(string.Join("\r\n", messages), localize: false, period);
        }
    }
}
