/*
 * Describes a device or drive location as a notifying value object whose setters raise change
 * events only when the value actually changes. Equals, GetHashCode and the == and != operators
 * compare RootPath alone. Two instances with different Id or Name but the same path therefore
 * count as the same device. GetClone produces a detached copy.
 */
using System;
using System.Linq;
using System.Reflection;
using AbCommons.ViewModels;
using AbFileSystem.Model;
using JetBrains.Annotations;

namespace TalnoRex.ViewModel.Vo
{
    public class DeviceVo: NotifyingValueObject
    {
        private DeviceType _deviceType;
        private string _id;

        private bool _source;
        private bool _sink;
        private string _rootPath;
        private bool _isNewEntry;
        private LogicalDiskVo _logicalDisk;

        /// <summary>
        /// A plain auto-property, so changing it raises no change notification.
        /// </summary>
        public string Name { get; set; }



        /// <summary>
        /// Copies public properties via setters, raising change events on the new object, then
        /// replaces the shared LogicalDisk with its own clone; a device without one keeps none.
        /// </summary>
        public DeviceVo GetClone()
        {
            var deviceNew = new DeviceVo();
            foreach (var propertyName in typeof(DeviceVo).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Select(item => item.Name).ToArray())
            {
                typeof(DeviceVo).GetProperty(propertyName).SetValue(deviceNew, typeof(DeviceVo).GetProperty(propertyName).GetValue(this, null), null);
            }
            deviceNew._logicalDisk = _logicalDisk?.GetClone();
            return deviceNew;

        }
        /// <summary>
        /// Falls back from Name to RootPath to Id, and returns null when all three are null.
        /// </summary>
        public override string ToString()
        {
            return Name ?? RootPath ?? Id;
        }

        public DeviceType DeviceType
        {
            get { return _deviceType; }
            set
            {
                if (value == _deviceType) return;
                _deviceType = value;
                OnPropertyChanged("DeviceType");
            }
        }

        public string Id
        {
            get { return _id; }
            set
            {
                if (value == _id) return;
                _id = value;
                OnPropertyChanged("Id");
            }
        }


        public bool Source
        {
            get { return _source; }
            set
            {
                if (value.Equals(_source)) return;
                _source = value;
                OnPropertyChanged("Source");
            }
        }


        public string RootPath
        {
            get { return _rootPath; }
            set
            {
                if (value == _rootPath) return;
                _rootPath = value;
                OnPropertyChanged("RootPath");
            }
        }

        public bool Sink
        {
            get { return _sink; }
            set
            {
                if (value.Equals(_sink)) return;
                _sink = value;
                OnPropertyChanged("Sink");
            }
        }

        public bool IsNewEntry
        {
            get { return _isNewEntry; }
            set
            {
                if (value.Equals(_isNewEntry)) return;
                _isNewEntry = value;
                OnPropertyChanged("IsNewEntry");
            }
        }

        public LogicalDiskVo LogicalDisk
        {
            get { return _logicalDisk; }
            set
            {
                // Uses the static Equals, so assigning a disk that LogicalDiskVo considers equal
                // raises no event.
                if (Equals(value, _logicalDisk)) return;
                _logicalDisk = value;
                OnPropertyChanged("LogicalDisk");
            }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceVo);
        }

        /// <summary>
        /// Paths are compared with string ==, which is ordinal and case-sensitive, so "D:\Data" and
        /// "d:\data" differ; two null paths are equal.
        /// </summary>
        public bool Equals(DeviceVo p)
        {
            // If parameter is null return false.
            if (ReferenceEquals(p, null))
            {
                return false;
            }

            // Optimization for a common success case.
            if (ReferenceEquals(this, p))
            {
                return true;
            }

            // If run-time types are not exactly the same, return false.
            if (GetType() != p.GetType())
            {
                return false;
            }

            // Return true if the fields match.
            return RootPath == p.RootPath;
        }

        /// <summary>
        /// Matches Equals: equal paths give equal hashes, and a null path hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            if (RootPath != null) return RootPath.GetHashCode();
            return 0;
        }

        // Default equality operator.
        public static bool operator ==(DeviceVo lhs, DeviceVo rhs)
        {
            // When lhs is non-null, Equals handles both a null rhs and a match. When lhs is null,
            // the result is true only if rhs is also null.
            if (!ReferenceEquals(lhs, null)) return lhs.Equals(rhs);

            // If both are null, or both are same instance, return true.

            // If one is null, but not both, return false.
            return ReferenceEquals(rhs, null);
        }


        // Default inequality operator.
        public static bool operator !=(DeviceVo lhs, DeviceVo rhs)
        {
            return !(lhs == rhs);
        }



    }
}
