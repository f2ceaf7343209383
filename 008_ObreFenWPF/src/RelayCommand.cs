/*
 * ICommand from delegates: Execute runs the action with the command parameter, CanExecute asks the
 * optional predicate (no predicate means always executable). CanExecuteChanged rides on
 * CommandManager.RequerySuggested, so InvalidateRequerySuggested refreshes every command.
 */
using System;
using System.Windows.Input;

namespace ObreFen.WPF
{
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter is T value ? value : default(T));

        public void Execute(object parameter) => _execute?.Invoke(parameter is T value ? value : default(T));
    }

    public class RelayCommand : RelayCommand<object>
    {
        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null) : base(execute, canExecute) { }
    }
}
