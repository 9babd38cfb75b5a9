/*
 * A view model for a left/right data pair that derives ratio and dominant-side values from the
 * model and lets the user edit each side. Editing a side runs in two steps: the Edit command
 * copies the side's value into a text box value and shows the box, then the Set command writes it
 * back as a new ForceSet and hides the box. The IsEditable flag and the box's visibility together
 * decide whether each Edit command can run. Derived subclasses can act after a commit through the
 * Set helper hooks.
 */
using System.ComponentModel;
using System.Reactive.Linq;
using System.Windows.Input;
using Prism.Commands;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.ViewModels
{
    public class DataPairFullControlViewModel : DataPairControlViewModel
    {
        public DataPairFullControlViewModel()
        {
            // Editing starts off, so both Edit commands are disabled until IsEditable becomes
            // true.
            IsEditable = new ReactiveProperty<bool>(false);
            // The Edit commands' CanExecute depends on IsEditable, so each change has to re-query
            // them.
            IsEditable.PropertyChanged += IsEditableChanged_EventHandler;

            EditableLeft = new ReactiveProperty<double>();
            EditableRight = new ReactiveProperty<double>();
            IsLeftTextBoxVisible = new ReactiveProperty<bool>(false);
            IsRightTextBoxVisible = new ReactiveProperty<bool>(false);

            EditLeftCommand = new DelegateCommand(EditLeft, CanEditLeft);
            EditRightCommand = new DelegateCommand(EditRight, CanEditRight);

            SetLeftCommand = new DelegateCommand(SetLeft);
            SetRightCommand = new DelegateCommand(SetRight);
        }

        public DataPairFullControlViewModel(IDataPair model) : this()
        {
            Initialize(model);
        }

        public DataPairFullControlViewModel(IDataPair model, string newId) : this()
        {
            Initialize(model, newId);
        }

        ~DataPairFullControlViewModel()
        {
            IsEditable.PropertyChanged -= IsEditableChanged_EventHandler;
        }

        #region Properties

        public ReadOnlyReactiveProperty<double> LeftRatio { get; private set; }
        public ReadOnlyReactiveProperty<double> RightRatio { get; private set; }
        public ReadOnlyReactiveProperty<Side> Dominant { get; private set; }
        public ReadOnlyReactiveProperty<double> Ratio { get; private set; }
        public ReactiveProperty<bool> IsEditable { get; private set; }
        public ReactiveProperty<double> EditableLeft { get; private set; }
        public ReactiveProperty<double> EditableRight { get; private set; }
        public ReactiveProperty<bool> IsLeftTextBoxVisible { get; private set; }
        public ReactiveProperty<bool> IsRightTextBoxVisible { get; private set; }

        #endregion Properties

        #region Commands

        public ICommand EditLeftCommand { get; private set; }
        public ICommand EditRightCommand { get; private set; }
        public ICommand SetLeftCommand { get; private set; }
        public ICommand SetRightCommand { get; private set; }

        #endregion Commands

        #region Methods

        public override void Initialize(IDataPair model)
        {
            base.Initialize(model);

            if (model is not null)
            {
                // These values exist only when a model is given; with null they stay null.
                // DistinctUntilChanged drops repeats, and RaiseLatestValueOnSubscribe gives each
                // new subscriber the current value.
                Ratio = Model.Select(m => m.Ratio).ToReadOnlyReactiveProperty(mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);

                Dominant = Model.Select(m => m.Dominant).ToReadOnlyReactiveProperty(mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);

                // The ratio shows on the dominant side only. For example, Dominant Right with
                // Ratio 1.2 gives LeftRatio 0.0 and RightRatio 1.2.
                LeftRatio = Model.Select(m => m.Dominant == Side.Left ? m.Ratio : 0.0)
                                 .ToReadOnlyReactiveProperty(mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);

                RightRatio = Model.Select(m => m.Dominant == Side.Right ? m.Ratio : 0.0)
                                  .ToReadOnlyReactiveProperty(mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            }
        }

        protected override void Initialize(IDataPair model, string newId)
        {
            Initialize(model);

            // ID is replaced with a new property holding newId after the model is set up.
            ID = new ReactiveProperty<string>(newId);
        }

        protected void IsEditableChanged_EventHandler(object sender, PropertyChangedEventArgs e)
        {
            ((DelegateCommand)EditLeftCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)EditRightCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Hook that runs after SetLeft has committed the value and hidden the box; it does nothing
        /// here.
        /// </summary>
        protected virtual void SetLeftHelper()
        {
        }

        protected virtual void SetRightHelper()
        {
        }

        private static ForceSet GetNewModel(double? left, double? right, ForceSet baseModel)
        {
            // A fresh ForceSet is built instead of editing the current one. If Model.Value is null
            // or not a ForceSet, the "as" cast yields null and a default ForceSet is used.
            baseModel = baseModel is not null ? new ForceSet(baseModel) : new ForceSet();

            // Only sides that have a value are overwritten. The other side keeps whatever the new
            // ForceSet already holds.
            if (left.HasValue)
            {
                baseModel.Left = left.Value;
            }

            if (right.HasValue)
            {
                baseModel.Right = right.Value;
            }

            return baseModel;
        }

        private void UpdateModel(double? left, double? right)
        {
            // Assigning a new instance to Model.Value is what drives the derived Ratio, Dominant,
            // LeftRatio and RightRatio streams.
            Model.Value = GetNewModel(left, right, Model.Value as ForceSet);
        }

        private void SetLeft()
        {
            UpdateModel(left: EditableLeft.Value, right: null);

            // Hiding the box makes CanEditLeft true again (if IsEditable), so the command must
            // re-query it.
            IsLeftTextBoxVisible.Value = false;
            ((DelegateCommand)EditLeftCommand).RaiseCanExecuteChanged();

            SetLeftHelper();
        }

        private void SetRight()
        {
            UpdateModel(left: null, right: EditableRight.Value);

            IsRightTextBoxVisible.Value = false;
            ((DelegateCommand)EditRightCommand).RaiseCanExecuteChanged();

            SetRightHelper();
        }

        private bool CanEditLeft()
        {
            // Editing is allowed only while editing is enabled and no edit of this side is already
            // open.
            return IsEditable.Value && !IsLeftTextBoxVisible.Value;
        }

        private void EditLeft()
        {
            // The box starts from the current left value, so committing without changes writes the
            // same number back.
            EditableLeft.Value = Left.Value;

            IsLeftTextBoxVisible.Value = true;
            ((DelegateCommand)EditLeftCommand).RaiseCanExecuteChanged();
        }

        private bool CanEditRight()
        {
            return IsEditable.Value && !IsRightTextBoxVisible.Value;
        }

        private void EditRight()
        {
            EditableRight.Value = Right.Value;

            IsRightTextBoxVisible.Value = true;
            ((DelegateCommand)EditRightCommand).RaiseCanExecuteChanged();
        }

        #endregion Methods
    }
}
