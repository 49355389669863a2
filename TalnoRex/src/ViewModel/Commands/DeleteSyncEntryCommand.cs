/*
 * Command that removes a given SyncEntryVo from the current job of SyncJobsModel, enabled only
 * while the entry is in that job's list. Like the add command, it re-queries CanExecute on the
 * CurrentJobChanged property name and is marked obsolete as a compile error.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using AbCommons.Helper;
using TalnoRex.Util;
using TalnoRex.ViewModel.Vo;

namespace TalnoRex.ViewModel.Commands
{
    [Obsolete("Not used anymore", true)]
    public class DeleteSyncEntryCommand : ICommand
    {
        public DeleteSyncEntryCommand()
        {
            MainModel.Instance.SyncJobsModel.PropertyChanged += InstanceOnPropertyChanged;
        }

        private void InstanceOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if(propertyChangedEventArgs.PropertyName != "CurrentJobChanged")
            {
                return;
            }

            if (CanExecuteChanged != null)
            {
                CanExecuteChanged.Invoke(this, EventArgs.Empty);
            }
        }

        public void Execute(object parameter)
        {
            // Execute does not call CanExecute itself and throws ArgumentException for anything
            // that is not a SyncEntryVo.
            var entry = parameter as SyncEntryVo;
            if (entry == null)
            {
                throw new ArgumentException();
            }

            // The removal is posted to the application dispatcher, so the collection changes on
            // the UI thread and only after Execute returns.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => MainModel.Instance.SyncJobsModel.CurrentJob.SyncEntries.Remove(entry)));
        }

        public bool CanExecute(object parameter)
        {
            if (DebugHelper.IsDesignTime()) {
                return true;
            }

            var entry = parameter as SyncEntryVo;
            if (entry == null)
            {
                // A parameter whose binding has not resolved yet is not an entry of the job.
                return false;
            }

            return MainModel.Instance.SyncJobsModel.CurrentJob.SyncEntries.Contains(entry);
        }

        public event EventHandler CanExecuteChanged;
    }
}
