/*
 * Describes a sync location as a path relative to a device root, with an optional folder id, a
 * display name and a device type, and raises change notifications for bindings. The runtime link
 * to a DeviceVo decides IsConnected and lets GetCompletePath resolve an absolute path. That link,
 * the file watcher, IsConnected and NotUsedAnymore carry XmlIgnore, which keeps them out of XML
 * serialization. GetClone copies the declared public properties by reflection.
 */
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using AbCommons.ViewModels;
using JetBrains.Annotations;
using FileSystemWatcher = System.IO.FileSystemWatcher;

namespace TalnoRex.ViewModel.Vo
{
    public class LocationVo : NotifyingValueObject
    {
        #region Properties

        private string _path;

        /// <summary>
        /// _folderId is used on MTP and Portable devices
        /// </summary>
        private string _folderId;

        private string _name;
        private DeviceType _deviceType;
        private DeviceVo _deviceVo;

        /// <summary>
        /// This property has no XmlIgnore, unlike the runtime flags below it, so it is written when
        /// the object is XML-serialized.
        /// </summary>
        public bool IsNewEntry { get; set; }

        [XmlIgnore]
        public bool NotUsedAnymore { get; set; }

        [XmlIgnore]
        public FileSystemWatcher FileSystemWatcher { get; set; }

        /// <summary>
        /// Path is a relative path from the DeviceVo root
        /// </summary>
        public string GetCompletePath()
        {
            // With no linked device the path cannot be resolved, and an empty string is returned.
            if (DeviceVo == null)
            {
                return "";
            }
            var rootPath = DeviceVo.RootPath;
            // GetFullPath resolves ".." segments and resolves a relative root against the
            // process's current directory. For example, RootPath "D:\Backup" and Path "Photos"
            // give "D:\Backup\Photos".
            return System.IO.Path.GetFullPath(rootPath + System.IO.Path.DirectorySeparatorChar + this.Path);
        }

        /// <summary>
        /// IsConnected is derived from DeviceVo alone, and its setter ignores what it is given.
        /// Changes to it are announced by the DeviceVo setter.
        /// </summary>
        [XmlIgnore]
        public bool IsConnected { get { return DeviceVo != null; } set { } }
        
        /// <summary>
        /// DeviceVo property sets a connection between a DeviceVo and a LocationVo.
        /// 
        /// Used to detect if a Localtion path can be resolved.
        /// </summary>
        [XmlIgnore]
        public DeviceVo DeviceVo
        {
            get { return _deviceVo; }
            set
            {
                // The Equals check avoids raising both notifications when the same device is set
                // again.
                if (Equals(value, _deviceVo)) return;
                _deviceVo = value;
                OnPropertyChanged(nameof(DeviceVo));
                OnPropertyChanged(nameof(IsConnected));
            }
        }

        public LocationVo GetClone()
        {
            var cloneLocationVo = new LocationVo();
            // DeclaredOnly skips properties inherited from NotifyingValueObject. Each property is
            // copied through its setter, so every public instance property declared here needs a
            // setter or SetValue throws. The copy is shallow: the clone shares the same DeviceVo
            // and FileSystemWatcher objects.
            foreach (var key in typeof (LocationVo).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Select(item => item.Name).ToArray())
                typeof(LocationVo).GetProperty(key).SetValue(cloneLocationVo, typeof(LocationVo).GetProperty(key).GetValue(this, null), null);
            return cloneLocationVo;
        }


        public string Path
        {
            get { return _path; }
            set
            {
                if (value == _path) return;
                _path = value;
                OnPropertyChanged(nameof(Path));
            }
        }

        public string FolderId
        {
            get { return _folderId; }
            set
            {
                if (value == _folderId) return;
                _folderId = value;
                OnPropertyChanged(nameof(FolderId));
            }
        }
        
        public string Name
        {
            get { return _name; }
            set
            {
                if (value == _name) return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        
        public DeviceType DeviceType
        {
            get { return _deviceType; }
            set
            {
                if (value == _deviceType) return;
                _deviceType = value;
                OnPropertyChanged(nameof(DeviceType));
            }
        }


        #endregion

        public override string ToString()
        {
            // Only null falls through to the next choice, so the first non-null of Name, Path and
            // FolderId is shown.
            return Name ?? Path ?? FolderId ?? "Unknown Location";
        }
    }
}
