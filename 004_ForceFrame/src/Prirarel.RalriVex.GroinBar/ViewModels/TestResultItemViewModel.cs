/*
 * Holds one result row's index and the force-set view model attached to it, and exposes that view
 * model's left and right force-enable flags. When the view model is replaced, it raises change
 * notifications for both flags and forces them to re-notify, so bindings switch to the new
 * instance's values.
 */
using Prism.Mvvm;
using Reactive.Bindings;
using System;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    public class TestResultItemViewModel : BindableBase
    {
        private int index;
        public int Index { get => index; set => SetProperty(ref index, value); }

        private ForceSetControlViewModel forceSetViewModel;
        //Set with ForceSetControlViewModel
        //Returns ForceSetControlViewModel
        public ForceSetControlViewModel ForceSetViewModel 
        {
            get => forceSetViewModel;
            set
            {
                SetProperty(ref forceSetViewModel, value);
                // Raising these makes bindings re-read the getters below, which now resolve to the
                // new view model's properties; ForceNotify then pushes the current value to
                // subscribers even when it equals the previous one.
                RaisePropertyChanged(nameof(IsLeftForceEnabled));
                RaisePropertyChanged(nameof(IsRightForceEnabled));
                if (IsLeftForceEnabled != null) IsLeftForceEnabled.ForceNotify();
                if (IsRightForceEnabled != null) IsRightForceEnabled.ForceNotify();
            }
    }

        /// <summary>
        /// With no force-set view model attached, every read builds a fresh property holding true,
        /// so each read gets a separate instance and the force shows as enabled.
        /// </summary>
        public ReactiveProperty<bool> IsLeftForceEnabled => ForceSetViewModel?.IsLeftForceEnabled ?? new ReactiveProperty<bool>(initialValue: true);
        public ReactiveProperty<bool> IsRightForceEnabled => ForceSetViewModel?.IsRightForceEnabled ?? new ReactiveProperty<bool>(initialValue: true);
    }
}
