/*
 * Pairs a source folder (LeftSide) with a sink folder (RightSide) as one ISyncEntry, whose
 * GetSource and GetSink return the two paths. Two entries are equal when both sides are equal by
 * SyncFolderVo's path comparison, and ==, != and GetHashCode follow the same rule. GetClone copies
 * the properties and then gives the clone its own copies of both folders.
 */
using System.Linq;
using System.Reflection;
using AbCommons.ViewModels;
using TalnoRex.Util;
using SyncApi.Interfaces;

namespace TalnoRex.ViewModel.Vo
{
    public class SyncEntryVo : NotifyingValueObject, ISyncEntry
    {
        private SyncFolderVo _leftSide;
        private SyncFolderVo _rightSide;

        public SyncEntryVo GetClone()
        {
            var syncEntryVo = new SyncEntryVo();
            foreach (var key in typeof (SyncEntryVo).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Select(item => item.Name).ToArray())
            {
                typeof(SyncEntryVo).GetProperty(key).SetValue(syncEntryVo, typeof(SyncEntryVo).GetProperty(key).GetValue(this, null), null);
            }
            // These lines replace the shared references copied just above with separate folder
            // clones. They write the fields directly, so no change notification fires. Both sides
            // must be non-null here, or GetClone throws NullReferenceException.
            syncEntryVo._leftSide = LeftSide.GetClone();
            syncEntryVo._rightSide = RightSide.GetClone();
            return syncEntryVo;
        }

        public SyncFolderVo LeftSide
        {
            get { return _leftSide; }
            set
            {
                if (Equals(value, _leftSide)) return;
                _leftSide = value;
                OnPropertyChanged(nameof(LeftSide));
            }
        }

        public SyncFolderVo RightSide
        {
            get { return _rightSide; }
            set
            {
                if (Equals(value, _rightSide)) return;
                _rightSide = value;
                OnPropertyChanged(nameof(RightSide));
            }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SyncEntryVo);
        }

        /// <summary>
        /// The side comparison uses SyncFolderVo's == operator, so two distinct folder objects with
        /// the same Path count as equal.
        /// </summary>
        public bool Equals(SyncEntryVo p)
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
            return (LeftSide == p.LeftSide) && (RightSide == p.RightSide);
        }

        public override int GetHashCode()
        {
            // Equal entries have equal side paths and therefore equal hashes, which keeps
            // Dictionary and HashSet lookups consistent with Equals. For example, a left hash of
            // 123456 contributes 456, and a right hash of 789 adds to give 1245. C#'s % keeps the
            // sign, so a left hash of -1234 contributes -234.
            return (LeftSide == null ? 0 : LeftSide.GetHashCode() % 1000) + (RightSide == null ? 0 : RightSide.GetHashCode());
        }

        public static bool operator ==(SyncEntryVo lhs, SyncEntryVo rhs)
        {
            // Two nulls compare equal, and a null left with a non-null right is unequal. Equals
            // covers the case of a null on the right.
            if (ReferenceEquals(lhs, null))
            {
                return ReferenceEquals(rhs, null);
            }

            // Return true if the fields match:
            return lhs.Equals(rhs);
        }

        public static bool operator !=(SyncEntryVo lhs, SyncEntryVo rhs)
        {
            return !(lhs == rhs);
        }

        public string GetSource()
        {
            // LeftSide must be set, or this throws NullReferenceException.
            return LeftSide.Path;
        }

        public string GetSink()
        {
            // RightSide must be set, or this throws NullReferenceException.
            return RightSide.Path;
        }
    }
}
