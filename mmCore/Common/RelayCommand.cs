using System;
using System.Windows.Input;

namespace mmCore.Common
{
    /// <summary>
    /// Runs the action it was made with; it can always execute.
    /// </summary>
    public class RelayCommand : ICommand
    {
        readonly Action<object> _mExecute;

        public RelayCommand(Action<object> execute)
        {
            _mExecute = execute;
        }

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
            _mExecute(parameter);
        }
    }
}
