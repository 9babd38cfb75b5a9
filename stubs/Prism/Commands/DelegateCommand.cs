// Stands in for Prism (Prism.Core): Prism.Commands.DelegateCommand and DelegateCommand<T>, written from this code's callers.
using System;
using System.Linq.Expressions;

namespace Prism.Commands
{
    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action executeMethod;
        private readonly Func<bool> canExecuteMethod;

        public DelegateCommand(Action executeMethod)
            : this(executeMethod, () => true)
        {
        }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            // There is no null check here, whereas Prism's constructor throws
            // ArgumentNullException when either delegate is null.
            this.executeMethod = executeMethod;
            this.canExecuteMethod = canExecuteMethod;
        }

        public void Execute() => this.executeMethod();

        public bool CanExecute() => this.canExecuteMethod();

        protected override void Execute(object parameter) => this.Execute();

        protected override bool CanExecute(object parameter) => this.CanExecute();

        public DelegateCommand ObservesProperty<T>(Expression<Func<T>> propertyExpression)
        {
            this.ObservesPropertyInternal(propertyExpression);
            return this;
        }
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> executeMethod;
        private readonly Func<T, bool> canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod)
            : this(executeMethod, _ => true)
        {
        }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            // Prism also throws InvalidCastException at construction when T is a non-nullable
            // value type, and this stub accepts such a T.
            this.executeMethod = executeMethod;
            this.canExecuteMethod = canExecuteMethod;
        }

        public void Execute(T parameter) => this.executeMethod(parameter);

        public bool CanExecute(T parameter) => this.canExecuteMethod(parameter);

        protected override void Execute(object parameter) => this.Execute((T)parameter);

        protected override bool CanExecute(object parameter) => this.CanExecute((T)parameter);

        public DelegateCommand<T> ObservesProperty<TType>(Expression<Func<TType>> propertyExpression)
        {
            this.ObservesPropertyInternal(propertyExpression);
            return this;
        }
    }
}
