using System.IO;
using System.Linq;
using AbCommons.Collections;
using AbFileSystem.Model;
using TalnoRex.ViewModel.Vo;

namespace TalnoRex.ViewModel
{
    /// <summary>
    /// The ready drives of this machine as devices; locations are paths on them.
    /// </summary>
    public class DeviceModel : BelnoNix.ViewModel.AbstractModel
    {
        public ThreadSafeObservableCollection<DeviceVo> AllDevices { get; } = new ThreadSafeObservableCollection<DeviceVo>();

        protected override bool FetchModel()
        {
            Progress = 0;
            // The list is rebuilt from scratch on each fetch, so removed drives disappear. Drives
            // that are not ready are skipped, because reading their label or root would throw.
            AllDevices.Clear();
            foreach (var drive in DriveInfo.GetDrives().Where(drive => drive.IsReady))
            {
                AllDevices.Add(new DeviceVo
                {
                    Id = drive.Name,
                    Name = string.IsNullOrWhiteSpace(drive.VolumeLabel) ? drive.Name : drive.VolumeLabel,
                    RootPath = drive.RootDirectory.FullName,
                    DeviceType = drive.DriveType == DriveType.Fixed ? DeviceType.Pc
                        : drive.DriveType == DriveType.Network ? DeviceType.Network
                        : drive.DriveType == DriveType.Removable ? DeviceType.Drive
                        : DeviceType.NotSet,
                    LogicalDisk = new LogicalDiskVo(drive)
                });
            }
            // LocationModel reconnects all its locations when it sees this property name.
            OnPropertyChanged(nameof(AllDevices));
            Progress = 100;
            return true;
        }

        /// <summary>
        /// Devices are only read from the system, so there is nothing to save.
        /// </summary>
        protected override bool StoreModel()
        {
            return true;
        }
    }
}
