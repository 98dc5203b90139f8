using System;
using System.Windows.Input;

namespace WpfTools.MVVM
{
    /// <summary>
    /// A command that hands Execute and CanExecute on to the delegates of its view model.
    /// </summary>
    public class ActionCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Func<object, bool> canExecute;
        private EventHandler canExecuteChanged;

        /// <summary>
        /// Creates the command.
        /// </summary>
        /// <param name="execute">called when the command is executed</param>
        /// <param name="canExecute">tells whether the command can be executed</param>
        public ActionCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Raised when <see cref="CanExecute"/> may give another answer: on <see cref="RaiseCanExecuteChanged"/>
        /// and whenever WPF requeries its commands (CommandManager.InvalidateRequerySuggested).
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
                canExecuteChanged += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
                canExecuteChanged -= value;
            }
        }

        /// <summary>
        /// Tells whether the command can be executed with the given parameter.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        /// <summary>
        /// Executes the command with the given parameter.
        /// </summary>
        public void Execute(object parameter)
        {
            execute(parameter);
        }

        /// <summary>
        /// Tells the listeners that <see cref="CanExecute"/> may give another answer.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            EventHandler handler = canExecuteChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
