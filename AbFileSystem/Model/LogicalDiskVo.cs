using System.IO;

namespace AbFileSystem.Model
{
    /// <summary>
    /// A drive of this machine as the system describes it.
    /// </summary>
    public class LogicalDiskVo
    {
        public LogicalDiskVo()
        {
        }

        public LogicalDiskVo(DriveInfo drive)
        {
            DriveType = drive.DriveType switch
            {
                System.IO.DriveType.Fixed => "Local Disk",
                System.IO.DriveType.Network => "Network Drive",
                System.IO.DriveType.Removable => "Removable Disk",
                System.IO.DriveType.CDRom => "CD-ROM Disc",
                _ => "Unknown"
            };
        }

        /// <summary>
        /// The kind of drive in words: "Local Disk", "Network Drive", "Removable Disk" and the like.
        /// </summary>
        public string DriveType { get; set; }

        public LogicalDiskVo GetClone()
        {
            return (LogicalDiskVo)MemberwiseClone();
        }
    }
}
