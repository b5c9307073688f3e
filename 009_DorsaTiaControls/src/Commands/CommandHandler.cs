using System;
using System.Diagnostics;
using System.Windows.Input;

namespace DorsaTia.Controls.Commands
{
	/// <summary>
	/// A class that takes a delegate for implementing <see cref="Execute(object)"/> and <see cref="CanExecute"/>.
	/// </summary>
	public class CommandHandler : ICommand
	{
		/// <summary>
		/// Only one of action and actionWithParameter is set, depending on the constructor used.
		/// </summary>
		private Action? action;
		private Action<object?>? actionWithParameter;
		private Func<bool> canExecute;

		/// <summary>
		/// Creates a new <see cref="CommandHandler"/>.
		/// </summary>
		/// <param name="action">The delegate to invoke when <see cref="Execute(object)"/> is called.</param>
		/// <param name="canExecute">The delegate is invoked when <see cref="CanExecute(object)"/> is called.</param>
		public CommandHandler(Action action, Func<bool> canExecute)
		{
			this.action = action;
			this.canExecute = canExecute;
		}

		/// <summary>
		/// Creates a new <see cref="CommandHandler"/> that takes a parameter.
		/// </summary>
		/// <param name="action">The delegate to invoke when <see cref="Execute(object)"/> is called.</param>
		/// <param name="canExecute">The delegate is invoked when <see cref="CanExecute(object)"/> is called.</param>
		public CommandHandler(Action<object?> action, Func<bool> canExecute)
		{
			actionWithParameter = action;
			this.canExecute = canExecute;
		}

		/// <summary>
		/// Forwards to CommandManager.RequerySuggested, so CanExecute is re-evaluated on WPF's
		/// global requery rather than by this object.
		/// </summary>
		public event EventHandler? CanExecuteChanged
		{
			add => CommandManager.RequerySuggested += value;
			remove => CommandManager.RequerySuggested -= value;
		}
        public bool CanExecute(object? parameter)
		{
			// The parameter is ignored; availability depends only on the supplied delegate.
			return canExecute.Invoke();
		}
		public void Execute()
		{
			action!.Invoke();
		}
		/// <summary>
		/// Runs whichever action was supplied to the constructor; the parameterised one
		/// receives the parameter, which may be null.
		/// </summary>
		public void Execute(object? parameter)
		{
			try
			{
				if (action != null)
				{
					action.Invoke();
				}
				else
				{
					actionWithParameter!.Invoke(parameter);
				}
			}
			catch (Exception ex)
			{
				// Exceptions are written to the trace and swallowed, so callers never see a
				// failing command.
				Trace.WriteLine(string.Format("CommandHandler.Execute failed: {0}", ex), "Error");
			}
		}
	}
}
