using System;
using System.Windows.Input;

namespace Calranex.Integration.UI.Common.Command
{
    /// <summary>
    /// A command that runs an action, enabled or not as it was created.
    /// </summary>
    public class CustomCommand : ICommand
    {
        readonly Action action;
        readonly bool canExecute;

        public CustomCommand(Action action, bool canExecute = true)
        {
            this.action = action;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute;
        }

        public void Execute(object parameter)
        {
            action();
        }
    }
}
