/*
 * Keeps the list of sync folder locations: it reads them from an XML file under the local
 * application data folder, adds one location for each existing Documents, Music, Pictures and
 * Videos folder, and writes the list back. Each location is identified by the replica id that
 * SyncApi returns for its path. Its Path is stored relative to the drive root, so it can be
 * matched to whichever device in DeviceModel yields the same id for RootPath plus that Path.
 * FetchModel loads the file, builds the defaults and subscribes to language and device changes,
 * which re-run the device matching. StoreModel drops locations that are neither a special folder
 * nor used by a job, then saves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Xml.Serialization;
using AbFileSystem.Model;
using LordaNia;
using AbLog;
using TalnoRex.ViewModel.Vo;
using BelnoNix.ViewModel;
using SyncApi;

namespace TalnoRex.ViewModel
{
    /// <summary>
    /// Static helpers such as CreateNewLocation and CreateDefaultWindowsLocations act on
    /// MainModel.Instance.LocationModel, not on the instance they are called from.
    /// </summary>
    public class LocationModel : BelnoNix.ViewModel.AbstractModel
    {
        #region private members
        /// <summary>
        /// Backing list for UserLocations; replaced as a whole on load and on store, and appended
        /// to by CreateNewLocation.
        /// </summary>
        private List<LocationVo> _userLocations;
        private const string XmlFileName = "Locations.xml";
        /// <summary>
        /// Cache filled on the first read of WindowsSpecialFolders and kept for the rest of the
        /// process.
        /// </summary>
        private static ArrayList _windowsSpecialFolders;
        #endregion

        #region private properties

        private string FilePath { get; set; }

        #endregion


        public LocationModel()
            : base()
        {

            // The XML file lives in a company and app subfolder of LocalApplicationData; the
            // directory itself is created only when storing.
            FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), App.AppInformation.CompanyName, App.AppInformation.AppName);

            // Starts empty so AllLocations and CreateNewLocation can enumerate it before
            // LoadLocations has run.
            UserLocations = new List<LocationVo>();


        }

        #region static methods 

        /// <summary>
        /// Maps the logical disk's DriveType text to a DeviceType, e.g. "Network Drive" gives
        /// Network and "Removable Disk" gives Drive.
        /// </summary>
        public static void GuessDeviceType(LocationVo location)
        {
            if (location.DeviceVo == null || location.DeviceVo.LogicalDisk==null)
            {
                // Without a device or logical disk the drive type can't be read, so the location
                // is marked NotLoaded rather than NotSet.
                location.DeviceType = DeviceType.NotLoaded;

                return;
            }

            switch (location.DeviceVo.LogicalDisk.DriveType)
            {
                case "Local Disk":
                    location.DeviceType = DeviceType.Pc;
                    break;

                case "Network Drive":
                    location.DeviceType = DeviceType.Network;
                    break;

                case "Removable Disk":
                    location.DeviceType = DeviceType.Drive;
                    break;

                // Any string not listed above maps to NotSet; the match is exact and
                // case-sensitive.
                default:
                    location.DeviceType = DeviceType.NotSet;
                    break;
            }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Loads stored locations and creates default windows locatios
        /// </summary>
        /// <returns></returns>
        protected override bool FetchModel()
        {
            Progress = 0;

            //bind to languageswitch event
            MainModel.Instance.Settings.PropertyChanged -= LanguageOnPropertyChanged;
            // Removing before adding keeps a single subscription if FetchModel runs more than
            // once.
            MainModel.Instance.Settings.PropertyChanged += LanguageOnPropertyChanged;


            //load stored locations
            LoadLocations();
            // LoadLocations always returns true, so its result is not checked; a missing directory
            // or unreadable file leaves UserLocations as it was.
            Progress = 30;

            //create default os locations for each language
            DefaultWindowsLocations = CreateDefaultWindowsLocations();

            // The defaults have to follow LoadLocations: CreateNewLocation reuses stored locations
            // with the same replica id and appends new ones to UserLocations, which LoadLocations
            // would otherwise replace. Each new default also calls StoreLocations, which sets
            // Progress to 0 and then 100 before this line runs.
            Progress = 60;
            //bind to device model 
            MainModel.Instance.DeviceModel.PropertyChanged -= DeviceModelOnPropertyChanged;
            MainModel.Instance.DeviceModel.PropertyChanged += DeviceModelOnPropertyChanged;

            //initializing devicemodel is done before locationmodel
            if (MainModel.Instance.DeviceModel.CurrentModelState == ModelState.Valid)
            {
                // Matching runs on this thread here; if DeviceModel is not yet Valid,
                // DeviceModelOnPropertyChanged connects the locations later through the
                // dispatcher.
                ConnectAllLocationsToDevices(asynchron: false);
            }
            Progress = 100;
            return true;
        }


        //register to device model events
        private void DeviceModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only a switch to Valid or a new device list re-runs matching, and then every
            // location is queued on the dispatcher again.
            if (propertyChangedEventArgs.PropertyName == "CurrentModelState")
            {
                //now bind
                if (MainModel.Instance.DeviceModel.CurrentModelState == ModelState.Valid)
                {
                    ConnectAllLocationsToDevices();
                }

            } else if (propertyChangedEventArgs.PropertyName == "AllDevices")
            {
                ConnectAllLocationsToDevices();
            }

        }

        /// <summary>
        /// With asynchron true, one dispatcher call is queued per location; with false, all are
        /// matched before this method returns.
        /// </summary>
        private void ConnectAllLocationsToDevices(bool asynchron = true)
        {
            foreach (var userLocation in UserLocations)
            {
                ConnectLocationToDevice(userLocation, asynchron);
            }
        }

        //reloads labels after a language switch
        private void LanguageOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only the LanguageChanged notification is handled; every other settings change is
            // ignored.
            if (propertyChangedEventArgs.PropertyName != "LanguageChanged")
            {
                return;
            }

            //apply changed language to default locations e.g "My Music"->"Meine Musik"
            OnPropertyChanged("DefaultWindowsLocations");

            OnPropertyChanged("AllLocations");
        }


        protected override bool StoreModel()
        {
            // Unused locations are dropped here, so after a store they are gone both from the file
            // and from UserLocations.
            UserLocations = GetUsedUserLocations();

            return StoreLocations();
        }
        
        /// <summary>
        /// For each side of the current job, a location whose FolderId is not yet a GUID is
        /// replaced by the registered location for its path; if CreateUserLocation returns null,
        /// the existing location is kept.
        /// </summary>
        public void CheckLocationsOfCurrentJob()
        {
            MainModel.Instance.SyncJobsModel.CurrentJob.LeftLocation = CreateUserLocation(MainModel.Instance.SyncJobsModel.CurrentJob.LeftLocation)  ?? MainModel.Instance.SyncJobsModel.CurrentJob.LeftLocation;
            MainModel.Instance.SyncJobsModel.CurrentJob.RightLocation = CreateUserLocation(MainModel.Instance.SyncJobsModel.CurrentJob.RightLocation) ?? MainModel.Instance.SyncJobsModel.CurrentJob.RightLocation;
        }

        #endregion


        #region private methods

        private LocationVo CreateUserLocation(LocationVo location)
        {
            //not new
            Guid dummyGuid;
            // A FolderId that parses as a GUID means the location already has a replica id, so
            // nothing is created.
            if (Guid.TryParse(location.FolderId, out dummyGuid))
            {
                return null;
            }

            return CreateNewLocation(location);
        }



        //Creates a new LocationVo from given distinct basis, resulting folderId will be searched in existing locations first - returns unsaved location which should be moved into UserLocations
        //Will return same with additional informations if folderId allready exists
        public static LocationVo CreateNewLocation(LocationVo basis, bool abort = false)
        {

            // A missing basis or path gets exactly one more attempt after half a second. The
            // second call passes abort: true, so the recursion stops there and returns null if
            // the path is still missing.
            if (basis == null || basis.Path == null)
            {
                if (abort)
                {
                    return null;
                }

                //maybe process has not finished -> wait
                Thread.Sleep(500);

                return CreateNewLocation(basis, abort: true);
            }

            // The replica id identifies the folder; Guid.Empty means no id was obtained, and no
            // location is created.
            var guid = SyncApi.SyncApi.CreateOrGetReplicaId(basis.Path);

            if(guid == Guid.Empty)
            {
                return null;
            }

            //search for FolderId in UserLocations
            foreach (var userLocation in MainModel.Instance.LocationModel.UserLocations.Where(userLocation => userLocation.FolderId == guid.ToString()))
            {
                return userLocation;
            }
            
            //insert new at UserLocations
            var root = new DirectoryInfo(basis.Path).Root;

            var newLocation = basis.GetClone();
            // The drive root is cut out of the path, e.g. "C:\Users\x\Music" with root "C:\"
            // becomes "Users\x\Music" and is named "Music"; for "C:\" itself the path becomes
            // empty and the name is "C:\".
            newLocation.Path = basis.Path.Remove(basis.Path.IndexOf(root.Name, StringComparison.InvariantCulture), root.Name.Length);

            newLocation.Name = string.IsNullOrWhiteSpace(newLocation.Path)
                ? root.Name
                : newLocation.Path.Split(Path.DirectorySeparatorChar).Last();
            newLocation.FolderId = guid.ToString();
            
            // Matching is queued on the dispatcher, so DeviceVo may still be unset when this
            // method returns.
            MainModel.Instance.LocationModel.ConnectLocationToDevice(newLocation);

            MainModel.Instance.LocationModel.UserLocations.Add(newLocation);

            //save new location
            MainModel.Instance.LocationModel.StoreLocations();

            return newLocation;
        }

        private void ConnectLocationToDevice(LocationVo location, bool asynchron = true)
        {
            

            // The dispatcher runs ConnectLocationToDeviceSynchron on the UI thread later; without
            // a running Application nothing is queued and DeviceVo stays as it was.
            if (asynchron)
            {
                if (Application.Current == null)
                {
                    return;
                }

                // BugReportVo.LastLocation records this step before the work is handed to the
                // dispatcher.
                BugReportVo.LastLocation = "Before Application.Current.Dispatcher.BeginInvoke in class type: " + GetType();
                Application.Current.Dispatcher.BeginInvoke((Action)(() => ConnectLocationToDeviceSynchron(location)));
            }
            else 
            {
                ConnectLocationToDeviceSynchron(location);
            }
        }

        private void ConnectLocationToDeviceSynchron(LocationVo location)
        {
            try
            {
                // Each device is tested by joining its RootPath, a separator and the root-relative
                // location.Path, e.g. RootPath "E:" and Path "Users\x\Music" give
                // "E:\Users\x\Music". The first device whose non-empty replica id at that path
                // equals FolderId is taken.
                foreach (var device in (from device in MainModel.Instance.DeviceModel.AllDevices
                                        select new { device, path = Path.GetFullPath(device.RootPath + Path.DirectorySeparatorChar.ToString(CultureInfo.InvariantCulture) + location.Path) }//set test path
                                            into folder
                                            select new { folder, guid = SyncApi.SyncApi.GetReplicaId(folder.path) } //get each replica guid
                                            into match
                                            where match.guid != Guid.Empty
                                            where match.guid.ToString() == location.FolderId //compare
                                            select match.folder).Select(folder => folder.device)) //select device from tuple
                {
                    location.DeviceVo = device;
                    return;
                }
            }
            catch (Exception e)
            {
                // Any exception in the query, e.g. from GetFullPath or the SyncApi call, is only
                // logged at debug level and falls through to clearing DeviceVo.
                Log.Instance.Debug("ConnectLocationToDeviceSynchron: " + e);
            }
            //fallback
            location.DeviceVo = null;
        }

        private void FileSystemWatcherOnDeleted(object sender, FileSystemEventArgs fileSystemEventArgs)
        {
        }


        /// <summary>
        /// Everything up to the first separator of the special folder's path is cut off, so the
        /// comparison uses the same root-relative form as location.Path. Example:
        /// "C:\Users\x\Music" becomes "Users\x\Music".
        /// </summary>
        internal static bool IsSpecialFolder(Environment.SpecialFolder specialFolder, LocationVo location)
        {
            // For an unavailable folder GetFolderPath returns an empty string, IndexOf gives -1
            // and Substring(0) yields "", which matches only a location with an empty Path. The
            // comparison is ordinal and case-sensitive.
            var path = Environment.GetFolderPath(specialFolder);
            return String.Equals(path.Substring(path.IndexOf(Path.DirectorySeparatorChar) + 1), location.Path);
        }

        private List<LocationVo> GetUsedUserLocations()
        {
            //mark every location as unused until a use is found
            foreach (var location in UserLocations)
            {
                // A location is kept if its Path equals one of the existing special folders, or if
                // its FolderId is the left or right FolderId of any sync job; NotUsedAnymore stays
                // true on all others.
                location.NotUsedAnymore = true;

                //search in standard locations
                foreach (Environment.SpecialFolder item in WindowsSpecialFolders)
                {
                    if (IsSpecialFolder(item, location))
                    {
                        location.NotUsedAnymore = false;
                        break;
                    }
                }

                //search in jobs
                foreach (var job in MainModel.Instance.SyncJobsModel.SyncJobs)
                {
                    if (job.LeftLocation.FolderId == location.FolderId || job.RightLocation.FolderId == location.FolderId)
                    {
                        location.NotUsedAnymore = false;
                        break;
                    }
                }
            }

            // A new list is returned; replacing UserLocations with it is left to the caller.
            var allLocations = new List<LocationVo>();
            foreach (var userLocation in UserLocations.Where(location => !location.NotUsedAnymore))
            {
                allLocations.Add(userLocation);
            }

            return allLocations;
        }

        public bool StoreLocations()
        {
            Progress = 0;

            StreamWriter storeWriter = null;
            try
            {
                // The directory is created on demand; the file is then overwritten, not appended
                // to.
                if (!Directory.Exists(FilePath))
                {
                    Directory.CreateDirectory(FilePath);
                }

                storeWriter = new StreamWriter(Path.Combine(FilePath, XmlFileName), false);

                var serializer = new XmlSerializer(typeof(List<LocationVo>));
                serializer.Serialize(storeWriter, UserLocations);
            }
            catch (Exception e)
            {
                // A failed write is logged as fatal and reported as false; Progress stays at 0 in
                // that case.
                Log.Instance.Fatal("StoreLocations: " + e);
                return false;
            }
            finally
            {
                if (storeWriter != null)
                {
                    storeWriter.Dispose();
                }

            }

            Progress = 100;

            return true;
        }

        private bool LoadLocations()
        {
            StreamReader loadReader = null;

            try
            {
                // No settings directory means nothing has been stored yet, so UserLocations keeps
                // its current contents.
                if (!Directory.Exists(FilePath))
                {
                    return true;
                }

                loadReader = new StreamReader(Path.Combine(FilePath, XmlFileName));

                var serializer = new XmlSerializer(typeof(List<LocationVo>));
                var storedLocations = serializer.Deserialize(loadReader) as List<LocationVo>;

                // An empty or null result is never assigned, so UserLocations keeps its current
                // contents.
                if (storedLocations == null || storedLocations.Count == 0)
                {
                    InitializeWithNoStoredLocations();
                    return true;
                }

                //load stored locations
                UserLocations = storedLocations;

            }
            catch (Exception)
            {
                // A missing file or malformed XML ends up here, and the method still returns true.
                InitializeWithNoStoredLocations();
            }
            finally
            {
                if (loadReader != null)
                {
                    loadReader.Dispose();
                }
            }

            return true;
        }

        /// <summary>
        /// Returns both, user and default locations
        /// </summary>   
        public ArrayList AllLocations
        {
            get
            {
                var returnList = new ArrayList();
                // A new list is built on every call, with user locations listed before the
                // defaults. CreateNewLocation keeps the defaults among the user locations too, so
                // those are listed once, as defaults.
                returnList.AddRange(UserLocations.Where(location => !DefaultWindowsLocations.Contains(location)).ToList());
                returnList.AddRange(DefaultWindowsLocations);
                return returnList;
            }
        }

        /// <summary>
        /// Returns automatically created user locations based on DefaultWindowsLocations
        /// </summary>  
        public ArrayList DefaultWindowsLocations { get; set; }


        /// <summary>
        /// Keeps only those of Personal, MyMusic, MyPictures and MyVideos whose directory existed
        /// on first access; a folder that is missing or throws is skipped silently.
        /// </summary>
        public static ArrayList WindowsSpecialFolders
        {
            get
            {
                if (_windowsSpecialFolders != null)
                {
                    return _windowsSpecialFolders;
                }
                
                var specialFolders = new ArrayList();
                specialFolders.Add(Environment.SpecialFolder.Personal);
                specialFolders.Add(Environment.SpecialFolder.MyMusic);
                specialFolders.Add(Environment.SpecialFolder.MyPictures);
                specialFolders.Add(Environment.SpecialFolder.MyVideos);

                _windowsSpecialFolders = new ArrayList();

                foreach (Environment.SpecialFolder item in specialFolders)
                {
                    try
                    {
                        var path = Environment.GetFolderPath(item);

                        if (Directory.Exists(path))
                        {
                            _windowsSpecialFolders.Add(item);
                        }
                    }
                    catch (Exception)
                    { }
                }
                return _windowsSpecialFolders;
            }
        }

        /// <summary>
        /// Each default is registered through CreateNewLocation, so it also becomes a user location
        /// and is saved, and its DeviceType is forced to Pc. Folders for which no location comes
        /// back are left out.
        /// </summary>
        private static ArrayList CreateDefaultWindowsLocations()
        {
            var defaultWindowsLocations = new ArrayList();

            foreach (Environment.SpecialFolder item in WindowsSpecialFolders)
            {
                var location = CreateNewLocation(new LocationVo { Path = Environment.GetFolderPath(item) });

                if (location != null)
                {
                    location.DeviceType = DeviceType.Pc;
                    defaultWindowsLocations.Add(location);
                }
            }

            return defaultWindowsLocations;
        }

        private void InitializeWithNoStoredLocations()
        {
        }

        public List<LocationVo> UserLocations
        {
            get { return _userLocations; }
            private set
            {
                // Equals on lists compares references, so assigning the same list raises no
                // change; adding items to the list never raises UserLocations either.
                if (Equals(value, _userLocations))
                {
                    return;
                }
                _userLocations = value;
                OnPropertyChanged("UserLocations");
            }
        }

        /// <summary>
        /// AllLocations is derived from UserLocations, so a collection change is reported as an
        /// AllLocations change.
        /// </summary>
        private void UserLocationsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            OnPropertyChanged("AllLocations");
        }

        #endregion
    }
}
