// Stand-in for Prism's DelegateCommand, written from its callers: a command that runs an action.
using System;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        private readonly Action executeMethod;

        public DelegateCommand(Action executeMethod)
        {
            this.executeMethod = executeMethod;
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
            executeMethod();
        }
    }
}
