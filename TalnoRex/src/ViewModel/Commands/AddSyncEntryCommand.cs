/*
 * Command that adds a sync entry to the current job of MainModel's SyncJobsModel, falling back to
 * the job's NewSyncEntryVo when no parameter is given. It re-queries CanExecute only when
 * SyncJobsModel raises PropertyChanged with the name CurrentJobChanged. Obsolete with true makes
 * any reference to the class a compile error.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using AbCommons.Helper;
using TalnoRex.Util;
using TalnoRex.ViewModel.Vo;

namespace TalnoRex.ViewModel.Commands
{
    [Obsolete("Not used anymore", true)]
    public class AddSyncEntryCommand : ICommand
    {
        public AddSyncEntryCommand()
        {
            MainModel.Instance.SyncJobsModel.PropertyChanged += OnPropertyChanged;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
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
            // Validation happens before the CanExecute check, so a non-entry throws
            // ArgumentException instead of being ignored.
            parameter = parameter ?? MainModel.Instance.SyncJobsModel.CurrentJob.NewSyncEntryVo;
            var syncEntryVo = parameter as SyncEntryVo;
            if (syncEntryVo == null)
            {
                throw new ArgumentException();
            }
            if (!CanExecute(parameter))
            {
                return;
            }
            MainModel.Instance.SyncJobsModel.AddSyncEntryToCurrentJob(syncEntryVo);
        }

        public bool CanExecute(object parameter)
        {
            if (DebugHelper.IsDesignTime()) {
                return true;
            }

            parameter = parameter ?? MainModel.Instance.SyncJobsModel.CurrentJob.NewSyncEntryVo;

            if (parameter == null)
            {
                return false;
            }

            // Requires the exact type, so a derived entry type throws here instead of returning
            // false.
            if(parameter.GetType() != typeof(SyncEntryVo))
            {
                throw new ArgumentException();
            }

            var syncEntryVo = parameter as SyncEntryVo;
            if(syncEntryVo.LeftSide == null || syncEntryVo.RightSide == null)
            {
                return false;
            }
            var pathsAreFilled = !string.IsNullOrWhiteSpace(syncEntryVo.LeftSide.Path) && !string.IsNullOrWhiteSpace(syncEntryVo.RightSide.Path);
            if(!pathsAreFilled) {
                return false;
            }
            // An entry already in the job cannot be added again; Contains compares using the
            // entry's Equals.
            return !MainModel.Instance.SyncJobsModel.CurrentJob.SyncEntries.Contains(parameter);
        }

        public event EventHandler CanExecuteChanged;
    }
}
