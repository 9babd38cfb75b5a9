/*
 * Holds the schedule dates of a training program being built and talks to the builder through
 * TrainingProgramSchedulesEvent in both directions. An incoming event with IsSelectionVisible true
 * replaces the dates and shows the picker; ToggleDate adds or removes a day; Confirm hides the
 * picker and publishes the dates with IsSelectionVisible false. Since this view model subscribes
 * to the same event, its own confirmation also reaches its handler, where the false flag makes it
 * return without touching the dates.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prirarel.RalriVex.Core.Events;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    /// <summary>
    /// The schedule (dates) of the training program being built: shown on <see cref="TrainingProgramSchedulesEvent"/>,
    /// hands the chosen dates back with the same event.
    /// </summary>
    internal class TrainingProgramBuilderSchedulesControlViewModel : BindableBase
    {
        private readonly IEventAggregator eventAggregator;
        private bool isSelectionVisible;

        public TrainingProgramBuilderSchedulesControlViewModel()
        {
            this.ScheduleDateTimes = new ObservableCollection<DateTime>();
            this.ToggleDateCommand = new DelegateCommand<DateTime?>(this.ToggleDate);
            this.ConfirmCommand = new DelegateCommand(this.Confirm);
        }

        public TrainingProgramBuilderSchedulesControlViewModel(IEventAggregator eventAggregator) : this()
        {
            this.eventAggregator = eventAggregator;
            this.eventAggregator.GetEvent<TrainingProgramSchedulesEvent>().Subscribe(this.TrainingProgramSchedulesEventHandler);
        }

        public bool IsSelectionVisible
        {
            get => this.isSelectionVisible;
            set => this.SetProperty(ref this.isSelectionVisible, value);
        }

        public ObservableCollection<DateTime> ScheduleDateTimes { get; }

        public ICommand ToggleDateCommand { get; }

        public ICommand ConfirmCommand { get; }

        private void TrainingProgramSchedulesEventHandler(TrainingProgramSchedulesEventArgument arg)
        {
            // Only requests to show the picker are handled; a null argument or IsSelectionVisible
            // false is ignored.
            if (arg?.IsSelectionVisible != true)
            {
                return;
            }

            this.ScheduleDateTimes.Clear();
            foreach (var dateTime in arg.ScheduleDateTimes ?? Enumerable.Empty<DateTime>())
            {
                this.ScheduleDateTimes.Add(dateTime);
            }

            this.IsSelectionVisible = true;
        }

        private void ToggleDate(DateTime? date)
        {
            if (date == null)
            {
                return;
            }

            // Dates match by day only, e.g. toggling a day at 14:00 removes the entry stored for
            // that day.
            var existing = this.ScheduleDateTimes.FirstOrDefault(d => d.Date == date.Value.Date);
            if (existing != default(DateTime))
            {
                this.ScheduleDateTimes.Remove(existing);
            }
            else
            {
                // New entries are stored at midnight with the time dropped, so a later toggle of
                // the same day finds them.
                this.ScheduleDateTimes.Add(date.Value.Date);
            }
        }

        private void Confirm()
        {
            this.IsSelectionVisible = false;
            // ToList publishes a separate list, so the receiver does not share this collection
            // with the picker.
            this.eventAggregator.GetEvent<TrainingProgramSchedulesEvent>().Publish(new TrainingProgramSchedulesEventArgument
            {
                IsSelectionVisible = false,
                ScheduleDateTimes = this.ScheduleDateTimes.ToList()
            });
        }
    }
}
