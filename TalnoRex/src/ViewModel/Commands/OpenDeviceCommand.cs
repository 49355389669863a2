/*
 * Fires the OpenDevices state event on the UI thread, passing either the given device or a fresh
 * DeviceVo marked as a new entry. Whether the command is enabled follows the state model. The
 * constructor subscribes to its PropertyChanged event, and each change of PossibleEvents raises
 * CanExecuteChanged so bound controls query CanExecute again.
 */
using System;
using System.Linq;
using AbCommons.Helper;
using TalnoRex.ViewModel.Vo;

namespace TalnoRex.ViewModel.Commands
{
    public class OpenDeviceCommand : System.Windows.Input.ICommand
    {
        /// <summary>
        /// Subscribes to the singleton state model, and nothing here unsubscribes, so the state
        /// model keeps a reference to each instance.
        /// </summary>
        public OpenDeviceCommand()
        {
            MainModel.Instance.StateModel.PropertyChanged += StateModelOnPropertyChanged;
        }

        private void StateModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Changes to any other property are ignored.
            if (propertyChangedEventArgs.PropertyName != "PossibleEvents") return;
            if (CanExecuteChanged != null)
                CanExecuteChanged(this, EventArgs.Empty);
        }

        public void Execute(object parameter)
        {
           
            if (System.Windows.Application.Current == null) return;
            BugReportVo.LastLocation = "Before Application.Current.Dispatcher.BeginInvoke in class type: " + GetType();
            // With a null parameter, a new DeviceVo with IsNewEntry set is passed instead.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                new Action(
                    () =>
                        MainModel.Instance.StateModel.FireEvent(StateModel.Events.OpenDevices,
                            parameter ?? new DeviceVo
                                         {
                                             IsNewEntry = true
                                         })));
        }

        public bool CanExecute(object parameter)
        {
            // In the designer the command is always enabled, so no MainModel state is needed
            // there.
            if (DebugHelper.IsDesignTime()) return true;
            // Enabled only when PossibleEvents is non-null and contains OpenDevices; a null list
            // gives false.
            return MainModel.Instance.StateModel.PossibleEvents != null
                   && MainModel.Instance.StateModel.PossibleEvents.Any(possibleEvent =>
                                                                       StateModel.Events.OpenDevices == possibleEvent);
        }

        public event EventHandler CanExecuteChanged;
    }
}
