/*
 * Adapts delegates to WPF's ICommand: Execute and CanExecute cast the bound parameter to T and
 * pass it to the stored delegates. The non-generic form wraps parameterless delegates by ignoring
 * the parameter.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace SetupLib.Mvvm
{
    public class RelayCommand<T> : ICommand
    {
        readonly Predicate<T> _canExecute;
        readonly Action<T> _execute;

        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// execute is required; a null canExecute makes the command always executable.
        /// </summary>
        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Only commands with a predicate subscribe to CommandManager.RequerySuggested, so WPF
        /// re-queries CanExecute on its requery events; without a predicate the answer never
        /// changes.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (_canExecute != null)
                    CommandManager.RequerySuggested += value;
            }
            remove
            {
                if (_canExecute != null)
                    CommandManager.RequerySuggested -= value;
            }
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // The cast throws InvalidCastException when the parameter is not a T; a null parameter
            // with a value-type T also throws.
            return _canExecute == null ? true : _canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }
    }

    /// <summary>
    /// A RelayCommand&lt;T&gt; whose actions take no parameter. canExecute may be null, which
    /// means the command is always executable.
    /// </summary>
    public class RelayCommand : RelayCommand<object>
    {
        public RelayCommand(Action execute, Func<bool> canExecute)
            : base(parameter => execute(), canExecute == null ? (Predicate<object>)null : parameter => canExecute())
        {
        }
    }
}
