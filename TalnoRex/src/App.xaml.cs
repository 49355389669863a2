/*
 * Decides before any window exists how the application starts: as a duplicate start while another
 * process with the same name runs, as an uninstall run, as a silent run, or as a normal run with
 * splash screens. The static constructor sets the mode flags and shows the image splash screen.
 * AppOnStartup then logs, either registers the single-instance command or removes the task
 * service, and then shuts down or activates MainModel. Once MainModel reports a Valid state,
 * MainWindow is created on the dispatcher and the state model is advanced. Unhandled exceptions
 * from both the dispatcher and the AppDomain are turned into bug reports.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using AbCommons.Helper;
using AbCommons.Models;
using AbLog;
using AbLog.Enumerations;
using PrinoTia.ViewModel;
using TalnoRex.Properties;
using TalnoRex.Util.Gui;
using TalnoRex.View.Views.Wizard;
using TalnoRex.View.Windows;
using TalnoRex.ViewModel;
using TalnoRex.ViewModel.Commands;
using TalnoRex.ViewModel.Vo;

namespace TalnoRex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        #region Constants fields

        /// <summary>
        /// Parameter for silent start
        /// </summary>
        public static readonly string SilentParameter = "-silent";

        /// <summary>
        /// Parameter for uninstall
        /// </summary>
        public static readonly string UninstallParameter = "-uninstall";

        /// <summary>
        /// The splash screen
        /// </summary>
        private static readonly SplashScreen SplashScreen;

        /// <summary>
        /// Mutex for restoring this application
        /// </summary>
        public const string MutexName = "Obrotia.TalnoRex";

        #endregion

        #region Static fields

        /// <summary>
        /// The silent start indicator
        /// </summary>
        private static readonly bool SilentMode;

        /// <summary>
        /// Indicator for an already running app just the main window is shown 
        /// </summary>
        private static readonly bool DontStart;

        /// <summary>
        /// Indicator for uninstallation
        /// </summary>
        private static readonly bool Uninstall;

        /// <summary>
        /// Last exception recognized by global exception catcher
        /// </summary>
        private static Exception _lastException;

        /// <summary>
        /// Cache for app information
        /// </summary>
        private static AppInformation _appInformation;

        #endregion

        #region Static constructors

        /// <summary>
        /// Static constructor
        /// </summary>
        static App()
        {
            // Runs before the App instance exists, so every flag below is fixed by the time
            // AppOnStartup reads it.
            var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            // The count includes this process, so a value of 2 means exactly one other process
            // with the same name is running.
            var sameNameProcesses = System.Diagnostics.Process
                .GetProcesses()
                .Count(process => process.ProcessName == currentProcess.ProcessName);

            if (sameNameProcesses > 1)
            {
                // Returning here leaves Uninstall and SilentMode false and SplashScreen null.
                // AppOnStartup still registers the single-instance command and then shuts down
                // before it reaches the splash screen code.
                DontStart = true;
                return;
            }

            Uninstall = Environment.GetCommandLineArgs().Any(arg => arg == UninstallParameter);

            if(Uninstall)
            {
                // Uninstall implies both flags, so no splash screen is created and AppOnStartup
                // shuts down right after deleting the task service.
                SilentMode = DontStart = true;
                return;
            }

            // Checked only when neither a duplicate process nor the uninstall flag ended the
            // constructor earlier. The argument must match exactly, so "-Silent" is not
            // recognised.
            SilentMode = Environment.GetCommandLineArgs().Any(arg => arg == SilentParameter);

            if (SilentMode)
            {
                return;
            }
            // IsProVersion returns false, so the standard image is chosen.
            SplashScreen = IsProVersion()
                ? new SplashScreen("/Resources/Images/SplashScreenPro.png")
                : new SplashScreen("/Resources/Images/SplashScreen.png");

            // autoClose is false, so the image stays up until AppOnStartup closes it explicitly.
            SplashScreen.Show(false);

        }

        #endregion

        #region Class methods

        /// <summary>
        /// Returns pro version indicator
        /// </summary>
        public static bool IsProVersion()
        {
            // Fixed to false, so the static constructor and AppOnStartup always take the non-pro
            // branch.
            return false;
        }

        #endregion

        #region Instance methods

        /// <summary>
        /// The constructor
        /// </summary>
        public App()
        {
            // Both sources are hooked, and one exception can arrive through both;
            // HandleOnUnhandledException filters out the repeat.
            Dispatcher.UnhandledException += DispatcherOnUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException; 
        }

        /// <summary>
        /// Startup logic
        /// </summary>
        private void AppOnStartup(object sender, StartupEventArgs e)
        {
            // Runs first in every mode. Reading AppInformation here builds and caches that object
            // with the feature flags already applied.
            Log.Instance.Startup(AppInformation, AbLogLevel.All);

            if (Uninstall)
            {
                // An uninstall run only removes the task service and never registers for
                // single-instance handling.
                SyncJobsModel.DeleteWindowsTaskService(false);
            }
            else
            {
                // Registered even on a duplicate start, before the shutdown below, under the same
                // process name the static constructor counted.
                SingleInstance.Register(System.Diagnostics.Process.GetCurrentProcess().ProcessName, new ShowApplicationCommand());
            }

            if (DontStart)
            {
                // Covers both the duplicate start and the uninstall run; the return keeps
                // MainModel from being activated.
                Current.Shutdown();
                return;
            }

            if (!SilentMode)
            {
                // Shown before the image splash is closed, so the two overlap and the screen is
                // never empty in between.
                var splashScreenWindow = new SplashScreenWindow {DataContext = MainModel.Instance, IsProVersion = IsProVersion()};
                splashScreenWindow.Show();
                // SplashScreen is not null here: it is left unset only when SilentMode or
                // DontStart is true, and both cases have left this method already. The fade runs
                // over 100 ms.
                SplashScreen.Close(TimeSpan.FromMilliseconds(100));
            }

            MainModel.Instance.SilentMode = SilentMode;
                
            // Subscribed before Activate so that a switch to Valid raised during Activate is not
            // missed.
            MainModel.Instance.PropertyChanged += MainModelOnPropertyChanged;
            MainModel.Instance.Activate();
        }

        /// <summary>
        /// Handling the main model change
        /// </summary>
        private void MainModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName != "CurrentModelState")
                return;

            // Any state other than Valid keeps the handler attached, waiting for the next change.
            if (MainModel.Instance.CurrentModelState != ViewModel.MainModel.ModelState.Valid)
                return;

            // Unsubscribed first so the main window is built only once, even if the state later
            // returns to Valid.
            MainModel.Instance.PropertyChanged -= MainModelOnPropertyChanged;

            // BeginInvoke runs the work on the UI thread whatever thread raised the change, and
            // only after this handler has returned.
            Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {

                // DataContext is set in the initializer, so MainWindow subscribes to the state
                // model before Next is fired below. The window is not shown here.
                var mainWindow = new MainWindow {DataContext = MainModel.Instance};
                // MainWindow assigns itself again in its own Start method.
                MainWindow = mainWindow;

                MainModel.Instance.StateModel.FireEvent(StateModel.Events.Next);
            }));
        }

        #endregion

        #region Events handling

        /// <summary>
        /// Handles all unrecognized dispatcher exceptions
        /// </summary>
        private static void DispatcherOnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs dispatcherUnhandledExceptionEventArgs)
        {
            HandleOnUnhandledException(dispatcherUnhandledExceptionEventArgs.Exception);
        }

        /// <summary>
        /// Handles all unrecognized exceptions
        /// </summary>
        private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            // ExceptionObject is typed object and can hold something that is not an Exception;
            // such cases are ignored.
            var exception = unhandledExceptionEventArgs.ExceptionObject as Exception;

            if (exception == null)
            {
                return;
            }

            HandleOnUnhandledException(exception);
        }

        /// <summary>
        /// Handles all unrecognized exceptions
        /// </summary>
        private static void HandleOnUnhandledException(Exception exception)
        {
            // Compares by reference against the last report only. The same exception arriving
            // through both events is reported once, but a sequence A, B, A reports A twice.
            if (_lastException == exception)
            {
                return;
            }
            _lastException = exception;

            // Every field is read from MainModel.Instance. Email is filled only when the SendEmail
            // setting allows it and is null otherwise.
            var bugReportVo = new BugReportVo
            {
                Affiliate = MainModel.Instance.Settings.Affiliate,
                Exception = exception,
                // Read on the dispatcher: the exception may come from a worker thread, and in silent
                // mode there may be no main window yet.
                WindowState =  Current.Dispatcher.Invoke(() => Current.MainWindow?.WindowState.ToString()),
                AppState = MainModel.Instance.StateModel.AppState.ToString(),
                Application = MainModel.Instance.Settings.AppTitle,
                Version = MainModel.Instance.Settings.Version,
                Email = MainModel.Instance.Settings.SendEmail ? MainModel.Instance.Settings.Email : null,
                InstalationId = MainModel.Instance.Settings.InstalationId.ToString()
            };

            var bugReportCommand = new BugReportCommand();

            // When CanExecute returns false, nothing is reported.
            if (bugReportCommand.CanExecute(bugReportVo))
            {
                bugReportCommand.Execute(bugReportVo);
            }
        }

        #endregion

        /// <summary>
        /// Application information singleton instance
        /// </summary>
        public static AppInformation AppInformation
        {
            get
            {
                // Built lazily on the first read, then served from the cache.
                if (_appInformation != null)
                {
                    return _appInformation;
                }

                // Built from the generated settings' property collection, then overridden by the
                // fixed feature flags before it is returned.
                _appInformation = ApplicationHelper.CreateAppInformation(TalnoRex.Properties.Settings.Default.Properties);
                _appInformation = EvaluateCompilerFeatureFlags(_appInformation);
               return _appInformation;
            }
            // The setter replaces the cache. Assigning null makes the next get rebuild it from the
            // settings.
            set { _appInformation = value; }
        }

        /// <summary>
        /// Evaluate the compiler feature flags
        /// </summary>
        private static AppInformation EvaluateCompilerFeatureFlags(AppInformation appInformation)
        {
            
            // These four assignments overwrite whatever CreateAppInformation produced, so the
            // settings cannot change these features.
            appInformation.Features.LiteRegistration = true;
            appInformation.Features.Advertisements = false;
            appInformation.Features.TipScreen = false;
            appInformation.Features.Expires = true;

            // The same instance is changed in place and returned.
            return appInformation;
        }
    }
}
