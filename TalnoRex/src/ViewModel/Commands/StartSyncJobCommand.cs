/*
 * Hands a sync job to SyncApi's job queue on the UI thread when both of its locations are
 * connected and the settings have not expired. Execute sets LastSync to the current time before
 * any other check. So a job that then fails to start is still treated as recently run by the
 * scheduler. Whether the command is enabled follows the locations: any change on a user location
 * raises CanExecuteChanged and calls ViewHelper.InvalidateCommands. ForceUpdate raises
 * CanExecuteChanged on the GUI thread.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using AbCommons.Helper;
using TalnoRex.ViewModel.Vo;
using SyncApi.Interfaces;
using SyncApi;

namespace TalnoRex.ViewModel.Commands
{
    public class StartSyncJobCommand : ICommand
    {
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public StartSyncJobCommand()
        {
            // Future user locations are subscribed when LocationModel changes; locations already
            // subscribed keep one handler.
            MainModel.Instance.LocationModel.PropertyChanged += LocationModelOnPropertyChanged;
            foreach (LocationVo userLocation in MainModel.Instance.LocationModel.UserLocations)
            {
                userLocation.PropertyChanged += UserLocationOnPropertyChanged;
            }
        }

        /// <summary>
        /// Reacts to any property change, with no filter on the name, because connection state
        /// feeds CanExecute.
        /// </summary>
        private void UserLocationOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (CanExecuteChanged != null)
                CanExecuteChanged(this, EventArgs.Empty);
            ViewHelper.InvalidateCommands();
        }

        /// <summary>
        /// On any LocationModel property change, every current user location is subscribed again.
        /// The removal first keeps one handler per location, since -= with no handler attached does
        /// nothing. Locations dropped from the list keep their handler.
        /// </summary>
        private void LocationModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            foreach (LocationVo userLocation in MainModel.Instance.LocationModel.UserLocations)
            {
                userLocation.PropertyChanged -= UserLocationOnPropertyChanged;
                userLocation.PropertyChanged += UserLocationOnPropertyChanged;
            }
        }

        public void Execute(object parameter)
        {
            var job = parameter as SyncJobVo;
            // Any parameter that is not a SyncJobVo, including null, throws a
            // NotImplementedException naming the parameter.
            if (job == null)
                throw new NotImplementedException("StartSyncJobCommand not implemented for " + parameter);
            // Jobs in edit mode are not started, and their LastSync is left as it is.
            if (job.EditModus) return;

            // workaround to prevent that a job will be scheduled to much
            job.LastSync = DateTime.Now;
            // LastSync is already set even when there is no application and nothing gets queued.
            if (System.Windows.Application.Current == null) return;
            BugReportVo.LastLocation = "Before Application.Current.Dispatcher.BeginInvoke in class type: " + GetType();
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                                                                  {
                                                                                      // Saving comes first, so the new LastSync is stored
                                                                                      // even if the job does not start.
                                                                                      MainModel.Instance.
                                                                                          SyncJobsModel.
                                                                                          StoreSyncJobs
                                                                                          ();
                                                                                      // Connection is checked again when the queued action
                                                                                      // runs, since it can change after CanExecute. If
                                                                                      // either side is disconnected, CanExecuteChanged is
                                                                                      // raised instead so that bound controls query again.
                                                                                      if (
                                                                                          job.LeftLocation.IsConnected &&
                                                                                          job.RightLocation.
                                                                                              IsConnected)
                                                                                      {
                                                                                          // Expired settings stop the start without raising
                                                                                          // CanExecuteChanged.
                                                                                          if (
                                                                                              MainModel.Instance.
                                                                                                  Settings.
                                                                                                  IsExpired)
                                                                                              return;
                                                                                          job.ShowProgress =
                                                                                              MainModel.Instance.
                                                                                                  Settings.
                                                                                                  ShowProgress;
                                                                                          // Shadow copy is used only when the setting is on
                                                                                          // and the settings also report administrator rights.
                                                                                          job.UseShadowCopy =
                                                                                              MainModel.
                                                                                                  Instance.
                                                                                                  Settings.
                                                                                                  UseShadowCopy
                                                                                              &&
                                                                                              MainModel.
                                                                                                  Instance
                                                                                                  .
                                                                                                  Settings
                                                                                                  .IsAdministrator;
                                                                                          SyncApi.SyncApi.Instance.AddJob(job);
                                                                                      }
                                                                                      else
                                                                                          if (CanExecuteChanged != null)
                                                                                              CanExecuteChanged
                                                                                                  (
                                                                                                      this,
                                                                                                      EventArgs.
                                                                                                          Empty);
                                                                                  }));
        }

        /// <summary>
        /// Expiry is checked before the parameter, so expired settings disable the command for any
        /// parameter.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            if (MainModel.Instance.Settings.IsExpired)
                return false;
            var job = parameter as SyncJobVo;
            if (job == null)
                return false;
            return job.LeftLocation.IsConnected && job.RightLocation.IsConnected;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Lets callers on any thread refresh bound controls, because Update raises the event
        /// through ViewHelper.ExecuteOnGuiThread.
        /// </summary>
        public void ForceUpdate()
        {
            ViewHelper.ExecuteOnGuiThread(Update);
        }

        private void Update()
        {
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }
    }
}
