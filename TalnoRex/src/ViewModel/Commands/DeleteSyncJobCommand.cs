/*
 * Removes a sync job from the shared job list on the UI thread and saves the list. It then calls
 * SyncApi.DeleteReplicaId for each of the job's two folders that no remaining job still uses, on
 * either side. Execute only queues this work through the dispatcher, so the removal happens after
 * the call returns.
 */
using System;
using System.Linq;
using System.Windows.Input;
using TalnoRex.ViewModel.Vo;
using SyncApi;

namespace TalnoRex.ViewModel.Commands
{
    public class DeleteSyncJobCommand : ICommand
    {
        public void Execute(object parameter)
        {
            var job = parameter as SyncJobVo;
            // A parameter that is not a SyncJobVo, including null, throws before anything is
            // queued.
            if (job == null)
                throw new ArgumentException();
            if (System.Windows.Application.Current == null) return;
            // Stores in the static BugReportVo.LastLocation the point reached before work is
            // handed to the dispatcher.
            BugReportVo.LastLocation = "Before Application.Current.Dispatcher.BeginInvoke in class type: " + GetType();
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Removal must come before the checks below, so that All only sees the other jobs.
                MainModel.Instance.SyncJobsModel.SyncJobs.Remove(job);
                MainModel.Instance.SyncJobsModel.StoreSyncJobs();

                // The folder id is compared against both sides of every remaining job. For
                // example, if job A has left folder F1 and a remaining job B has right folder F1,
                // F1 is kept. When no jobs remain, All returns true and the id is deleted.
                if (MainModel.Instance.SyncJobsModel.SyncJobs.All(remaining => !string.Equals(job.LeftLocation.FolderId, remaining.LeftLocation.FolderId)
                                                                         && !string.Equals(job.LeftLocation.FolderId, remaining.RightLocation.FolderId)
                    ))
                {
                    SyncApi.SyncApi.DeleteReplicaId(job.LeftLocation.FolderId, job.LeftLocation.GetCompletePath());
                }

                // Same check for the right folder, again looking at both sides of each remaining
                // job.
                if (MainModel.Instance.SyncJobsModel.SyncJobs.All(remaining => !string.Equals(job.RightLocation.FolderId, remaining.RightLocation.FolderId)
                                                                         && !string.Equals(job.RightLocation.FolderId, remaining.LeftLocation.FolderId)
                    ))
                {
                    SyncApi.SyncApi.DeleteReplicaId(job.RightLocation.FolderId, job.RightLocation.GetCompletePath());
                }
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
