/*
 * Wraps delegates as a WPF ICommand: a constructor stores either a parameterless or a
 * parameterised action along with an enablement check. The bound control asks CanExecute, and
 * Execute runs whichever action was stored. Change notification is handed to WPF's CommandManager
 * rather than raised by this class.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace LineChartControl.Commands
{
    public class CommandHandler : ICommand
    {
        /// <summary>
        /// Only one of the two action fields is set, depending on which constructor ran.
        /// </summary>
        private Action action;
        private Action<object> actionWithParameter;
        /// <summary>
        /// Evaluated on every CanExecute call; the command parameter plays no part in it.
        /// </summary>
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
        /// Subscribers are forwarded to CommandManager.RequerySuggested, so WPF re-asks CanExecute
        /// whenever it suggests a requery, and nothing here raises the event by hand.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute();
        }

        public void Execute()
        {
            action();
        }

        /// <summary>
        /// Runs the action given to the constructor; the parameterised one receives the parameter,
        /// which may be null. Exceptions are written to Trace
        /// and never reach the caller.
        /// </summary>
        public void Execute(object parameter)
        {
            try
            {
                // A non-null parameterless action takes precedence, which is how the two
                // constructor forms are told apart at run time.
                if (action != null)
                {
                    action();
                }
                else
                {
                    actionWithParameter(parameter);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"CommandHandler.Execute failed: {ex}", "Error");
            }
        }
    }
}
