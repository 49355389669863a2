/*
 * Opens the job wizard by firing OpenWizzard on the UI dispatcher, and is enabled only while
 * OpenWizzard is among the state model's PossibleEvents. A null parameter means a new job: a fresh
 * SyncJobVo marked IsNewEntry is sent; any other parameter is passed through unchanged as the
 * event argument.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using AbCommons.Helper;
using TalnoRex.ViewModel.Vo;
using BelnoNix.ViewModel;
using StateModel = TalnoRex.ViewModel.StateModel;

namespace TalnoRex.ViewModel.Commands
{
   public class OpenSyncJobCommand : ICommand
   {
      /// <summary>
      /// Relays PossibleEvents changes as CanExecuteChanged; MainModel.Instance must exist before
      /// construction.
      /// </summary>
      public OpenSyncJobCommand()
      {
         MainModel.Instance.StateModel.PropertyChanged += StateModelOnPropertyChanged;
      }

      private void StateModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
      {
         if (propertyChangedEventArgs.PropertyName != "PossibleEvents")
         {
            return;
         }
         if (CanExecuteChanged != null)
         {
            CanExecuteChanged(this, EventArgs.Empty);
         }
      }

      public void Execute(object parameter)
      {
          if (Application.Current == null)
          {
              return;
          }
          BugReportVo.LastLocation = "Before Application.Current.Dispatcher.BeginInvoke in class type: " + GetType();
          Application.Current.Dispatcher.BeginInvoke(new Action(
                          () =>
                          {
                             var stateModel = MainModel.Instance.StateModel;
                             var eventName = StateModel.Events.OpenWizzard;
                             // The captured parameter is copied so the null case can swap in a new
                             // job without reassigning the closure variable.
                             var param = parameter;
                             if (param == null)
                             {
                                param = new SyncJobVo
                                {
                                   IsNewEntry = true,
                                };
                             }
                             stateModel.FireEvent(eventName, param);
                          }));
      }

      public bool CanExecute(object parameter)
      {
         if (DebugHelper.IsDesignTime())
         {
            return true;
         }

         // A null list means no events are known yet, so the wizard stays disabled.
         var possibleEvents = MainModel.Instance.StateModel.PossibleEvents;
         if (possibleEvents == null)
         {
            return false;
         }

         return possibleEvents.Any(possibleEvent => StateModel.Events.OpenWizzard == possibleEvent);
      }

      public event EventHandler CanExecuteChanged;
   }
}
