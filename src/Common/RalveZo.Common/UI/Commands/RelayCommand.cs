/*
 * ICommand that forwards Execute and CanExecute to delegates given at construction. A null execute
 * action is refused, a null predicate makes the command always executable, and re-query
 * notifications come from WPF's CommandManager.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace RalveZo.Common.UI.Commands
{
    public partial class RelayCommand : ICommand
    {
        public RelayCommand(Action<object> execute) : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            _execute = execute;
            _canExecute = canExecute;
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers join CommandManager.RequerySuggested, so CanExecute is re-checked whenever
            // WPF suggests a re-query; this class never raises the event itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
