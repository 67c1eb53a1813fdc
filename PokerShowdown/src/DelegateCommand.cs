/*
 * Adapts a delegate to WPF's ICommand so a view model can expose an action as a bindable command.
 */
using System;
using System.Windows.Input;

namespace PokerShowdown
{
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _action;

        public DelegateCommand(Action<object> action)
        {
            _action = action;
        }

        public void Execute(object parameter)
        {
            _action.Invoke(parameter);
        }

        public bool CanExecute(object parameter)
        {
            // The command is always enabled, so CanExecuteChanged is never raised.
            return true;
        }

        public event EventHandler CanExecuteChanged;
    }

}
