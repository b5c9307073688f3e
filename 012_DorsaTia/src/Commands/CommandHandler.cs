/*
 * Wraps delegates as a WPF command: one of two constructors stores either a parameterless action
 * or one taking the command parameter, plus a predicate that decides whether the command may run.
 * CanExecute ignores its parameter and asks the predicate. Re-evaluation is driven by the
 * framework's global requery signal, not by this object.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace DorsaTia.Commands
{
    public class CommandHandler : ICommand
    {
        private Action action;
        private Action<object> actionWithParameter;
        private Func<bool> canExecute;

        public CommandHandler(Action action, Func<bool> canExecute)
        {
            this.action = action;
            this.canExecute = canExecute;
        }

        public CommandHandler(Action<object> action, Func<bool> canExecute)
        {
            this.actionWithParameter = action;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Subscribers are forwarded to CommandManager.RequerySuggested, so bound controls re-query
        /// CanExecute whenever WPF suggests it, and this class never raises the event itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return this.canExecute.Invoke();
        }

        /// <summary>
        /// Runs the parameterless action directly, without the exception handling of the overload
        /// below.
        /// </summary>
        public void Execute()
        {
            this.action.Invoke();
        }

        /// <summary>
        /// Invoked through Commands
        /// </summary>
        public void Execute(object parameter)
        {
            try
            {
                // The constructor used selects the action, so an action taking an object
                // may receive null.
                if (this.actionWithParameter == null)
                {
                    this.action.Invoke();
                }
                else
                {
                    this.actionWithParameter.Invoke(parameter);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from either action are written to trace listeners under the "Error"
                // category and swallowed, so a failing command never reaches the caller.
                Trace.WriteLine($"CommandHandler.Execute failed: {ex}", "Error");
            }
        }
    }
}
