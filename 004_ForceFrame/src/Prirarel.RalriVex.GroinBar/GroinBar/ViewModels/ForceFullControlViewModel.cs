/*
 * Adds in-place editing of the single force. EditForceCommand copies the current force into
 * EditableForce and shows the text box, and SetForceCommand writes the edited value into the
 * chosen side of the model, hides the text box and, for two Tag values, publishes a BaselineEvent.
 * IsEditable and IsTextBoxVisible together decide whether editing may start. The constructors pass
 * no aggregator to the base, so the base's publish on flag changes is skipped, and the internal
 * EventAggregator is used only by SetForce.
 */
using MahApps.Metro.Controls.Dialogs;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Models;
using Prism.Commands;
using Prism.Events;
using Reactive.Bindings;
using System.Windows.Input;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    public class ForceFullControlViewModel : ForceControlViewModel
    {
        public ForceFullControlViewModel()
        {
            IsEditable = new ReactiveProperty<bool>(false);
            IsEditable.PropertyChanged += this.IsEditableChanged_EventHandler;

            EditableForce = new ReactiveProperty<double>();
            IsTextBoxVisible = new ReactiveProperty<bool>(false);

            EditForceCommand = new DelegateCommand(this.EditForce, this.CanEditForce);
            SetForceCommand = new DelegateCommand(this.SetForce);
        }

        public ForceFullControlViewModel(ForceSet model, bool isRight = true):this()
        {
            // A null model leaves Force unset, and EditForce then has no value to read.
            Initialize(model, isRight);
        }

        public ForceFullControlViewModel(ForceSet model,string newId, bool isRight = true) : this()
        {
            Initialize(model, newId, isRight);
        }


        ~ForceFullControlViewModel()
        {
            IsEditable.PropertyChanged -= this.IsEditableChanged_EventHandler;
        }


        public ReactiveProperty<bool> IsEditable { get; private set; }

        public ReactiveProperty<double> EditableForce { get; private set; }

        public ReactiveProperty<bool> IsTextBoxVisible { get; private set; }

        public ICommand EditForceCommand { get; private set; }
        public ICommand SetForceCommand { get; private set; }


        internal string Tag { get; set; }
        internal IEventAggregator EventAggregator { get; set; }

        protected override void Initialize(ForceSet model, string newId, bool isRight = true)
        {
            this.Initialize(model, isRight);
            this.ID = new ReactiveProperty<string>(newId);
        }

        private void UpdateModel(double? value)
        {
            // EditableForce supplies a plain double, so a value is present whenever SetForce calls
            // this.
            if (value.HasValue)
            {
                if (isRight)
                {
                    Model.Value.Right = value.Value;
                }
                else
                {
                    Model.Value.Left = value.Value;
                }

                // Re-emits the same model so the Force projection reads it again: with isRight
                // false and a value of 12.5, Left becomes 12.5 and Force reports 12.5.
                Model.ForceNotify();
            }

            RaisePropertyChanged("Force");
        }

        private void SetForce()
        {
            this.UpdateModel(EditableForce.Value);
            IsTextBoxVisible.Value = false;
            ((DelegateCommand)EditForceCommand).RaiseCanExecuteChanged();

            // Any other Tag, including null, publishes nothing; for the two listed tags
            // EventAggregator must have been set, or Publish fails with a null reference.
            switch (Tag)
            {
                case "BaselineAdduction":
                    EventAggregator.GetEvent<Core.Events.BaselineEvent>().Publish(new BaselineEventArgs() { Inner = Model.Value });
                    break;

                case "BaselineAbduction":
                    EventAggregator.GetEvent<Core.Events.BaselineEvent>().Publish(new BaselineEventArgs() { Outer = Model.Value });
                    break;
            }           

            RaisePropertyChanged("Force");
        }

        /// <summary>
        /// DelegateCommand does not watch IsEditable, so this handler prompts bound buttons to
        /// query CanEditForce again.
        /// </summary>
        private void IsEditableChanged_EventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ((DelegateCommand)EditForceCommand).RaiseCanExecuteChanged();
        }

        private bool CanEditForce()
        {
            // For example, editable with the text box hidden gives true; once EditForce shows the
            // box it gives false until SetForce hides it again.
            return IsEditable.Value && !IsTextBoxVisible.Value;
        }

        private void EditForce()
        {
            // Seeds the text box with the current force so that editing starts from the shown
            // value.
            EditableForce.Value = Force.Value;
            IsTextBoxVisible.Value = true;
            ((DelegateCommand)EditForceCommand).RaiseCanExecuteChanged();
        }
    }
}
