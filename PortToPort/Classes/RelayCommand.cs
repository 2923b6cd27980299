/*
 * Adapts two delegates to WPF's ICommand, forwarding CanExecute and Execute to them. A handler
 * added to CanExecuteChanged is stored in a private delegate and also on
 * CommandManager.RequerySuggested, so it fires both on RaiseCanExecuteChanged and on WPF's own
 * requery.
 */
using System;
using System.Windows.Input;

namespace PortToPort.Classes
{
    /// <summary>
    /// A command that hands Execute and CanExecute on to the given delegates.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Raised by RaiseCanExecuteChanged and whenever WPF re-queries its commands.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                _canExecuteChanged += value;
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                // Removal mirrors add, so an unsubscribed handler is left on neither event.
                _canExecuteChanged -= value;
                CommandManager.RequerySuggested -= value;
            }
        }

        private EventHandler _canExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            // With no subscribers the field is null and nothing is raised.
            _canExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
