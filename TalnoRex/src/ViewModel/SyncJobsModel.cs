/*
 * Keeps the list of synchronisation jobs and persists it as SyncJobs.xml in a per-user local
 * application data folder. A collection hook subscribes to each job's property changes, so that
 * IsSyncing reflects whether any job is syncing and every Automation change recomputes the
 * strictest automation level. A level change registers a matching scheduled Windows task that
 * launches this executable with the silent parameter. It also runs a 2.5-second timer while
 * recurring jobs exist. FetchModel loads the jobs, then subscribes to the state and settings
 * models. A wizard edits CurrentJob through SetCurrentJob, SaveCurrentSyncJob and ResetNewSyncJob.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using AbCommons.Collections;
using AbCommons.Helper;
using TalnoRex.ViewModel.Commands;
using TalnoRex.ViewModel.Vo;
using AlleRen;
using JetBrains.Annotations;
using BelnoNix.ViewModel;
using SyncApi.Internal;
using Timer = System.Timers.Timer;

namespace TalnoRex.ViewModel
{
	public class SyncJobsModel : BelnoNix.ViewModel.AbstractModel
	{
		/// <summary>
		/// Id for the next new job; FetchModel sets it to the largest stored Id plus one.
		/// </summary>
		private ulong _nextSyncJobId;
		private readonly ThreadSafeObservableCollection<SyncJobVo> _syncJobs = new ThreadSafeObservableCollection<SyncJobVo>();
		private SyncJobVo _currentJob;
		private bool _isSyncing;
		private bool _hasRecurringJobs ;
		/// <summary>
		/// Interval is 2500 ms; the HasRecurringJobs setter enables it. No SynchronizingObject is
		/// set, so Elapsed is raised on a thread-pool thread.
		/// </summary>
		readonly Timer _automatedSyncTimer = new Timer(2500);
		
		private bool _hasAutomatedJobs;
		private const string XmlFileName = "SyncJobs.xml";

		/// <summary>
		/// Holds the folder only; the file name is combined with it when reading and writing.
		/// </summary>
		private string FilePath { get; set; }

		public SyncJobsModel()
		{
			FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), App.AppInformation.CompanyName, App.AppInformation.AppName);
			// Subscribed before any job is added, so every job that enters the collection gets its
			// property handler.
			SyncJobs.CollectionChanged += SyncJobsOnCollectionChanged;
			_automatedSyncTimer.Elapsed += AutomatedSyncTimerElapsed;
		}

		private void SyncJobsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
		{
			// As discussed here : http://msdn.microsoft.com/en-us/library/b1yfkh5e%28v=vs.80%29.aspx
			if (notifyCollectionChangedEventArgs.OldItems != null)
				foreach (SyncJobVo job in notifyCollectionChangedEventArgs.OldItems)
				{
					// Automation is recomputed once per removed or added item.
					job.PropertyChanged -= JobOnPropertyChanged;
					CheckAutomation();
				}

			if (notifyCollectionChangedEventArgs.NewItems != null)
				foreach (SyncJobVo job in notifyCollectionChangedEventArgs.NewItems)
				{
					job.PropertyChanged += JobOnPropertyChanged;
					CheckAutomation();
				}
		}

		private void JobOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			// Example: with two jobs syncing, one finishing leaves IsSyncing true until the other
			// finishes too.
			if (propertyChangedEventArgs.PropertyName == "IsSyncing")
				IsSyncing = SyncJobs.Any(job => job.IsSyncing);
			if (propertyChangedEventArgs.PropertyName == "Automation")
				CheckAutomation();
		}

		/// <summary>
		/// Level the scheduled task was last created for, compared in CheckAutomation to avoid
		/// recreating an unchanged task.
		/// </summary>
		private SyncJobVo.Automations _highestAutomation;

		private void CheckAutomation()
		{
			var automation = GetHighestAutomation();
			if (_highestAutomation != automation)
			{
				CreateWindowsTask(automation);
			}
			_highestAutomation = automation;
		}

		/// <summary>
		/// Priority is Automatic over Daily over Weekly over None, and the two flags are set as a
		/// side effect. Example: jobs marked Weekly and Daily give Daily, HasAutomatedJobs false
		/// and HasRecurringJobs true, which enables the timer.
		/// </summary>
		private SyncJobVo.Automations GetHighestAutomation()
		{
			SyncJobVo.Automations automation;
			if (SyncJobs.Any(job => job.Automation == SyncJobVo.Automations.Automatic))
			{
				automation = SyncJobVo.Automations.Automatic;
				HasAutomatedJobs = true;
				HasRecurringJobs = true;
			}

			else if (SyncJobs.Any(job => job.Automation == SyncJobVo.Automations.Daily))
			{
				automation = SyncJobVo.Automations.Daily;
				HasAutomatedJobs = false;
				HasRecurringJobs = true;
			}

			else if (SyncJobs.Any(job => job.Automation == SyncJobVo.Automations.Weekly))
			{
				automation = SyncJobVo.Automations.Weekly;
				HasAutomatedJobs = false;
				HasRecurringJobs = true;
			}

			else
			{
				automation = SyncJobVo.Automations.None;
				HasAutomatedJobs = false;
				HasRecurringJobs = false;
			}
			return automation;
		}

		/// <summary>
		/// All three schedules and the delete use this one task name.
		/// </summary>
		private static readonly string WindowsTaskName = "SyncManager";

		/// <summary>
		/// Any exception from DeleteTask is swallowed and reported as false; cleanup is passed
		/// through unchanged.
		/// </summary>
		public static bool DeleteWindowsTaskService(bool cleanup = false)
		{
			try
			{
				TaskSchedulerHelper.DeleteTask(App.AppInformation, WindowsTaskName, cleanup);
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		private void CreateWindowsTask(SyncJobVo.Automations automation)
		{
			// If the resource is not found, String.Format renders the null as empty text.
			string description = String.Format("{0} - {1}", MainModel.Instance.Settings.AppTitle, Application.Current.TryFindResource("AutomationsAutomation"));
			string fileName = Environment.ProcessPath;

			switch (automation)
			{
				case SyncJobVo.Automations.Automatic:
					RunAppHelper.AtUserLogon(App.AppInformation, WindowsTaskName, description, fileName, App.SilentParameter);
					break;
				case SyncJobVo.Automations.Daily:
					RunAppHelper.Daily(App.AppInformation, WindowsTaskName, description, fileName, MainModel.Instance.Settings.SyncTime, App.SilentParameter);
					break;
				case SyncJobVo.Automations.Weekly:
					RunAppHelper.Weekly(App.AppInformation, WindowsTaskName, description, fileName, MainModel.Instance.Settings.SyncTime, App.SilentParameter, MainModel.Instance.Settings.SyncDay);
					break;
				default:
					// The None level removes the task, and the result of the delete is ignored.
					DeleteWindowsTaskService();
					break;
			}
		}



		/// <summary>
		/// Called from the IsSyncing setter on every change.
		/// </summary>
		[UsedImplicitly]
		private void CheckShutdown()
		{
			if (IsSyncing)
				return;
			if (Application.Current == null)
				return;

			// Records where execution was before the dispatcher call, for bug reports.
			BugReportVo.LastLocation = "Before Application.Current.Dispatcher.BeginInvoke in class type: " + GetType();
			Application.Current.Dispatcher.BeginInvoke(new Action(() =>
			{
				// Only acts when the main window is hidden, so a visible window is never closed
				// here.
				if (Application.Current.MainWindow.Visibility != Visibility.Hidden)
					return;
				ICommand command;
				if (App.AppInformation.Features.Expires)
				{
					// The expire view is shown at most once per 24 hours. Example: last shown
					// yesterday 10:00 and now 11:00, so 25 hours have passed; the view opens and
					// the timestamp is reset. Otherwise the application closes.
					if (DateTime.Now > MainModel.Instance.Settings.LastShowExpire.Add(new TimeSpan(0, 24, 0, 0)))
					{
						MainModel.Instance.Settings.LastShowExpire = DateTime.Now;
						command = new ShowExpireView();
					}
					else
						command = new CloseApplicationCommand();
				}
				else
					command = new CloseApplicationCommand();

				if (command.CanExecute(true))
					command.Execute(true);
			}));
		}

		public void SaveCurrentSyncJob()
		{
			CurrentJob.EditModus = false;
			if (CurrentJob.IsNewEntry)
			{
				// A new entry is added as a clone, so the instance being edited never enters the
				// list; existing jobs were edited in place.
				var job = CurrentJob.GetClone();
				job.IsNewEntry = false;
				SyncJobs.Add(job);
			}
			RunStoreModel();
			// Starts a fresh new job, which takes the next id; the following line leaves edit
			// mode, which SetCurrentJob turned on.
			SetCurrentJob(new SyncJobVo {IsNewEntry = true});
			CurrentJob.EditModus = false;

			// force CanXXX to properly executed Commands
			Task.Factory.StartNew(() =>
			{
				// Ten updates 50 ms apart re-evaluate the start command for about half a second
				// after saving.
				for (int i = 0; i < 10; i++)
				{
					Thread.Sleep(50);
					Commands.Commands.StartSyncJobCommand.ForceUpdate();
				}
			});		
		}

		/// <summary>
		/// Jobs held a list of entries before they got a left and a right location.
		/// </summary>
		[Obsolete("Not used anymore", true)]
		public void AddSyncEntryToCurrentJob(SyncEntryVo syncEntry)
		{
			CurrentJob.SyncEntries.Add(syncEntry);
		}

		public void ResetNewSyncJob()
		{
			// Leaves edit mode and persists, but keeps the same CurrentJob.
			CurrentJob.EditModus = false;
			RunStoreModel();

			// force CanXXX to properly executed Commands
			Commands.Commands.StartSyncJobCommand.ForceUpdate();
		}

		public bool IsDeviceStepValid()
		{
			if (CurrentJob.LeftLocation == null || CurrentJob.RightLocation == null)
				return false;
			// Folder ids are compared before the blank check, so two blank ids already fail here.
			if ((CurrentJob.LeftLocation.FolderId == CurrentJob.RightLocation.FolderId))
				return false;
			if (string.IsNullOrWhiteSpace(CurrentJob.LeftLocation.FolderId) || string.IsNullOrWhiteSpace(CurrentJob.RightLocation.FolderId))
				return false;

			return CurrentJob.Direction != SyncDirection.NotSet;
		}

		public bool IsFolderStepValid()
		{
			return true;
		}

		public void SetCurrentJob(SyncJobVo job)
		{
			if (job.IsNewEntry)
			{
				// Each call with a new entry uses up an id, even if that job is never saved.
				job.Id = _nextSyncJobId++;
				job.Direction = SyncDirection.DownloadAndUpload;
				job.LeftLocation = new LocationVo();
				job.RightLocation = new LocationVo();
				job.Name = Application.Current.TryFindResource("WizzardNewSynchronisationJob").ToString();
				job.Automation = SyncJobVo.Automations.None;
			}

			// Edit mode is turned on for new and existing jobs alike; existing jobs keep their
			// other values.
			job.EditModus = true;
			CurrentJob = job;
		}

		public ThreadSafeObservableCollection<SyncJobVo> SyncJobs => _syncJobs;

		public SyncJobVo CurrentJob
		{
			get {
				// At design time a fresh empty job is returned on every read.
				if (DebugHelper.IsDesignTime())
					return new SyncJobVo();
				return _currentJob;
			}
			private set
			{
				if (Equals(value, _currentJob)) return;
				_currentJob = value;
				OnPropertyChanged();
			}
		}

		public bool IsSyncing
		{
			get { return _isSyncing; }
			private set {
				if (value.Equals(_isSyncing)) return;
				_isSyncing = value;
				OnPropertyChanged();
				CheckShutdown();
			}
		}

		public bool HasRecurringJobs
		{
			get { return _hasRecurringJobs; }
			private set
			{
				if (value.Equals(_hasRecurringJobs)) return;
				// Turns the automation timer on or off together with the flag.
				_automatedSyncTimer.Enabled = _hasRecurringJobs = value;
				OnPropertyChanged();
			}
		}


		public bool HasAutomatedJobs
		{
			get { return _hasAutomatedJobs; }
			private set
			{
				if (value.Equals(_hasAutomatedJobs)) return;
				_hasAutomatedJobs = value;
				OnPropertyChanged();
			}
		}

		protected override bool FetchModel()
		{
			Progress = 0;

			StreamReader fileStreamReader = null;
			try
			{
				// If the folder is missing there is nothing stored yet to read; the id reset and the
				// event hookups below still run.
				if (Directory.Exists(FilePath))
				{
					// An exception here, such as a missing file in an existing folder, goes to the
					// catch block; the id and event steps below still run.
					fileStreamReader = new StreamReader(Path.Combine(FilePath, XmlFileName));

					// Construct an instance of the XmlSerializer with the type
					// of object that is being deserialized.
					var serializer = new XmlSerializer(typeof(ThreadSafeObservableCollection<SyncJobVo>));


					// Call the Deserialize method to restore the object's state.)
					var newJobs = serializer.Deserialize(fileStreamReader) as ThreadSafeObservableCollection<SyncJobVo>;

					if (newJobs == null || newJobs.Count == 0)
					{
						InitializeWithNoStoredJobs();
					}
					else
					{
						// Each Add triggers the collection hook, so loading can register a
						// scheduled task.
						SyncJobs.Clear();
						foreach (SyncJobVo job in newJobs)
						{
							SyncJobs.Add(job);
						}
					}
				}

			}
			catch (Exception)
			{
				InitializeWithNoStoredJobs();
			}
			finally
			{
				if (fileStreamReader != null)
					fileStreamReader.Dispose();
			}
			Progress = 80;

			// Example: stored ids 3 and 7 give 8; no jobs gives 1.
			_nextSyncJobId = SyncJobs.Aggregate((ulong)0, (current, job) => (job.Id > current) ? job.Id : current)+1;

			// Removing before adding keeps a single subscription when FetchModel runs more than
			// once.
			MainModel.Instance.StateModel.PropertyChanged -= StateModelOnPropertyChanged;
			MainModel.Instance.StateModel.PropertyChanged += StateModelOnPropertyChanged;

			MainModel.Instance.Settings.PropertyChanged -= SettingsOnPropertyChanged;
			MainModel.Instance.Settings.PropertyChanged += SettingsOnPropertyChanged;

			Progress = 100;

			return true;
		}

		private void SettingsOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			if (propertyChangedEventArgs.PropertyName != "SyncTime" && propertyChangedEventArgs.PropertyName != "SyncDay")
				return;
			// Also refreshes both flags. The task is rebuilt at the same level to pick up the new
			// time or day; with None nothing is deleted.
			var automation = GetHighestAutomation();
			if(automation!=SyncJobVo.Automations.None)
				CreateWindowsTask(automation);
		}


		void StateModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			if (propertyChangedEventArgs.PropertyName != "AppState")
				return;

			if (MainModel.Instance.StateModel.AppState != StateModel.States.Ready)
				return;

			// One-shot: the first time the application reaches Ready, it unsubscribes before
			// relinking.
			MainModel.Instance.StateModel.PropertyChanged -= StateModelOnPropertyChanged;

			// lets see if we still use the same SORCE and TARGET devices...
			foreach (var job in MainModel.Instance.SyncJobsModel.SyncJobs)
			{
				foreach (var location in MainModel.Instance.LocationModel.UserLocations)
				{
					// Replaces each job's stored location with the current user location that has
					// the same FolderId, so jobs refer to the live location objects.
					if (job.LeftLocation.FolderId == location.FolderId)
						job.LeftLocation = location;

					if (job.RightLocation.FolderId == location.FolderId)
						job.RightLocation = location;
				}

			}

			// Runs the automated-start check at once instead of waiting for the first timer tick;
			// sender and arguments are unused, so nulls are passed.
			AutomatedSyncTimerElapsed(null, null);
		}

		void AutomatedSyncTimerElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
		{
			var command = new StartAutomatedSyncJobsCommand();
			if (!command.CanExecute(SyncJobs)) 
				return;
			command.Execute(SyncJobs);
		}

		void LanguageModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			if (CurrentJob == null || propertyChangedEventArgs.PropertyName != "LanguageChanged") 
				return;
			// Clearing the list makes the automation choices rebuild in the new language.
			CurrentJob.AutomationList = null; // force refresh
		}

		protected override bool StoreModel()
		{
			Progress = 0;

			StreamWriter fileStreamWriter = null;
			try
			{
				if (!Directory.Exists(FilePath))
					Directory.CreateDirectory(FilePath);

				// Overwrites any previous file instead of appending.
				fileStreamWriter = new StreamWriter(Path.Combine(FilePath, XmlFileName), false);

				// Construct an instance of the XmlSerializer with the type
				// of object that is being serialized.
				var serializer = new XmlSerializer(typeof(ThreadSafeObservableCollection<SyncJobVo>));

				// Call the Serialize method to store the object's state.
				serializer.Serialize(fileStreamWriter, SyncJobs);
			}
			catch (Exception)
			{
				// On failure Progress stays at 0 and the caller gets false.
				return false;
			}
			finally
			{
				if (fileStreamWriter != null)
					fileStreamWriter.Dispose();
			}

			Progress = 100;
			return true;
		}

		private void InitializeWithNoStoredJobs()
		{
		}

		
		/// <summary>
		/// Public entry that saves through the base class's RunStoreModel.
		/// </summary>
		public void StoreSyncJobs()
		{
			RunStoreModel();
		}
	}
}
