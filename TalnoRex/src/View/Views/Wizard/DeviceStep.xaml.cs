using System;
using System.Windows;
using System.Windows.Data;
using TalnoRex.Util;
using TalnoRex.View.Controls;
using TalnoRex.ViewModel;
using TalnoRex.ViewModel.Vo;

namespace TalnoRex.View.Views.Wizard
{
    /// <summary>
    /// The wizard step that makes and edits the current job.
    /// </summary>
    public partial class DeviceStep
    {
        public DeviceStep()
        {
            InitializeComponent();
        }

        private void OnChooseLeftFolder(object sender, RoutedEventArgs e)
        {
            ChooseFolder(location => MainModel.Instance.SyncJobsModel.CurrentJob.LeftLocation = location);
        }

        private void OnChooseRightFolder(object sender, RoutedEventArgs e)
        {
            ChooseFolder(location => MainModel.Instance.SyncJobsModel.CurrentJob.RightLocation = location);
        }

        /// <summary>
        /// A folder of the disk becomes a location and is set on one side of the job; both lists
        /// then offer it.
        /// </summary>
        private void ChooseFolder(Action<LocationVo> setSide)
        {
            var path = Dialog.OpenFileDialog((string)FindResource("WizzardChooseFolder"));
            if (path == null) return;
            var location = LocationModel.CreateNewLocation(new LocationVo { Path = path });
            if (location == null) return;
            setSide(location);
            BindingOperations.GetBindingExpression(LeftLocation, DropDownControl.ItemsProperty)?.UpdateTarget();
            BindingOperations.GetBindingExpression(RightLocation, DropDownControl.ItemsProperty)?.UpdateTarget();
        }
    }
}
