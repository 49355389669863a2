/*
 * Asks SyncApi to stop a sync job on the UI thread and then raises CanExecuteChanged. CanExecute
 * always allows the command. The type check happens inside the queued action, so a parameter that
 * is not a SyncJobVo throws on the dispatcher, not in the caller of Execute.
 */
using System;
using System.Windows.Input;
using TalnoRex.ViewModel.Vo;

namespace TalnoRex.ViewModel.Commands
{
    public class StopSyncComand : ICommand
    {
        public void Execute(object parameter)
        {
            if (System.Windows.Application.Current == null) return;
            BugReportVo.LastLocation = "Before Application.Current.Dispatcher.BeginInvoke in class type: " + GetType();
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                var syncJob = parameter as SyncJobVo;
                if (syncJob == null)
                    throw new NotImplementedException("StopSyncComand not implemented for " + parameter);

                SyncApi.SyncApi.Instance.StopJob(syncJob);

                if (CanExecuteChanged != null)
                    CanExecuteChanged(this, EventArgs.Empty);
            }));
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;
    }
}
