/*
 * ICommand that runs a parameterless action, optionally guarded by a predicate; neither method
 * uses the command parameter.
 */
using System;
using System.Windows.Input;

namespace Ixdalin.MapView.Core.Desktop.Common
{
	public class RelayCommand : ICommand
	{
		private readonly Func<bool> _canExecute;
		private readonly Action _execute;

		public RelayCommand(Action execute) : this(execute, null)
		{
		}

		public RelayCommand(Action execute, Func<bool> canExecute)
		{
		    _execute = execute ?? throw new ArgumentNullException(nameof(execute));
			_canExecute = canExecute;
		}

		public bool CanExecute(object parameter)
		{
			// Without a predicate, the command can always be executed.
			return _canExecute?.Invoke() ?? true;
		}

		public void Execute(object parameter)
		{
			_execute.Invoke();
		}

		public event EventHandler CanExecuteChanged;

		/// <summary>
		/// This is the only place that raises CanExecuteChanged, so bound controls query CanExecute
		/// again only when it is called.
		/// </summary>
		public void RaiseCanExecuteChanged()
		{
			CanExecuteChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
