/*
 * Holds the latest NordBord or groin bar test data published through the event aggregator and
 * uploads it through the injected uploader service when SendApiCommand runs. Which payload is sent
 * depends both on which data field is set and on the service's concrete type. Progress is kept as
 * a timestamped log in Status, and ApiResult holds the upload outcome only until the status line
 * is written.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Serilog;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.Core.ViewModels
{
    internal class DataUploaderApiControlViewModel : BindableBase, INavigationAware
    {
        private readonly IDataUploaderService dataUploaderService;
        private readonly IEventAggregator eventAggregator;
        /// <summary>
        /// Backing log for Status; each non-null assignment appends one line.
        /// </summary>
        private readonly StringBuilder status;

        private bool? apiResult;

        private NordBordTestData nordBordData;
        private GroinBarTestData groinBarData;

        public DataUploaderApiControlViewModel()
        {
            status = new StringBuilder();

            SendApiCommand = new DelegateCommand(SendApi, CanSendApi)
                .ObservesProperty(() => NordBordData)
                .ObservesProperty(() => GroinBarData);
        }

        public DataUploaderApiControlViewModel(IDataUploaderService dataUploaderService, IEventAggregator eventAggregator)
            : this()
        {
            this.dataUploaderService = dataUploaderService;
            this.eventAggregator = eventAggregator;

            this.eventAggregator.GetEvent<NordBordDataUploaderEvent>()
                .Subscribe(NordBordDataUploaderEventHandler);

            this.eventAggregator.GetEvent<GroinBarDataUploaderEvent>()
                .Subscribe(GroinBarDataUploaderEventHandler);
        }

        /// <summary>
        /// The null-conditional access covers instances built with the parameterless constructor,
        /// which have no aggregator.
        /// </summary>
        ~DataUploaderApiControlViewModel()
        {
            eventAggregator?.GetEvent<NordBordDataUploaderEvent>()
               .Unsubscribe(NordBordDataUploaderEventHandler);

            eventAggregator?.GetEvent<GroinBarDataUploaderEvent>()
                .Unsubscribe(GroinBarDataUploaderEventHandler);

            nordBordData = null;
            groinBarData = null;
        }

        public bool? ApiResult
        {
            get => apiResult;
            set => SetProperty(ref apiResult, value);
        }

        /// <summary>
        /// Assigning null empties the log. Any other text is appended as one line prefixed with the
        /// current local time. Every assignment raises the change.
        /// </summary>
        public string Status
        {
            get => status.ToString();
            private set
            {
                if (value == null)
                    status.Clear();
                else
                    status.AppendLine($"{DateTime.Now}: {value}");
                RaisePropertyChanged(nameof(Status));
            }
        }

        /// <summary>
        /// Private, yet setting it raises PropertyChanged, so SendApiCommand's observers re-check
        /// CanSendApi.
        /// </summary>
        private GroinBarTestData GroinBarData
        {
            get => groinBarData;
            set => SetProperty(ref groinBarData, value);
        }

        private NordBordTestData NordBordData
        {
            get => nordBordData;
            set => SetProperty(ref nordBordData, value);
        }

        public ICommand SendApiCommand { get; }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            NordBordData = null;
            GroinBarData = null;
            Status = null;
            ApiResult = null;
        }

        private bool CanSendApi()
        {
            return nordBordData != null
                || groinBarData != null;
        }

        /// <summary>
        /// If no branch matches, such as NordBord data with a groin bar service, ApiResult keeps
        /// its prior value, normally null after the last send, and the status reads Failed to
        /// upload. The groin bar call also passes the test position.
        /// </summary>
        private async void SendApi()
        {
            Status = "Uploading...";

            if (nordBordData != null && dataUploaderService is NordBordDataUploaderService)
            {
                ApiResult = await dataUploaderService.QueueAsync(
                    nordBordData.ForceTrace,
                    nordBordData.TestSummary,
                    nordBordData.UseMaxAsBaseline ?? false,
                    nordBordData.TeamId ?? Guid.Empty,
                    nordBordData.TestSummary.AthleteId,
                    nordBordData.TestSummary.TestId);
            }
            else if (groinBarData != null && dataUploaderService is GroinBarDataUploaderService)
            {
                ApiResult = await dataUploaderService.QueueAsync(
                    groinBarData.ForceTrace,
                    groinBarData.TestSummary,
                    groinBarData.UseMaxAsBaseline ?? false,
                    groinBarData.TeamId ?? Guid.Empty,
                    groinBarData.TestSummary.AthleteId,
                    groinBarData.TestSummary.TestId,
                    groinBarData.TestSummary.TestPositionId);
            }

            // Data is kept after a failure, so the same payload can be sent again. ApiResult is
            // reset so the next send starts from null.
            if (ApiResult == true)
            {
                NordBordData = null;
                GroinBarData = null;
                Status = "Sent properly";
            }
            else Status = "Failed to upload";

            ApiResult = null;
        }

        /// <summary>
        /// A null payload clears the status log as well as the data.
        /// </summary>
        private void NordBordDataUploaderEventHandler(NordBordTestData e)
        {
            NordBordData = e;

            Status = e == null ? null : "Nordbord data received";
        }

        private void GroinBarDataUploaderEventHandler(GroinBarTestData e)
        {
            GroinBarData = e;

            Status = e == null ? null : "ForceFrame data received";
        }
    }
}
