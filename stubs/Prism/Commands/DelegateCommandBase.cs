// Stands in for Prism (Prism.Core): Prism.Commands.DelegateCommandBase, written from this code's callers.
using System;
using System.Linq.Expressions;
using System.Threading;
using System.Windows.Input;

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        private readonly SynchronizationContext synchronizationContext = SynchronizationContext.Current;

        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            var handler = this.CanExecuteChanged;
            if (handler == null)
            {
                return;
            }

            if (this.synchronizationContext != null && this.synchronizationContext != SynchronizationContext.Current)
            {
                this.synchronizationContext.Post(_ => handler(this, EventArgs.Empty), null);
            }
            else
            {
                handler(this, EventArgs.Empty);
            }
        }

        void ICommand.Execute(object parameter) => this.Execute(parameter);

        bool ICommand.CanExecute(object parameter) => this.CanExecute(parameter);

        protected abstract void Execute(object parameter);

        protected abstract bool CanExecute(object parameter);

        /// <summary>Re-raises CanExecuteChanged whenever a property of the chain (e.g. () => this.IsRunning.Value) changes.</summary>
        protected void ObservesPropertyInternal<T>(Expression<Func<T>> propertyExpression)
        {
            // Prism throws ArgumentException when the same property expression is observed twice
            // on one command, and this stub does not check for that.
            PropertyObserver.Observes(propertyExpression.Body, this.RaiseCanExecuteChanged);
        }
    }
}
