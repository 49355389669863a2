/*
 * Runs the application's screen flow on an Appccelerate hierarchical state machine and publishes
 * the current state and the events valid there as notifying properties. FetchModel builds the
 * machine in a fixed order: hierarchy and initial state, then transitions, then an extension that
 * reports each switch, then Start. Callers move the machine with FireEvent. Several transitions
 * pass the event parameter to actions on other models reached through MainModel.Instance.
 * StoreModel does no work, so nothing is persisted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorbeVel.Model.Vo;
using TalnoRex.ViewModel.Commands;
using TalnoRex.ViewModel.Vo;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.Extensions;
using Appccelerate.StateMachine.Machine;
using BelnoNix.ViewModel;

namespace TalnoRex.ViewModel
{
    public class StateModel : BelnoNix.ViewModel.AbstractModel
    {
        #region Declarations
        
        public enum States
        {
            Startup,
            Initializing,
            RegScreen,
            Ready,

            App,
            Settings,
            Main,
            Home,
            Wizzard,
            DeviceStep,
            FolderStep,
            
            Devices,
            Locations,
              
            Shutdown,

            ErrorScreen,
            
        }

        public enum Events
        {

            Back,
            Next,
            OpenSettings,
            OpenDevices,
            OpenLocations,
            OpenWizzard,

            Cancel,
            Error,
            Reset,
            Shutdown,
            
        }
        #endregion

        /// <summary>
        /// Null until FetchModel runs, so calling FireEvent before that throws
        /// NullReferenceException.
        /// </summary>
        private IStateMachine<States, Events> _fsm;
        /// <summary>
        /// Starts as Startup (enum value 0) and is then updated to the new state on each switch.
        /// </summary>
        private States _appState;

        #region Public/Internal

        /// <summary>
        /// The parameter goes to the Execute action of the transition taken, for example the
        /// DeviceVo for OpenDevices from Main. An event with no transition from the current state
        /// or its superstates leaves the state unchanged.
        /// </summary>
        public void FireEvent(Events e, object parameter = null)
        {
            _fsm.Fire(e, parameter);
                
            
        }
        #endregion

        #region AbstractModel

        protected override bool FetchModel()
        {
            Progress = 50;
            // A passive machine handles each fired event on the calling thread.
            _fsm = new PassiveStateMachine<States, Events>("ProgramState");
            FsmLinkStates();
            FsmSetupTransitions();
            _possibleTransitionExtension = new PossibleTransitionExtension(this);
            // Added before Start so it is already in place when the machine enters its first
            // state.
            _fsm.AddExtension(_possibleTransitionExtension);
            _fsm.Start();
            Progress = 100;
            return true;
        }

        private void FsmLinkStates()
        {
            // Every hierarchy uses deep history, so re-entering a superstate resumes its last
            // active leaf. For example, Reset from Shutdown targets App and returns to the screen
            // last open under App, or to Home through Main's initial substate if none was
            // recorded.
            _fsm.DefineHierarchyOn(States.Startup)
                .WithHistoryType(HistoryType.Deep)
                .WithInitialSubState(States.Initializing)
                .WithSubState(States.RegScreen)
                .WithSubState(States.Ready)
                ;

            _fsm.DefineHierarchyOn(States.App)
                .WithHistoryType(HistoryType.Deep)
                .WithInitialSubState(States.Main)
                .WithSubState(States.Settings)
                .WithSubState(States.Locations)
                .WithSubState(States.Devices);
            _fsm.DefineHierarchyOn(States.Main)
                .WithHistoryType(HistoryType.Deep)
                .WithInitialSubState(States.Home)
                .WithSubState(States.Wizzard);
            _fsm.DefineHierarchyOn(States.Wizzard)
                .WithHistoryType(HistoryType.Deep)
                .WithInitialSubState(States.DeviceStep);
            _fsm.DefineHierarchyOn(States.ErrorScreen)
                .WithHistoryType(HistoryType.Deep);
            _fsm.DefineHierarchyOn(States.Shutdown)
                .WithHistoryType(HistoryType.Deep);

            // Initialize only sets the starting state; nothing is entered until Start in
            // FetchModel.
            _fsm.Initialize(States.Startup);
        }

        private void FsmSetupTransitions()
        {
            // Initializing, RegScreen and Ready inherit these transitions, but the Next defined on
            // RegScreen and on Ready takes precedence. Next from Initializing therefore goes to
            // RegScreen when HasRegScreen is true and to Ready otherwise.
            _fsm.In(States.Startup)
                .On(Events.Next).If(HasRegScreen).Goto(States.RegScreen)
                .Otherwise().Goto(States.Ready)
                .On(Events.Error).Goto(States.ErrorScreen)
                .On(Events.Shutdown).Goto(States.Shutdown)
                ;

            // Defined on the superstate, so Error and Shutdown work from every screen under App.
            _fsm.In(States.App)
                .On(Events.Error).Goto(States.ErrorScreen)
                .On(Events.Shutdown).Goto(States.Shutdown)
                ;

            _fsm.In(States.Shutdown)
                .On(Events.Error).Goto(States.ErrorScreen)
                .On(Events.Reset).Goto(States.App)
                ;



            _fsm.In(States.RegScreen)
                .On(Events.Next).Goto(States.Ready);

            // App
            _fsm.In(States.Ready)
                    .On(Events.Next).Goto(States.App);

            // These transitions also apply in Home, Wizzard and DeviceStep. OpenWizzard enters
            // DeviceStep directly and passes its SyncJobVo parameter to SetCurrentJob.
            _fsm.In(States.Main)
                .On(Events.OpenSettings).Goto(States.Settings)
                .On(Events.OpenDevices).Goto(States.Devices).Execute<DeviceVo>(SetOpenDevice)
                .On(Events.OpenLocations).Goto(States.Locations).Execute<LocationVo>(SetOpenLocation)
                .On(Events.OpenWizzard).Goto(States.DeviceStep).Execute<SyncJobVo>(MainModel.Instance.SyncJobsModel.SetCurrentJob);

            // Firing a screen's own open event again returns to Main, so that event toggles the
            // screen.
            _fsm.In(States.Settings)
                .On(Events.Back).Goto(States.Main)
                .On(Events.OpenSettings).Goto(States.Main)
                .On(Events.OpenDevices).Goto(States.Devices);

            _fsm.In(States.Devices)
                .On(Events.Back).Goto(States.Main)
                .On(Events.OpenDevices).Goto(States.Main)
                .On(Events.OpenSettings).Goto(States.Settings);

            _fsm.In(States.Locations)
                .On(Events.Back).Goto(States.Main)
                .On(Events.OpenLocations).Goto(States.Main)
                .On(Events.OpenSettings).Goto(States.Settings);




            // Add Job
            _fsm.In(States.Wizzard)
                .On(Events.Cancel).Goto(States.Home)
                .Execute(MainModel.Instance.SyncJobsModel.ResetNewSyncJob);
            // Next runs CheckLocationsOfCurrentJob and then SaveCurrentSyncJob, in the declared
            // order, before landing on Home. Back discards the new job the same way Wizzard's
            // Cancel does.
            _fsm.In(States.DeviceStep)
                .On(Events.Next).Goto(States.Home)
                    .Execute(MainModel.Instance.LocationModel.CheckLocationsOfCurrentJob)
                    .Execute(MainModel.Instance.SyncJobsModel.SaveCurrentSyncJob)
                .On(Events.Back).Goto(States.Home)
                    .Execute(MainModel.Instance.SyncJobsModel.ResetNewSyncJob);

        }

        private void SetOpenDevice(DeviceVo device)
        {
            
        }

        private void SetOpenLocation(LocationVo location)
        {
        }
        protected override bool StoreModel()
        {
            return true;
        }

        /// <summary>
        /// Read each time Next is fired in the startup phase, not when the transitions are set up.
        /// </summary>
        private bool HasRegScreen()
        {
            return App.AppInformation.Features.LiteRegistration;
        } 
        #endregion

        #region Public

        public States AppState
        {
            get { return _appState; }
            private set
            {
                if (value == _appState)
                    return;
                _appState = value; 
                OnPropertyChanged("AppState");
            }
        }

        public bool IsInState(States state)
        {
            return AppState == state;
        }

        /// <summary>
        /// True for App and every state beneath it, including states this switch does not list;
        /// false for the startup phase, Shutdown and ErrorScreen. Settings uses it to wait for the
        /// main UI before checking for updates.
        /// </summary>
        public bool IsInAppState()
        {
            switch (AppState)
            {
                case States.Startup:
                    return false;
                case States.Initializing:
                    return false;
                case States.RegScreen:
                    return false;
                case States.Ready:
                    return false;
                case States.Shutdown:
                    return false;
                case States.ErrorScreen:
                    return false;
            }
            return true;
        }
        
        private class PossibleTransitionExtension : ExtensionBase<States, Events>
        {
            private readonly StateModel _stateModel;

            public PossibleTransitionExtension(StateModel stateModel)
            {
                _stateModel = stateModel;
            }

            /// <summary>
            /// Collects event ids from the new state and each of its ancestors, with Union removing
            /// duplicates. In Home that is nothing from Home, four open events from Main, and Error
            /// and Shutdown from App: six events. PossibleEvents is set before AppState, so
            /// AppState listeners read the matching list.
            /// </summary>
            public override void SwitchedState(IStateMachineInformation<States, Events> stateMachine, IState<States, Events> oldState, IState<States, Events> newState)
            {
                IEnumerable<Events> possibleEvents = null;
                for (var superState = newState; superState != null; superState = superState.SuperState)
                {
                    possibleEvents = possibleEvents == null ? superState.Transitions.GetTransitions().Select(t => t.EventId) : possibleEvents.Union(superState.Transitions.GetTransitions().Select(t => t.EventId));
                }
                _stateModel.PossibleEvents = possibleEvents;
                _stateModel.AppState = newState.Id;
            }
        }
        
        
        private IEnumerable<Events> _possibleEvents;

        public IEnumerable<Events> PossibleEvents 
        {
            get { return _possibleEvents; }
            private set 
            {
                // Each switch builds a new sequence, and this check compares references, so it
                // does not suppress notifications between switches.
                if (Equals(value, _possibleEvents))
                    return;
                _possibleEvents = value;
                foreach (var possibleEvent in value)
                {
                }
                OnPropertyChanged("PossibleEvents");
            }
        }



        private PossibleTransitionExtension _possibleTransitionExtension;
        #endregion
    }

}
