/*
 * Fires the OpenLocations state event on the UI thread, passing the given location or a new
 * LocationVo marked IsNewEntry. The command is enabled only while the state model lists
 * OpenLocations among its PossibleEvents. Each change of that property raises CanExecuteChanged.
 */
using System;
using System.Linq;
using AbCommons.Helper;
using TalnoRex.ViewModel.Vo;

namespace TalnoRex.ViewModel.Commands
{
    public class OpenLocationCommand : System.Windows.Input.ICommand
    {
        public OpenLocationCommand()
        {
            MainModel.Instance.StateModel.PropertyChanged += StateModelOnPropertyChanged;
        }

        private void StateModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only PossibleEvents affects CanExecute, so other property changes are skipped.
            if (propertyChangedEventArgs.PropertyName != "PossibleEvents") return;
            if (CanExecuteChanged != null)
                CanExecuteChanged(this, EventArgs.Empty);
        }

        public void Execute(object parameter)
        {
            if (System.Windows.Application.Current == null) return;
            BugReportVo.LastLocation = "Before Application.Current.Dispatcher.BeginInvoke in class type: " + GetType();
            // A null parameter means a new location entry.
            System.Windows.Application.Current.Dispatcher.BeginInvoke
                (new Action(() => MainModel.Instance.StateModel.FireEvent(StateModel.Events.OpenLocations,
                    parameter ?? new LocationVo { IsNewEntry = true })));
        }

        public bool CanExecute(object parameter)
        {
            if (DebugHelper.IsDesignTime()) return true;
            // A null PossibleEvents list disables the command.
            return MainModel.Instance.StateModel.PossibleEvents != null
                   && MainModel.Instance.StateModel.PossibleEvents.Any(
                       possibleEvent => StateModel.Events.OpenLocations == possibleEvent);
        }

        public event EventHandler CanExecuteChanged;
    }
}
