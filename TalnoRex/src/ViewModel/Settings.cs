/*
 * Holds the application's persisted user settings and, when fetched, connects them to the running
 * WPF app. FetchModel runs after the base fetch. It finds the layout resource dictionary and
 * applies the tooltip flag to it, records the first-seen date for the current version, builds the
 * update-API model and subscribes to the state model. Once the state model reaches an app state,
 * an update check starts if automatic updates are on, and an available major or minor update opens
 * the settings screen. Properties marked XmlIgnore are computed on read; the others raise change
 * notifications only when the value actually changes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Xml.Serialization;
using TorbeVel.ModelView;
using JetBrains.Annotations;
using AbCommons.Collections;
using AbCommons.Helper;

using TorbeVel.Model.Vo;
using TalnoRex.ViewModel.Commands;
using BelnoNix.ViewModel;
using System.IO;
using System.Linq;

namespace TalnoRex.ViewModel
{
    public class Settings : AbstractSettingsModel
    {
        /// <summary>
        /// After a fetch only the hour and minute matter, because FetchModel moves the date part to
        /// the current day.
        /// </summary>
        private DateTime _syncTime;
        /// <summary>
        /// The constructor never assigns this, so it starts at default(DayOfWeek), which is Sunday
        /// (value 0).
        /// </summary>
        private DayOfWeek _syncDay;
        private Guid _instalationId;
        private int _toolTipCounter;
        private bool _showToolTips;
        private ResourceDictionary _layoutResource;

        private DateTime _lastShowExpire;

        private int _intervall;
        private bool _showProgress;



        /// <summary>
        /// All seven DayOfWeek values, Sunday through Saturday, built fresh on every read and never
        /// serialized.
        /// </summary>
        [XmlIgnore]
        public Array SyncDays { get { return Enum.GetValues(typeof(DayOfWeek)); } }

        [XmlIgnore]
        [UsedImplicitly]
        public AbApiModel AbApiModel { get; set; }

     
        
        /// <summary>
        /// Maps a version string to the time a fetch first saw that version. Entries for older
        /// versions stay, which lets ExpiresInDays look across every build of one major version.
        /// </summary>
        public SerializableDictionary<string, DateTime> InstallationDates { get; set; }
         
        public bool IsAdministrator
        {
            get
            {
                return ApplicationHelper.IsAdministrator();
            }
        }


        /// <summary>
        /// Defaults are sync at 18:00 today, interval 5, progress shown, a tooltip counter of 10,
        /// tooltips on, a fresh installation id, and all three file attributes excluded.
        /// </summary>
        public Settings()
            : base(App.AppInformation)
        {
            InstallationDates = new SerializableDictionary<string, DateTime>();



            _syncTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 18, 0, 0);
          
            _lastShowExpire = DateTime.Now;

            _intervall = 5;
            _showProgress = true;

            _toolTipCounter = 10;
            _showToolTips = true;
            _instalationId = Guid.NewGuid();

            _fileAttributesHidden = true;
            _fileAttributesSystem = true;
            _fileAttributesReadOnly = true;
        }


        protected override bool FetchModel()
        {
            base.FetchModel();

            // First throws InvalidOperationException when no merged dictionary has exactly this
            // pack URI, so Layout.xaml must already be merged into the application resources when
            // settings are fetched.
            _layoutResource = Application.Current.Resources.MergedDictionaries.First(dic => dic.Source.ToString() == "pack://application:,,,/TalnoRex;component/Resources/Layout.xaml");

            // Makes WPF render the whole process in software rather than on the GPU.
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            // Now that _layoutResource is set, this pushes the current flag into it.
            ToolTipService(ShowToolTips);


          
            // Only the first fetch under a given Version stores a date, so the entry keeps the
            // earliest time this version ran, not the latest.
            if (!InstallationDates.ContainsKey(Version))
                InstallationDates.Add(Version, DateTime.Now);

            const string licensetype = "WEBSITE";
            // The duration sent is the whole days since that stored date, formatted with the
            // invariant culture. A version first recorded 2 days and 20 hours ago sends "2".
            AbApiModel = new AbApiModel
            {
          
                AbApiId = "talnorex",
                UpdateParameter = new UpdateParameterVo
                {
                    AppVersion = Version,
                    Affiliate = Affiliate,
                    Licensetype = licensetype,
                    CurrentVersionInstallationDuration = (DateTime.Now - InstallationDates[Version]).Days.ToString(System.Globalization.CultureInfo.InvariantCulture)
                }
            };
            // The handler removes itself after the first switch into an app state, so the update
            // check starts at most once per subscription.
            MainModel.Instance.StateModel.PropertyChanged += StateModelOnPropertyChanged;

            // Keeps the loaded hour and minute but sets the date to today and the seconds to zero,
            // so a stored 07:45 from any earlier day becomes 07:45 today.
            _syncTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, SyncTime.Hour, SyncTime.Minute, 0);

            LordaNia.LanguageHelper.Reference.Init(AppInformation, null);

            return true;
        }

        /// <summary>
        /// Waits until AppState reaches a state that IsInAppState accepts, meaning App or a state
        /// under it; in startup, registration, shutdown and error states the subscription stays. It
        /// unsubscribes even when AutoUpdates is off, so turning updates on later starts no check
        /// until the next fetch.
        /// </summary>
        private void StateModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (
                propertyChangedEventArgs.PropertyName != "AppState")
                return;
            if (!MainModel.Instance.StateModel.IsInAppState())
                return;
           

            MainModel.Instance.StateModel.PropertyChanged -= StateModelOnPropertyChanged;

            if (!AutoUpdates)
                return;

            // Subscribing before CheckForUpdates means no property change raised by the check it
            // starts is missed.
            AbApiModel.PropertyChanged += AbApiModelOnPropertyChanged;
            AbApiModel.CheckForUpdates();

        }
       

        /// <summary>
        /// Takes the digits before the first dot, so "4.2.1" gives 4. A version with no dot makes
        /// IndexOf return -1 and Substring throw ArgumentOutOfRangeException. A non-numeric prefix
        /// makes int.Parse throw FormatException.
        /// </summary>
        private int MajorVersionNumber(string version = null)
        {
            version = version ?? Version;
            return int.Parse(version.Substring(0, version.IndexOf(".", StringComparison.Ordinal)));
        }

        /// <summary>
        /// Stays subscribed until a check finishes. A connection becoming available restarts the
        /// check, and IsCheckingForUpdates turning false ends the subscription whether or not a
        /// response arrived.
        /// </summary>
        private void AbApiModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == "IsConnectionAvailable" && AbApiModel.IsConnectionAvailable == true)
            {
                AbApiModel.CheckForUpdates();
                return;
            }
            if (propertyChangedEventArgs.PropertyName != "IsCheckingForUpdates")
                return;
            if (AbApiModel.IsCheckingForUpdates)
                return;
            AbApiModel.PropertyChanged -= AbApiModelOnPropertyChanged;
            if (AbApiModel.AbApiResponseVo == null || AbApiModel.AbApiResponseVo.Updates == null)
                return;
            // Nothing happens unless at least one of Major or Minor exists and reports
            // IsAvailable.
            if ((AbApiModel.AbApiResponseVo.Updates.Major == null || !AbApiModel.AbApiResponseVo.Updates.Major.IsAvailable) &&
                (AbApiModel.AbApiResponseVo.Updates.Minor == null || !AbApiModel.AbApiResponseVo.Updates.Minor.IsAvailable)
                )
                return;
            // Opening settings goes through the state machine, where OpenSettings has transitions
            // only from Main, Settings, Devices, Locations and their substates. The event is fired
            // only when the command's CanExecute agrees.
            var fireEvent = new FireStateEventCommand();
            if (fireEvent.CanExecute(StateModel.Events.OpenSettings))
                fireEvent.Execute(StateModel.Events.OpenSettings);

        }

          /// <summary>
          /// Writes the flag into the layout dictionary's "ShowToolTips" entry through
          /// ViewHelper.ExecuteOnGuiThread.
          /// </summary>
          private void ToolTipService(bool enable)
        {
            // The layout is fetched with the settings; a value loaded before that is applied once
            // FetchModel has it.
            if (_layoutResource == null)
                return;
            ViewHelper.ExecuteOnGuiThread(() => _layoutResource["ShowToolTips"] = enable);
        }


        [XmlIgnore]
        public bool AllowTaskSchedule
        {
            get
            {
                // Queried again on every read and never serialized.
                return AlleRen.TaskSchedulerHelper.IsServiceRunning();
            }
        }

        private bool _fileAttributesHidden;
        public bool FileAttributesHidden
        {
            get { return _fileAttributesHidden; }
            set
            {
                if (value == _fileAttributesHidden) return;
                _fileAttributesHidden = value;
                OnPropertyChanged("FileAttributesHidden");
            }
        }
        

        private bool _useShadowCopy;
        public bool UseShadowCopy
        {
            get { return _useShadowCopy; }
            set
            {
                if (value.Equals(_useShadowCopy)) return;
                _useShadowCopy = value;
                OnPropertyChanged("UseShadowCopy");
            }
        }

        private bool _fileAttributesSystem;
        public bool FileAttributesSystem
        {
            get { return _fileAttributesSystem; }
            set
            {
                if (value == _fileAttributesSystem) return;
                _fileAttributesSystem = value;
                OnPropertyChanged("FileAttributesSystem");
            }
        }

        private bool _fileAttributesReadOnly;
        public bool FileAttributesReadOnly
        {
            get { return _fileAttributesReadOnly; }
            set
            {
                if (value == _fileAttributesReadOnly) return;
                _fileAttributesReadOnly = value;
                OnPropertyChanged("FileAttributesReadOnly");
            }
        }

        /// <summary>
        /// Combines the three flags into one mask. With all three on, the constructor default, the
        /// mask is Hidden | System | ReadOnly; with none on it is 0.
        /// </summary>
        [XmlIgnore]
        public FileAttributes ExcludedAttributes
        {
            get
            {
                FileAttributes attributes = default(FileAttributes);
                if(FileAttributesHidden)
                    attributes |= FileAttributes.Hidden;
                if(FileAttributesSystem)
                    attributes |= FileAttributes.System;
                if(FileAttributesReadOnly)
                    attributes |= FileAttributes.ReadOnly;

                return attributes;
            }
        }


        public DateTime SyncTime
        {
            get { return _syncTime; }
            set
            {
                if (value.Equals(_syncTime)) return;
                _syncTime = value;
                OnPropertyChanged("SyncTime");
            }
        }

        public DayOfWeek SyncDay
        {
            get { return _syncDay; }
            set
            {
                if (value == _syncDay) return;
                _syncDay = value;
                OnPropertyChanged("SyncDay");
            }
        }

        /// <summary>
        /// Unlike the other setters, this one also updates the layout dictionary before raising the
        /// change notification.
        /// </summary>
        public bool ShowToolTips
        {
            get { return _showToolTips; }
            set
            {
                if (value.Equals(_showToolTips)) return;
                _showToolTips = value;
                ToolTipService(value);
                OnPropertyChanged("ShowToolTips");

            }
        }

        public int ToolTipCounter
        {
            get { return _toolTipCounter; }
            set
            {
                if (value == _toolTipCounter) return;
                _toolTipCounter = value;
                OnPropertyChanged("ToolTipCounter");
            }
        }

        public Guid InstalationId
        {
            get { return _instalationId; }
            set
            {
                if (value.Equals(_instalationId)) return;
                _instalationId = value;
                OnPropertyChanged("InstalationId");
            }
        }

        /// <summary>
        /// Always false unless the app's Expires feature is set; when it is, expired means
        /// ExpiresInDays is below zero.
        /// </summary>
        [XmlIgnore]
        public bool IsExpired
        {
            get
            {
                if(!App.AppInformation.Features.Expires)
                    return false;
                return ExpiresInDays < 0;
            }
        }

        /// <summary>
        /// Finds the earliest stored date among versions that share the current major number, then
        /// adds 30 to the whole days from now back to that date. A first record 10 days ago gives
        /// -10 + 30 = 20, and one 31 days ago gives -1. TimeSpan.Days truncates toward zero, so
        /// 30.9 days ago still gives 0.
        /// </summary>
        [XmlIgnore]
        public int ExpiresInDays
        {
            get
            {
                var major = MajorVersionNumber();
                // Starting from now means that with no matching version the result is 0 + 30 = 30.
                var oldestInstallation = DateTime.Now;
                foreach (var key in InstallationDates.Keys.Where(key => MajorVersionNumber(key) == major))
                {
                    // Subtracting now from both sides does not change the order, so this keeps the
                    // earliest date.
                    if (InstallationDates[key] - DateTime.Now < oldestInstallation - DateTime.Now)
                        oldestInstallation = InstallationDates[key];
                }
                return (oldestInstallation - DateTime.Now).Days + 30;
            }
        }

        public DateTime LastShowExpire
        {
            get { return _lastShowExpire; }
            set
            {
                if (value.Equals(_lastShowExpire)) return;
                _lastShowExpire = value;
                OnPropertyChanged("LastShowExpire");
            }
        }

        public int Intervall
        {
            get { return _intervall; }
            set
            {
                if (value == _intervall) return;
                _intervall = value;
                OnPropertyChanged("Intervall");
            }
        }

        public bool ShowProgress
        {
            get { return _showProgress; }
            set
            {
                if (value.Equals(_showProgress)) return;
                _showProgress = value;
                OnPropertyChanged("ShowProgress");
            }
        }

    
    }
}
