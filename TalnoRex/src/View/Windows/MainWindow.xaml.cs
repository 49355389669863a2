/*
 * Code-behind of the main window, which waits for the state model to reach the registration or
 * ready state and reacts to each. The window listens to StateModel.PropertyChanged from the moment
 * its DataContext is first set, unless IsInAppState already reports true. RegScreen runs the
 * registration and then either advances the state model or closes the application. Ready
 * unsubscribes, makes this window the application's main window, creates the taskbar window,
 * advances the state, shows the application and checks expiry.
 */
using System.Windows;
using TalnoRex.ViewModel;
using TalnoRex.ViewModel.Commands;
using JetBrains.Annotations;
using MainModel = TalnoRex.ViewModel.MainModel;

namespace TalnoRex.View.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.ComponentModel.INotifyPropertyChanged
    {
        #region Constructors

        public MainWindow()
        {
            InitializeComponent();

            // Hooked in the constructor so that the first DataContext assignment, made right after
            // construction, is seen with an OldValue of null.
            DataContextChanged += OnDataContextChanged;
        }


        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if (dependencyPropertyChangedEventArgs.OldValue != null)
            {
                // The window is bound to the MainModel singleton once; any later DataContext
                // change throws.
                throw new System.Exception("Mainmodel should never change");
            }

            if (MainModel.Instance.StateModel.IsInAppState())
            {
                return;
            }

            MainModel.Instance.StateModel.PropertyChanged += StateModelOnPropertyChanged;
        }

        /// <summary>
        /// Handling the state modell change
        /// </summary>
        private void StateModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // States other than RegScreen and Ready fall through the switch and are ignored.
            if (propertyChangedEventArgs.PropertyName != "AppState")
                return;

            switch (MainModel.Instance.StateModel.AppState)
            {
                case ViewModel.StateModel.States.RegScreen:
                    ShowRegScreen();
                    break;
                case ViewModel.StateModel.States.Ready:
                    Start();
                    break;
            }
        }

        /// <summary>
        /// Start app
        /// </summary>
        private void Start()
        {
            // Removed first so that Start runs only once, even if Ready is reported again.
            MainModel.Instance.StateModel.PropertyChanged -= StateModelOnPropertyChanged;
                
            Application.Current.MainWindow = this;

            // Only its DataContext is set here; the local is not kept.
            var taskbarWindow = new TaskbarWindow {DataContext = MainModel.Instance };

            MainModel.Instance.StateModel.FireEvent(StateModel.Events.Next);

            if (Commands.ShowApplicationCommand.CanExecute(null))
            {
                Commands.ShowApplicationCommand.Execute(false);
            }

            MainModel.Instance.CheckExpired();
        }

        /// <summary>
        /// Shows the registration screen
        /// </summary>
        private static async void ShowRegScreen()
        {
            // Because this is async void, the handler returns at the await. An exception thrown
            // after it is raised on the dispatcher, where App's handler reports it.
            var result = await PrinoTia.ViewModel.RegistrationHelper.RegisterProgram(App.AppInformation, null, true);
            if(result)
            {
                MainModel.Instance.StateModel.FireEvent(StateModel.Events.Next);
                return;
            }

            // A false result closes the application through CloseApplicationCommand.
            var command = new CloseApplicationCommand();
            if (command.CanExecute(true))
            {
                command.Execute(true);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Property changed event
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Property changed event emitter
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so that an unsubscribe between the null check and the call cannot
            // leave a null delegate.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
