/*
 * Starts each scheduled sync job that is due, working on the UI thread. A job that is not already
 * syncing is due when it has never synced, or when its LastSync is older than its period. The
 * period is the settings interval for Automatic, 23 hours for Daily, and 6 days 23 hours for
 * Weekly; other automation values are skipped. Due jobs go through the shared StartSyncJobCommand,
 * whose CanExecute decides whether each one really starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using TalnoRex.ViewModel.Vo;
using SyncApi.Interfaces;

namespace TalnoRex.ViewModel.Commands
{
    public class StartAutomatedSyncJobsCommand : ICommand
    {
        public void Execute(object parameter)
        {
            // Anything that is not an IEnumerable<SyncJobVo>, including null, is ignored without
            // an error.
            if (!(parameter is IEnumerable<SyncJobVo>)) return;
            IEnumerable<SyncJobVo> syncJobs = parameter as IEnumerable<SyncJobVo> ;

            if (System.Windows.Application.Current == null) return;
            BugReportVo.LastLocation = "Before Application.Current.Dispatcher.BeginInvoke in class type: " + GetType();
            // The sequence is only enumerated when the queued action runs, so changes made to it
            // before then are seen.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => FindAndStartJob(syncJobs)));
        }

        private void FindAndStartJob(IEnumerable<SyncJobVo> syncJobs)
        {
            // Intervall is treated as minutes; for example, 30 gives 1800 seconds.
            var seconds = MainModel.Instance.Settings.Intervall * 60;

            foreach (var job in syncJobs.Where(job => !job.IsSyncing))
            {
                TimeSpan period;
                switch (job.Automation)
                {
                    case SyncJobVo.Automations.Automatic:
                        period = new TimeSpan(0, 0, 0, seconds);
                        break;
                    case SyncJobVo.Automations.Daily:
                        period = new TimeSpan(0, 23, 0, 0);
                        break;
                    case SyncJobVo.Automations.Weekly:
                        period = new TimeSpan(6, 23, 0, 0);
                        break;
                    default:
                        continue;
                }

                // The default DateTime marks a job that never synced, so it is started at once.
                if (job.LastSync != new DateTime())
                {
                    // Example: at 10:00, a Daily job's cutoff is 11:00 the day before. A LastSync
                    // of 09:00 the day before is earlier, so the job starts; a LastSync of 12:00
                    // the day before skips it.
                    var datetime = DateTime.Now.Add(-period);
                    if (job.LastSync > datetime)
                        continue;
                }

                // The shared command: each instance stays subscribed to the locations for good.
                var startJob = Commands.StartSyncJobCommand;
                // StartSyncJobCommand.Execute sets LastSync to now, so a job it starts is not
                // picked again until its period has passed.
                if (startJob.CanExecute(job))
                    startJob.Execute(job);
            }

            // Raised once, after all jobs have been checked.
            if (CanExecuteChanged != null)
                CanExecuteChanged(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return parameter is IEnumerable<ISyncJob>;
        }

        public event EventHandler CanExecuteChanged;
    }
}
