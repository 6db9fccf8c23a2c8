using System;
using System.Windows.Input;

namespace EvraDex.Common
{
    /// <summary>
    /// ICommand that runs the given action. Async lambdas become async void actions, so Execute
    /// returns at their first await.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> execute;

        public DelegateCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        /// <summary>
        /// The commands can always run, so there is never a change to announce.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
