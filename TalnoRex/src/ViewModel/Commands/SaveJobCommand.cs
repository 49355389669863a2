/*
 * Confirms a sync job and moves the application state on by running a shared FireStateEventCommand
 * with Next. CanExecute checks the job passed in: both paths are set, the sides differ, and a
 * direction is chosen. It then also needs the state model to allow Next. Execute needs MainModel
 * to have a current job. Unless the job's IgnoreWarning is set, it shows a modal warning when the
 * folder checked for the current job's direction is not empty, and the user must accept it.
 */
using System;
using System.ComponentModel;
using AbCommons.Commands;
using TalnoRex.View.Windows;
using TalnoRex.ViewModel.Vo;
using SyncApi.Internal;

namespace TalnoRex.ViewModel.Commands
{
    public class SaveJobCommand : NotifyingCommand
    {
        /// <summary>
        /// A single static instance shared by all SaveJobCommand objects, used both to test and to
        /// fire Next.
        /// </summary>
        private static readonly FireStateEventCommand NextCommand = new FireStateEventCommand();

        public override void Execute(object parameter)
        {
            // This is a cast, so a parameter of another type throws InvalidCastException; only
            // null returns quietly.
            var syncJob = (SyncJobVo)parameter;
            if (syncJob == null) return;
            if (IsNotValid())
                return;

            // IgnoreWarning is read from the parameter, while ShowWarning reads MainModel's
            // CurrentJob.
            if (!syncJob.IgnoreWarning && ShowWarning())
            {
                var winSinkWarning = new SinkNotEmtpyWarningWindow
                                     {
                                         Owner = System.Windows.Application.Current.MainWindow,
                                         ShowInTaskbar = false
                                     };
                winSinkWarning.Activate();
                winSinkWarning.Focus();
                // ShowDialog blocks until the window closes; only a true result lets the save go
                // on, and null or false cancels it.
                bool? winResult = winSinkWarning.ShowDialog();
                if (winResult == null)
                    return;
                if (winResult == false)
                    return;
            }

            // Next is fired later on the dispatcher, after the current work finishes.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                new Action(() => NextCommand.Execute(StateModel.Events.Next)));
        }

        public override bool CanExecute(object parameter)
        {
            // Same cast as in Execute, so a wrong parameter type throws here too.
            var syncJob = (SyncJobVo) parameter;
            if (syncJob == null)
                return false;
            if (syncJob.LeftLocation == null || string.IsNullOrWhiteSpace(syncJob.LeftLocation.GetCompletePath())) return false;
            if (syncJob.RightLocation == null || string.IsNullOrWhiteSpace(syncJob.RightLocation.GetCompletePath())) return false;
            // Rejects a job whose two sides are equal as judged by LocationVo's == operator.
            if (syncJob.LeftLocation == syncJob.RightLocation) return false;
            // A job without a direction is not saved.
            if (syncJob.Direction == SyncDirection.NotSet) return false;

            // A job can pass every check above and still stay disabled while the state model does
            // not allow Next.
            return NextCommand.CanExecute(StateModel.Events.Next);
        }

        private bool ShowWarning()
        {
            // For Download the left location is checked, for Upload the right one; any other
            // direction never warns.
            if (MainModel.Instance.SyncJobsModel.CurrentJob.Direction == SyncDirection.Download )
            {
                if (MainModel.Instance.SyncJobsModel.CurrentJob.LeftLocation == null) return false;
                return !IsFolderEmpty(MainModel.Instance.SyncJobsModel.CurrentJob.LeftLocation.GetCompletePath());
            }
            if (MainModel.Instance.SyncJobsModel.CurrentJob.Direction == SyncDirection.Upload)
            {
                if (MainModel.Instance.SyncJobsModel.CurrentJob.RightLocation == null) return false;
                return !IsFolderEmpty(MainModel.Instance.SyncJobsModel.CurrentJob.RightLocation.GetCompletePath());
            }
            return false;
        }

        private bool IsFolderEmpty(string path)
        {
            // A blank path counts as empty, so no warning is shown for it.
            return string.IsNullOrWhiteSpace(path) || SyncApi.SyncApi.IsFolderEmpty(path);
        }

        /// <summary>
        /// Returns true, meaning abort, when there is no WPF application, no jobs model, or no
        /// current job.
        /// </summary>
        public bool IsNotValid()
        {
            if (System.Windows.Application.Current == null) return true;
            if (MainModel.Instance.SyncJobsModel == null) 
                return true;
            return MainModel.Instance.SyncJobsModel.CurrentJob == null;
        }
        public override event PropertyChangedEventHandler PropertyChanged;
    }
}
