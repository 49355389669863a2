/*
 * Represents one folder of a sync entry by its Path. Name is derived from that path through
 * PathUtil.GetLastFolderOfPath on every read. Setting Path raises change notifications for both
 * Path and Name, because Name has no storage of its own and its setter discards values. Equality,
 * ==, != and GetHashCode all depend on Path alone.
 */
using System.Linq;
using System.Reflection;
using AbCommons.ViewModels;
using TalnoRex.Util.Io;

namespace TalnoRex.ViewModel.Vo
{
    public class SyncFolderVo : NotifyingValueObject
    {
        private string _path;

        public string Path
        {
            get { return _path; }
            set
            {
                if (value == _path) return;
                _path = value;
                OnPropertyChanged(nameof(Path));
                // Name is computed from Path, so without this notification bindings to Name would
                // keep the old text.
                OnPropertyChanged(nameof(Name));
            }
        }

        public SyncFolderVo GetClone()
        {
            var cloneFolderVo = new SyncFolderVo();
            // Path and Name are copied through their setters. Name's setter does nothing, so the
            // clone's Name follows from the copied Path whatever order the properties come in.
            foreach (var key in typeof(SyncFolderVo).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Select(item => item.Name).ToArray())
                typeof(SyncFolderVo).GetProperty(key).SetValue(cloneFolderVo, typeof(SyncFolderVo).GetProperty(key).GetValue(this, null), null);
            return cloneFolderVo;
        }

        public override string ToString()
        {
            // The folder is shown by its Name rather than by its full path.
            return Name;
        }

        #region Properties

        public string Name {
            get
            {
                return PathUtil.GetLastFolderOfPath(Path);
            }
            set
            {
            }
        }


        #endregion

        public override bool Equals(object obj)
        {
            return Equals(obj as SyncFolderVo);
        }

        /// <summary>
        /// String == is ordinal and case-sensitive, so "C:\Data" and "c:\data" count as different
        /// folders. An instance of a derived class never equals a plain SyncFolderVo.
        /// </summary>
        public bool Equals(SyncFolderVo p)
        {
            // If parameter is null, return false.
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
            return (Path == p.Path);
        }

        public override int GetHashCode()
        {
            // This is the hash of Path, or 0 for a null Path, matching Equals so that equal
            // folders hash alike.
            return Path?.GetHashCode() ?? 0;
        }

        public static bool operator ==(SyncFolderVo lhs, SyncFolderVo rhs)
        {
            // Check for null on left side.
            if (ReferenceEquals(lhs, null))
            {
                if (ReferenceEquals(rhs, null))
                {
                    // null == null = true.
                    return true;
                }

                // Only the left side is null.
                return false;
            }
            // Equals handles case of null on right side.
            return lhs.Equals(rhs);
        }

        public static bool operator !=(SyncFolderVo lhs, SyncFolderVo rhs)
        {
            return !(lhs == rhs);
        }
    }
}
