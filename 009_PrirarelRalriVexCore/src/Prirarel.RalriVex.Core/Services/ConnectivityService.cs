/*
 * Tracks whether the machine is online as a nullable flag that stays null until something sets it.
 * The event-aggregator constructor subscribes to network address changes and schedules a first
 * ping check after five seconds. Other code, such as the cloud API service, can set IsOnline
 * directly, and the ping result is applied only if nothing has set it by then. The setter
 * publishes a ConnectivityEvent and a log entry only when the value actually changes.
 */
using Akavache;
using Prism.Events;
using Serilog;
using System;
using System.Net.NetworkInformation;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    public class ConnectivityService : IConnectivityService
    {
        #region construction

        /// <summary>
        /// Subscribes to nothing and runs no check. Because eventAggregator stays null, the setter
        /// publishes nothing.
        /// </summary>
        public ConnectivityService()
        {

        }

        public ConnectivityService(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
            addressChangedEventHandler = new NetworkAddressChangedEventHandler(AddressChangedCallback);
            NetworkChange.NetworkAddressChanged += addressChangedEventHandler;
            CheckIsOnline();
        }

        ~ConnectivityService()
        {
            NetworkChange.NetworkAddressChanged -= addressChangedEventHandler;
        }

        #endregion

        #region properties

        public bool? IsOnline
        {
            get
            {
                return isOnline;
            }

            set
            {
                var oldValue = isOnline;
                if (SetProperty(ref isOnline, value, null))
                {
                    // Null is published as offline. The last LogInfo argument is false only on the
                    // first change from null to true.
                    var newValue = value == true;
                    eventAggregator?.GetEvent<ConnectivityEvent>()?.Publish(newValue);
                    eventAggregator?
                        .GetEvent<RequestResponseEvent>()?
                        .Publish(new LogInfo("Connectivity", null, newValue ? "Online" : "Offline", newValue ? "Detected Online" : "Detected Offline", !newValue, oldValue.HasValue || !newValue));

                }
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// Pings only the host part of the address, with a 50-second timeout, a 32-byte zero
        /// buffer, TTL 128 and don't-fragment set. Any exception gives false.
        /// </summary>
        private static async Task<bool> CheckPingAsync(string url = null)
        {
            if (string.IsNullOrEmpty(url))
            {
                url = "https://www.vendor-site.example/";
            }

            var retVal = false;

            try
            {
                var theUri = new Uri(url);
                var host = theUri.Host;

                var options = new PingOptions(128, true);
                var buffer = new byte[32];
                var ping = new Ping();
                var reply = await ping.SendPingAsync(host, 50000, buffer, options);
                retVal = reply.Status == IPStatus.Success;
            }
            catch (Exception e)
            {
                Log.Error(e, "CheckPingAsync Error.");
            }

            return retVal;
        }

        /// <summary>
        /// Re-checks HasValue after the ping, so a value set while it was running wins over the
        /// ping result.
        /// </summary>
        private async void CheckIsOnline()
        {
            await Task.Delay(5000);
            if (IsOnline.HasValue)
            {
                return;
            }

            var result = await CheckPingAsync();
            if (IsOnline.HasValue == false)
            {
                IsOnline = result;
            }
        }

        private readonly object addressChangeLocker = new object();

        /// <summary>
        /// The guard flag under the lock drops address-change events that arrive while a check is
        /// running. Each check waits 15 seconds for the network to settle before pinging.
        /// </summary>
        private async void AddressChangedCallback(object sender, EventArgs e)
        {
            lock (addressChangeLocker)
            {
                if (isAddressChangeActive)
                {
                    return;
                }

                isAddressChangeActive = true;
            }

            try
            {
                await Task.Delay(15000);
                var result = await CheckPingAsync();
                var wasResult = result;

                Application.Current.Dispatcher.Invoke(() =>
                {
                    // When the value is unchanged, the setter would publish nothing, so the events
                    // are published here directly.
                    if (IsOnline == wasResult)
                    {
                        eventAggregator?.GetEvent<ConnectivityEvent>()?.Publish(wasResult);
                        eventAggregator?
                            .GetEvent<RequestResponseEvent>()?
                            .Publish(new LogInfo("Connectivity", null, wasResult ? "Online" : "Offline", "Detected Address Change", !wasResult, true));
                    }
                    else
                    {
                        IsOnline = wasResult;
                    }
                });
            }
            finally
            {
                lock (addressChangeLocker)
                {
                    isAddressChangeActive = false;
                }
            }
        }

        private bool SetProperty<T>(ref T storage, T value, Action onChanged = null)
        {
            // Equality uses object.Equals, so null equals null and boxed booleans compare by
            // value.
            if (object.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            onChanged?.Invoke();
            return true;
        }
        #endregion

        #region fields
        private readonly IEventAggregator eventAggregator;
        private readonly NetworkAddressChangedEventHandler addressChangedEventHandler;
        private bool? isOnline;
        private bool isAddressChangeActive = false;
        #endregion
    }
}
