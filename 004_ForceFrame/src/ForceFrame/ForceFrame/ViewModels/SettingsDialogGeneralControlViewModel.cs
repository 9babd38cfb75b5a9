/*
 * Connects the test context's nullable IsFullListOfRotationPositions to two booleans:
 * IsRotationPositionVisible means a value is present, and IsRotationPositionFullList holds that
 * value. Changes on either side flow to the other. The syncToModel flag stops the booleans from
 * writing back while they are being set from the context, which prevents a feedback loop.
 * Frequency is synchronized in both directions, and selection enabled is read-only.
 */
using Prirarel.RalriVex.Core.Constants;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reactive.Linq;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prirarel.RalriVex.Core;
using Prirarel.RalriVex.Core.Contexts;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    internal class SettingsDialogGeneralControlViewModel : BindableBase, INavigationAware
    {
        private readonly GroinBarTestContext groinBarTestContext;
        /// <summary>
        /// Cleared only while GroinBarTestContext_PropertyChanged assigns the booleans, so their
        /// handlers skip writing to the context.
        /// </summary>
        private bool syncToModel = true;

        public bool IsMaster { get; } = Branch.Current.IsMaster;
        public IReadOnlyCollection<int> AvailableDeviceFrequencies { get; }
        public ReactiveProperty<int> DeviceFrequency { get; }
        public ReadOnlyReactivePropertySlim<bool> IsSelectionEnabled { get; }
        public ReactivePropertySlim<bool> IsRotationPositionVisible { get; }
        public ReactivePropertySlim<bool> IsRotationPositionFullList { get; }

        /// <summary>
        /// Creates the two booleans and hooks their handlers. Without a context those handlers do
        /// nothing because of their null check.
        /// </summary>
        public SettingsDialogGeneralControlViewModel()
        {
            this.IsRotationPositionVisible = new ReactivePropertySlim<bool>();
            this.IsRotationPositionVisible.PropertyChanged += this.IsRotationPositionVisible_PropertyChanged;

            this.IsRotationPositionFullList = new ReactivePropertySlim<bool>();
            this.IsRotationPositionFullList.PropertyChanged += this.IsRotationPositionFullList_PropertyChanged;
        }

        public SettingsDialogGeneralControlViewModel(GroinBarTestContext groinBarTestContext)
            : this()
        {
            this.groinBarTestContext = groinBarTestContext;

            // Synchronized in both directions, so picking a frequency writes Frequency back to the
            // context.
            this.DeviceFrequency = this.groinBarTestContext
                .ToReactivePropertyAsSynchronized(t => t.Frequency);

            this.AvailableDeviceFrequencies = this.groinBarTestContext.AvailableFrequencies;

            this.IsSelectionEnabled = this.groinBarTestContext
                .ObserveProperty(t => t.IsSelectionEnabled, true)
                .ToReadOnlyReactivePropertySlim();

            // Seeds the booleans from the current context value before subscribing, so the page
            // opens showing the stored setting.
            this.GroinBarTestContext_PropertyChanged(this,
                new PropertyChangedEventArgs(nameof(this.groinBarTestContext.IsFullListOfRotationPositions)));

            this.groinBarTestContext.PropertyChanged += this.GroinBarTestContext_PropertyChanged;
        }

        ~SettingsDialogGeneralControlViewModel()
        {
            this.IsRotationPositionVisible.PropertyChanged -= this.IsRotationPositionVisible_PropertyChanged;
            this.IsRotationPositionFullList.PropertyChanged -= this.IsRotationPositionFullList_PropertyChanged;

            if (this.groinBarTestContext != null)
            {
                this.groinBarTestContext.PropertyChanged -= this.GroinBarTestContext_PropertyChanged;
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            Core.Services.DiagnosticsClient.TrackPageView("SettingsDialogGeneralControl");
        }

        /// <summary>
        /// Example: when the context holds false, checking full list writes true.
        /// </summary>
        private void IsRotationPositionFullList_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.groinBarTestContext != null && this.syncToModel)
            {
                this.groinBarTestContext.IsFullListOfRotationPositions = this.IsRotationPositionFullList.Value;
            }
        }

        /// <summary>
        /// Checking visibility writes true to the context rather than the current full-list value.
        /// Unchecking writes null, which the context's change event turns back into
        /// IsRotationPositionVisible false under the guard.
        /// </summary>
        private void IsRotationPositionVisible_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.groinBarTestContext != null && this.syncToModel)
            {
                this.groinBarTestContext.IsFullListOfRotationPositions =
                    this.IsRotationPositionVisible.Value ? true : (bool?)null;
            }
        }

        /// <summary>
        /// Example: null sets visibility false and leaves IsRotationPositionFullList unchanged,
        /// while false sets visibility true and full list false.
        /// </summary>
        private void GroinBarTestContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(GroinBarTestContext.IsFullListOfRotationPositions))
            {
                if (this.groinBarTestContext.IsFullListOfRotationPositions.HasValue)
                {
                    this.syncToModel = false;
                    this.IsRotationPositionVisible.Value = true;
                    this.IsRotationPositionFullList.Value =
                        this.groinBarTestContext.IsFullListOfRotationPositions.Value;
                    this.syncToModel = true;
                }
                else
                {
                    this.syncToModel = false;
                    this.IsRotationPositionVisible.Value = false;
                    this.syncToModel = true;
                }
            }
        }
    }
}
