/*
 * Holds one sync job: its name and Id, the left and right LocationVo, the direction and the
 * automation schedule. It also keeps runtime status such as progress, messages and errors, which
 * carry XmlIgnore and stay out of XML serialization. As an ISyncJob it exposes its direction and a
 * single SyncEntryVo built from the complete paths of both locations. Identity rests on Id alone,
 * since Equals, == and GetHashCode ignore every other field. Ending a sync recomputes HasErrors
 * from ErrorsDictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using AbCommons.Collections;
using AbCommons.ViewModels;
using JetBrains.Annotations;
using SyncApi.Interfaces;
using SyncApi.Internal;
using FileAttributes = System.IO.FileAttributes;

namespace TalnoRex.ViewModel.Vo
{
    public class SyncJobVo : NotifyingValueObject, ISyncJob
    {
        private string _name;
        private Automations _automation;
        private bool _isSyncing;
        private string _statusMessage;
        private double _progress;
        private LocationVo _leftLocation;
        private LocationVo _rightLocation;
        private SyncDirection _direction;
        private DateTime _lastSync;
        private bool _success;
        private bool _editModus;

        private bool _hasErrors;
        private bool _showProgress;
        private bool _ignoreWarning;
        private string _statusLastFile;

        public SyncJobVo GetClone()
        {
            var cloneSyncJobVo = new SyncJobVo();
            // This is a shallow reflection copy of every public instance property declared here,
            // including the obsolete ones, which read null and ignore writes. The clone keeps the
            // same Id, so it equals the original, and it shares LeftLocation, RightLocation and
            // ErrorsDictionary with it. Reading ExcludedAttributes during the copy needs
            // MainModel.Instance.Settings to be reachable. Assigning the non-null AutomationList
            // raises an Automation change on the clone.
            foreach (var key in typeof(SyncJobVo).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Select(item => item.Name).ToArray())
                typeof(SyncJobVo).GetProperty(key).SetValue(cloneSyncJobVo, typeof(SyncJobVo).GetProperty(key).GetValue(this, null), null);
            return cloneSyncJobVo;
        }

        [XmlIgnore]
        public ArrayList AutomationList
        {
            get
            {
                // Each read builds a new ArrayList holding every Automations member in value
                // order: None, Automatic, Daily, Weekly. ArrayList is the exact type that
                // AutomationToDropDownItemControlConverter's list branch matches.
                var list = new ArrayList();
                foreach (var automation in Enum.GetValues(typeof (Automations)).OfType<Automations>())
                {
                    list.Add(automation);
                }
                return list;
            }
            set
            {
                // The assigned list is discarded. A null assignment also announces AutomationList,
                // and any assignment announces Automation.
                if (value == null)
                {
                    OnPropertyChanged(nameof(AutomationList));
                }
                OnPropertyChanged(nameof(Automation));
            }
        }
        
        [XmlIgnore]
        public bool IsNewEntry { get; set; }

        /// <summary>
        /// Id is the only basis of equality and hashing, so jobs that still have the default Id 0
        /// all equal one another.
        /// </summary>
        public ulong Id { get; set; }

        /// <summary>
        /// Unlike Progress, ShowProgress has no XmlIgnore and is serialized with the job.
        /// </summary>
        public bool ShowProgress { get { return _showProgress; } set {
            if (value.Equals(_showProgress)) return;
            _showProgress = value;
            OnPropertyChanged(nameof(ShowProgress));
        } }
        public SyncDirection GetDirection()
        {
            return Direction;
        }



        [XmlIgnore]
        public bool IsSyncing
        {
            get { return _isSyncing; }
            set {
                if (value.Equals(_isSyncing)) return;
                _isSyncing = value;
                // HasErrors is recomputed only when a sync ends, and is true when ErrorsDictionary
                // is non-null and non-empty. This runs before the IsSyncing notification, so
                // handlers of that notification already see the new HasErrors.
                if (!value)
                {
                    HasErrors = ErrorsDictionary != null && ErrorsDictionary.Count > 0;
                }
                OnPropertyChanged(nameof(IsSyncing));
            }
        }

        [XmlIgnore]
        public string StatusMessage {
            get { return _statusMessage; }
            set {
                if (value == _statusMessage) return;
                _statusMessage = value;
                OnPropertyChanged(nameof(StatusMessage));
            }
        }

        [XmlIgnore]
        public string StatusLastFile
        {
            get { return _statusLastFile; }
            set {
                if (value == _statusLastFile) return;
                _statusLastFile = value;
                OnPropertyChanged(nameof(StatusLastFile));
            }
        }

        public bool Success {
            get { return _success; }
            set {
                if (value.Equals(_success)) return;
                _success = value;
                OnPropertyChanged(nameof(Success));
            }
        }

        [XmlIgnore]
        public bool HasErrors {
            get { return _hasErrors; }
            set {
                if (value.Equals(_hasErrors)) return;
                _hasErrors = value;
                OnPropertyChanged(nameof(HasErrors));
            }
        }
        [XmlIgnore]
        public Dictionary<string, List<SyncApi.Vo.SyncError>> ErrorsDictionary { get; set; }

        [XmlIgnore]
        public FileAttributes ExcludedAttributes
        {
            // The value is read from the application-wide settings on every access, so all jobs
            // report the same value, and assignments are dropped.
            get { return MainModel.Instance.Settings.ExcludedAttributes; }
            set {
            }
        }
        public bool UseShadowCopy { get; set; }

        [XmlIgnore]
        public double Progress {
            get { return _progress; }
            set {
                if (value.Equals(_progress)) return;
                _progress = value;
                OnPropertyChanged(nameof(Progress));
            }
        }

        public string GetLeftLocation()
        {
            // LeftLocation must be set. A location with no device gives an empty string from
            // GetCompletePath.
            return LeftLocation.GetCompletePath();
        }

        public string GetRightLocation()
        {
            return RightLocation.GetCompletePath();
        }

        /// <summary>
        /// The job syncs its left location, the source, with its right one, the sink.
        /// </summary>
        public List<ISyncEntry> GetSyncEntries()
        {
            // This always returns exactly one entry, built from the left (source) and right (sink)
            // complete paths. A side whose location has no device gets an empty path.
            return new List<ISyncEntry>
            {
                new SyncEntryVo
                {
                    LeftSide = new SyncFolderVo { Path = GetLeftLocation() },
                    RightSide = new SyncFolderVo { Path = GetRightLocation() }
                }
            };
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

        public Automations Automation
        {
            get { return _automation; }
            set
            {
                // A new job starts at None, the enum default, which is also what
                // AutomationToDropDownItemControlConverter returns for a key it has not seen.
                if (value == _automation) return;
                _automation = value;
                OnPropertyChanged(nameof(Automation));
            }
        }
        
        [XmlIgnore]
        public bool EditModus
        {
            get { return _editModus; }
            set
            {
                if (value.Equals(_editModus)) return;
                _editModus = value;
                OnPropertyChanged(nameof(EditModus));
            }
        }

        public LocationVo LeftLocation
        {
            get { return _leftLocation; }
            set
            {
                if (Equals(value, _leftLocation)) return;
                _leftLocation = value;
                OnPropertyChanged(nameof(LeftLocation));
            }
        }

        public LocationVo RightLocation
        {
            get { return _rightLocation; }
            set
            {
                if (Equals(value, _rightLocation)) return;
                _rightLocation = value;
                OnPropertyChanged(nameof(RightLocation));
            }
        }

        /// <summary>
        /// Last time when synchronisation between left directoryVo and right directoryVo has been happened
        /// Date is per default just DateTime.Min, to indicated that no Sync has been happen yet
        /// </summary>
        public DateTime LastSync
        {
            get { return _lastSync; }
            set
            {
                if (value.Equals(_lastSync)) return;
                _lastSync = value;
                OnPropertyChanged(nameof(LastSync));
            }
        }

        public SyncDirection Direction
        {
            get { return _direction; }
            set
            {
                if (value == _direction) return;
                _direction = value;
                OnPropertyChanged(nameof(Direction));
            }
        }

        [XmlIgnore]
        public bool IgnoreWarning {
            get { return _ignoreWarning; }
            set {
                if (value.Equals(_ignoreWarning)) return;
                _ignoreWarning = value;
                OnPropertyChanged(nameof(IgnoreWarning));
            }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SyncJobVo);
        }
        
        public bool Equals(SyncJobVo p)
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
            return (Id == p.Id);
        }
        
        /// <summary>
        /// For example, Id 2147483652, which is int.MaxValue plus 5, hashes to 5, the same as Id 5.
        /// Such collisions are allowed, because Equals still compares the full Id.
        /// </summary>
        public override int GetHashCode()
        {
            // Uses Id alone, as Equals does, so a job renamed or moved keeps its hash.
            // Id % int.MaxValue keeps the cast to int from overflowing.
            return (int)(Id % int.MaxValue);
        }

        public static bool operator ==(SyncJobVo lhs, SyncJobVo rhs)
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

        public static bool operator !=(SyncJobVo lhs, SyncJobVo rhs)
        {
            return !(lhs == rhs);
        }

        #region Deprecated

        /// <summary>
        /// Obsolete with error true makes any direct use in code a compile error. The getters
        /// return null, the setters drop values, and XmlIgnore keeps these properties out of
        /// serialization. GetClone still reads and writes them through reflection, which the
        /// attribute does not block.
        /// </summary>
        [Obsolete("Not used anymore", true), XmlIgnore]
        public ThreadSafeObservableCollection<SyncEntryVo> SyncEntries { get { return null; } set { } }

        [Obsolete("Not used anymore", true), XmlIgnore]
        public SyncEntryVo NewSyncEntryVo { get { return null; } set { } }

        #endregion
        #region Enum

        public enum Automations
        {
            /// <summary>
            /// None is the first member, with value 0, so it is the default for a new job's
            /// Automation and for an Automations lookup that finds nothing.
            /// </summary>
            None,
            Automatic,
            Daily,
            Weekly
        }

        #endregion
    }
}
