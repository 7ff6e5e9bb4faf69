/*
 * An ICommand that runs an async delegate and blocks itself while that delegate runs. ExecuteAsync
 * sets a busy flag and raises CanExecuteChanged so that bound controls query CanExecute again. It
 * then awaits the delegate, and in a finally block clears the flag and raises the event again,
 * even when the delegate throws. The non-generic subclass adapts delegates that take an object or
 * no argument at all.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Ixdalin.MapView.Core.Desktop.Common
{
    public class RelayAsyncCommand<T> : ICommand where T : class
    {
        private readonly Func<T, Task> _execute;
        private readonly Func<bool> _canExecute;
        private bool _isExecuting;

        public RelayAsyncCommand(Func<T, Task> execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // The busy flag wins over the predicate; a missing predicate counts as true.
            return !_isExecuting && (_canExecute?.Invoke() ?? true);
        }

        /// <summary>
        /// A parameter of the wrong type becomes null through the as cast, and an exception from
        /// the delegate escapes this async void method instead of being caught.
        /// </summary>
        public async void Execute(object parameter)
        {
            await ExecuteAsync(parameter as T);
        }

        public event EventHandler CanExecuteChanged;

        public async Task ExecuteAsync(T parameter)
        {
            // CanExecute is not checked here, so a direct call to ExecuteAsync runs even while an
            // earlier run is busy.
            _isExecuting = true;
            try
            {
                InvokeCanExecuteChanged();
                await _execute(parameter);
            }
            finally
            {
                _isExecuting = false;
                InvokeCanExecuteChanged();
            }
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        private void InvokeCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class RelayAsyncCommand : RelayAsyncCommand<object>
    {
        public RelayAsyncCommand(Func<object, Task> execute, Func<bool> canExecute = null) : base(execute, canExecute)
        {
        }

        /// <summary>
        /// Wraps the parameterless delegate in a lambda that ignores the command parameter.
        /// </summary>
        public RelayAsyncCommand(Func<Task> execute, Func<bool> canExecute = null) : this(obj => execute(), canExecute)
        {
        }
    }
}
