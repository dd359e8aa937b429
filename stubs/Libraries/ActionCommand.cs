// Stand-in for Blend's Microsoft.Expression.Interactivity.Core.ActionCommand (not served here):
// a command that runs the given action.
using System;
using System.Windows.Input;

namespace Microsoft.Expression.Interactivity.Core
{
    public sealed class ActionCommand : ICommand
    {
        private readonly Action _action;

        public ActionCommand(Action action)
        {
            _action = action;
        }

        public event EventHandler CanExecuteChanged = delegate { };

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _action();
        }
    }
}
