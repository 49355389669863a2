/*
 * Shows the main window even in silent mode by passing true to ShowApplicationCommand. It then
 * fires the Shutdown state event through a new FireStateEventCommand, if that command allows it.
 * The window work is queued on the dispatcher, so it runs after this method returns.
 */
using System;
using System.Windows.Input;

namespace TalnoRex.ViewModel.Commands
{
    public class ShowExpireView : ICommand
    {
        public void Execute(object parameter)
        {
            ICommand showMainWindow = new ShowApplicationCommand();
            if (showMainWindow.CanExecute(true)) showMainWindow.Execute(true);

            ICommand shutdown = new FireStateEventCommand();
            if (shutdown.CanExecute(StateModel.Events.Shutdown)) shutdown.Execute(StateModel.Events.Shutdown);

            if (CanExecuteChanged != null)
                CanExecuteChanged(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;
    }
}
