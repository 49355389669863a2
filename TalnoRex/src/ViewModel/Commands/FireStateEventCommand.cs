/*
 * Fires a StateModel event named by the command parameter on the UI dispatcher, and enables itself
 * only for events the state model currently lists as possible. The parameter is mapped by name:
 * Enum.GetName on its own enum type, then TryParse into StateModel.Events, so any enum value whose
 * name matches an Events member works. The constructor subscribes to the state model so a
 * PossibleEvents change raises CanExecuteChanged.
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
   public class FireStateEventCommand : ICommand
   {
      public FireStateEventCommand()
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
                             StateModel.Events eventName;
                             // The conversion runs inside the queued action, so a name that fails
                             // to parse throws on the dispatcher, not in the caller.
                             if (!Enum.TryParse(Enum.GetName(parameter.GetType(), parameter), out eventName))
                             {
                                throw new NullReferenceException();
                             }

                             MainModel.Instance.StateModel.FireEvent(eventName);
                          }));
      }

      public bool CanExecute(object parameter)
      {
         // In the designer every event counts as enabled, so bound controls render active.
         if (DebugHelper.IsDesignTime())
         {
            return true;
         }

         if (parameter == null)
         {
            return false;
         }
         
         StateModel.Events eventName;
         if (!Enum.TryParse(Enum.GetName(parameter.GetType(), parameter), out eventName))
         {
            throw new NullReferenceException();
         }

         var possibleEvents = MainModel.Instance.StateModel.PossibleEvents;
         if (possibleEvents == null)
         {
            return false;
         }
         // True when no listed event equals eventName, i.e. the event is not currently possible.
         if (possibleEvents.All(possibleEvent => eventName != possibleEvent))
         {
            return false;
         }
         return true;
      }

      public event EventHandler CanExecuteChanged;
   }
}
