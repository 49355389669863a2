/*
 * Builds the application's single root view model, which creates the sub-models and exposes them
 * as properties, registering every one except AbApiModel with the base class's Models collection.
 * It reacts to a framework-availability change by showing an error view and firing the Error state
 * event. It shuts the application down through a Shutdown state event when the settings report
 * expiry. It also holds the control shown while the application is shutting down.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TorbeVel.ModelView;
using TalnoRex.ViewModel.Commands;
using JetBrains.Annotations;
using BelnoNix.ViewModel;

namespace TalnoRex.ViewModel
{
    public class MainModel : AbstractMainModel
    {
        public AbApiModel AbApiModel { get; set; }
        public LocationModel LocationModel { get; set; }

        /// <summary>
        /// Assigned only after the private constructor returns, so MainModel.Instance is still null
        /// while the sub-models below are being constructed and their constructors must not use it.
        /// </summary>
        public static readonly MainModel Instance = new MainModel();


        public StateModel StateModel { get; private set; }
        public Settings Settings { get; private set; }
        public SyncJobsModel SyncJobsModel { get; private set; }
        public DeviceModel DeviceModel { get; private set; }

        public bool SilentMode { get; set; }

        private MainModel()
        {
            AbApiModel = new AbApiModel();

            SyncJobsModel = new SyncJobsModel();
            Models.Add(SyncJobsModel);

            StateModel = new StateModel();
            Models.Add(StateModel);

            Settings = new Settings();
            Models.Add(Settings);

            DeviceModel = new DeviceModel();
            Models.Add(DeviceModel);

            LocationModel = new LocationModel();
            Models.Add(LocationModel);
        }

        [UsedImplicitly]
        private void SyncApiOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Any change of IsFrameworkAvailable leads to the error view; the new value is not
            // read.
            if (propertyChangedEventArgs.PropertyName != "IsFrameworkAvailable")
                return;

            ShowFrameworkNotAvailable();
        }

        static private void ShowFrameworkNotAvailable()
        {
            // The error view is assigned before the application is shown, so the shutdown
            // container already holds it when the window appears.
            Instance.ShutdownContainer = new View.Views.Error.SyncFrameworkMissing();
            ICommand command = new ShowApplicationCommand();
            if (command.CanExecute(null))
                command.Execute(null);

            command = new FireStateEventCommand();
            if (command.CanExecute(StateModel.Events.Error))
                command.Execute(StateModel.Events.Error);
        }

        public void CheckExpired()
        {
            if (!Settings.IsExpired)
                return;

            ICommand command = new FireStateEventCommand();
            if (command.CanExecute(StateModel.Events.Shutdown))
                command.Execute(StateModel.Events.Shutdown);
        }

        protected override void OnPropertyChangedInChildModel(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // A LanguageInfo change coming from Settings stops here and is not passed to the base
            // handler; every other child change is.
            if ((propertyChangedEventArgs.PropertyName == "LanguageInfo") && (sender == Settings))
                return;

            base.OnPropertyChangedInChildModel(sender, propertyChangedEventArgs);
        }


        private UserControl _shutdownContainer;
        public UserControl ShutdownContainer
        {
            get { return _shutdownContainer; }
            set
            {
                // Skips the change notification when the same control is assigned again.
                if (Equals(value, _shutdownContainer)) return;
                _shutdownContainer = value;
                OnPropertyChanged(); 
            }
        }
    }
}
