/*
 * Drives the logo spin and the update flag from model state. Property changes from the sync jobs
 * model and the API model are filtered by name and marshalled to the dispatcher. There, Check
 * picks a spin speed and ShowOrHideFlag slides the flag. Spinning is a chain of half-turn eases:
 * each completion snaps the logo back to 0 and starts the next half-turn at the current speed
 * until the mode is None. A mouse press fires the OpenSettings state event.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using TalnoRex;
using TalnoRex.ViewModel;
using TalnoRex.ViewModel.Commands;
using Artefact.Animation;
using TalnoRex.View.Controls;
using JetBrains.Annotations;

namespace TalnoRex.View.Controls {
    /// <summary>
    /// Interaction logic for Titlebar.xaml
    /// </summary>
    public partial class Titlebar: INotifyPropertyChanged {
        /// <summary>
        /// Slow and Fast select the half-turn duration in Rotate.
        /// </summary>
        public enum Rotation {
            None,
            Slow,
            Fast
        }

        /// <summary>
        /// Spin mode read by each completion to decide whether another half-turn follows.
        /// </summary>
        private Rotation _rotation;
        /// <summary>
        /// Ease of the half-turn now running, kept so it can be stopped and its completion handler
        /// detached.
        /// </summary>
        private EaseObject _easeObject;

        public Titlebar() {
            InitializeComponent();

            if( DesignerProperties.GetIsInDesignMode(this) )
                return;

            this.RegisterName("Self", this);
            
            IsProVersion = App.IsProVersion();

            MainModel.Instance.SyncJobsModel.PropertyChanged += SyncJobsModelOnPropertyChanged;
            MainModel.Instance.Settings.AbApiModel.PropertyChanged += AbApiModelOnPropertyChanged;

            _rotation = Rotation.None;
            Logo.NormalizeTransformGroup();
            // Rotates about the centre of the logo.
            Logo.RenderTransformOrigin = new Point(0.5, 0.5);
        }

        /// <summary>
        /// Slides the flag to its shown or hidden offset, derived from its measured size; Loaded
        /// passes time 0 so the flag starts in place without animating.
        /// </summary>
        private void ShowOrHideFlag(double time = 0.3) {
            var offsetX = MainModel.Instance.Settings.AbApiModel.UpdateAvailable ? -UpdateFlag.ActualWidth : 5;
            var offsetY = -UpdateFlag.ActualHeight;
            UpdateFlag.SlideTo(offsetX, offsetY, time, AnimationTransitions.SineEaseIn);
        }

        private void AbApiModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs) {
            if( propertyChangedEventArgs.PropertyName != "UpdateAvailable")
                return;

            // The update check reports from a worker thread.
            Dispatcher.BeginInvoke(new Action(() => ShowOrHideFlag()));
        }

        private void SyncJobsModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs) {
            if( propertyChangedEventArgs.PropertyName != "IsSyncing" && propertyChangedEventArgs.PropertyName != "HasRecurringJobs" ) 
                return;

            // A job that ends reports from the sync engine's thread.
            Dispatcher.BeginInvoke(new Action(Check));
        }

        /// <summary>
        /// Syncing takes precedence over recurring jobs. For None only the field is set, so the
        /// running half-turn finishes and its completion then ends the chain.
        /// </summary>
        private void Check() {
            if( MainModel.Instance.SyncJobsModel.IsSyncing )
                Rotate(Rotation.Fast);
            else if( MainModel.Instance.SyncJobsModel.HasRecurringJobs )
                Rotate(Rotation.Slow);
            else
                _rotation = Rotation.None;
        }

        /// <summary>
        /// Stopping happens only on a change of mode; the old ease's completion handler is detached
        /// before a new ease takes its place.
        /// </summary>
        private void Rotate(Rotation rotation) {
            if( rotation != _rotation && _easeObject != null)
                _easeObject.Stop();

            _rotation  = rotation;

            if( _easeObject != null)
                _easeObject.Complete -= EaseObjectOnComplete;
        
            if (_rotation == Rotation.None)
                return;

            double duration;

            switch (_rotation) {
                case Rotation.Slow:
                    duration = 3;
                    break;
                case Rotation.Fast:
                    duration = 0.6;
                    break;
                // None has returned above, so only Slow and Fast reach this switch.
                default:
                    throw new Exception("Titlebar rotation unkown: "+_rotation);
            }
            _easeObject = Logo.RotateTo(-180,duration,LinearEase);
            _easeObject.Complete += EaseObjectOnComplete;
        }

        /// <summary>
        /// Identity easing, giving each half-turn a constant speed.
        /// </summary>
        private static double LinearEase(double elapsedTime) {
            return elapsedTime;
        }

        /// <summary>
        /// Resets the angle to 0 with zero duration so every half-turn starts from the same angle,
        /// then starts the next one in the current mode.
        /// </summary>
        private void EaseObjectOnComplete(EaseObject easeObject, double percent) {
            Logo.RotateTo(0,0,LinearEase);
            Rotate(_rotation);
        }

        private void Titlebar_OnLoaded(object sender, RoutedEventArgs routedEvent) {
            if( DesignerProperties.GetIsInDesignMode(this) )
                return;

            Check();
            ShowOrHideFlag(0);
        }
        
        /// <summary>
        /// Set in the constructor from App.IsProVersion(); the setter raises no change
        /// notification.
        /// </summary>
        public bool IsProVersion { get; set; }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Any mouse press on the title bar fires the OpenSettings event through a new command, but
        /// only when the command allows it.
        /// </summary>
        private void OnMouseDown(object sender, MouseButtonEventArgs e) {
            FireStateEventCommand command = new FireStateEventCommand();

            if (command.CanExecute(StateModel.Events.OpenSettings))
                command.Execute(StateModel.Events.OpenSettings);
        }
    }
}
