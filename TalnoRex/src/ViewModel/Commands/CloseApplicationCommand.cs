using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using TalnoRex.ViewModel;
using TalnoRex.ViewModel.Vo;
using BelnoNix.ViewModel;

namespace TalnoRex.ViewModel.Commands
{
   public class CloseApplicationCommand : ICommand
   {
      private bool _isShuttingDown;

      public event EventHandler CanExecuteChanged;

      /// <summary>
      /// When not already in the Shutdown state, a null or false parameter on an expiring build
      /// shows the expire view instead of closing. While jobs sync or are automated, the window is
      /// only hidden if possible. Otherwise the command disables itself and lets the main model
      /// deactivate, shutting down once it reports Valid.
      /// </summary>
      public void Execute(object parameter)
      {
         var mainModel = MainModel.Instance;
         if ( !MainModel.Instance.StateModel.IsInState(StateModel.States.Shutdown))
         {
            if (parameter == null || (bool) parameter == false)
            {
               if (App.AppInformation.Features.Expires)
               {
                  ICommand showExpire = new ShowExpireView();
                  if (showExpire.CanExecute(null))
                  {
                     showExpire.Execute(null);
                  }
                  return;
               }
            }
         }

         // Hide returns false for expired settings, so an expired build falls through to a real
         // shutdown even with jobs pending.
         if (MainModel.Instance.SyncJobsModel.IsSyncing || MainModel.Instance.SyncJobsModel.HasAutomatedJobs)
         {
            if (Hide())
            {
               return;
            }
         }
         // Set before deactivation so CanExecute turns false at once and a second close request
         // cannot start another shutdown.
         IsShuttingDown = true;
         if (mainModel != null)
         {
            // Shutdown waits for the model to report Valid, which the handler below detects.
            mainModel.PropertyChanged += MainModelOnPropertyChanged;

            mainModel.Deactivate();
         }
         else
         {
            ShutDown();
         }
      }

      /// <summary>
      /// Hides the main window so the app keeps running; in the Shutdown state it also fires Reset,
      /// and it returns true either way unless settings have expired.
      /// </summary>
      private static bool Hide()
      {
         if (MainModel.Instance.Settings.IsExpired)
         {
            return false;
         }
         Application.Current.MainWindow.Hide();

         if (!MainModel.Instance.StateModel.IsInState(StateModel.States.Shutdown))
         {
            return true;
         }

         ICommand fireStateEvent = new FireStateEventCommand();
         if (fireStateEvent.CanExecute(StateModel.Events.Reset))
         {
            fireStateEvent.Execute(StateModel.Events.Reset);
         }
         return true;
      }

      private void MainModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
      {
         if (propertyChangedEventArgs.PropertyName != "CurrentModelState")
         {
            return;
         }

         // The main model reports Invalid while it deactivates and Storing while a child still
         // stores; Valid is the end of deactivation.
         if (MainModel.Instance.CurrentModelState == MainModel.ModelState.Valid)
         {
            ShutDown();
         }
      }

      private void ShutDown()
      {
          if (Application.Current == null)
          {
              return;
          }
          BugReportVo.LastLocation = "Before Application.Current.Dispatcher.BeginInvoke in class type: " + GetType();
          // Queued at Normal priority, so Shutdown runs after the dispatcher work already pending
          // rather than inside the current call.
          Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
                          () => Application.Current.Shutdown()));
      }

      public bool CanExecute(object parameter)
      {
         return !IsShuttingDown;
      }

      private bool IsShuttingDown
      {
         get { return _isShuttingDown; }
         // CanExecuteChanged is raised only on a real change; setting the same value again is
         // ignored.
         set
         {
            if (value.Equals(_isShuttingDown)) return;
            _isShuttingDown = value;
            if (CanExecuteChanged != null)
            {
               CanExecuteChanged(this, EventArgs.Empty);
            }
         }
      }
   }
}
