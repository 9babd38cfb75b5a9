// Stands in for Prism (Prism.Core): Prism.Commands.CompositeCommand, written from this code's callers
// (RegisterCommand): executes all registered commands; can execute when all of them can.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Prism.Commands
{
    public class CompositeCommand : ICommand
    {
        private readonly List<ICommand> registeredCommands = new List<ICommand>();

        public event EventHandler CanExecuteChanged;

        public void RegisterCommand(ICommand command)
        {
            this.registeredCommands.Add(command);
            command.CanExecuteChanged += (sender, e) => this.CanExecuteChanged?.Invoke(this, e);
            this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return this.registeredCommands.Count > 0 && this.registeredCommands.All(c => c.CanExecute(parameter));
        }

        public void Execute(object parameter)
        {
            foreach (var command in this.registeredCommands.ToArray())
            {
                command.Execute(parameter);
            }
        }
    }
}
