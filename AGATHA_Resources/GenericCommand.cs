using System;
using System.Windows.Input;

namespace AGATHA_Resources
{
    /// <summary>
    /// Command that runs an action. Whether it can run is fixed when it is created.
    /// </summary>
    public class GenericCommand : ICommand
    {
        private readonly Action _execute;
        private readonly bool _canExecute;

        /// <summary>
        /// Initializes a command that runs the given action.
        /// </summary>
        public GenericCommand(Action execute, bool canExecute = true)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Never raised: whether the command can run does not change.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Gets whether the command can run.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return _canExecute;
        }

        /// <summary>
        /// Runs the action.
        /// </summary>
        public void Execute(object parameter)
        {
            _execute();
        }
    }
}
