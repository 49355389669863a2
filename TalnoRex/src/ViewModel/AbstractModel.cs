/*
 * Base for view models whose data is loaded and saved on thread-pool threads. Activate queues
 * FetchModel and Deactivate queues StoreModel; both are guarded by IsActive, so repeated calls do
 * nothing. State and Progress report that work. Every property change is posted to the dispatcher
 * captured at construction, so PropertyChanged handlers run on that dispatcher's thread after the
 * setter has returned.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Serialization;
using TalnoRex.Annotations;

namespace TalnoRex.ViewModel
{
    public abstract class AbstractModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Only Invalid, Fetching and Storing are set here; reaching Valid is left to the
        /// FetchModel and StoreModel overrides.
        /// </summary>
        public enum ModelState
        {
            Invalid,
            Fetching,
            Storing,
            Valid
        }

        [XmlIgnore]
        public Dispatcher Dispatcher { get; private set; }

        private PropertyChangedEventHandler _propertyChangedEvent;

        private double _progress;
        private double _maxProgress;
        private double _minProgress;
        private ModelState _state;
        private bool _isActive;

        protected AbstractModel()
        {
            // Requires a running WPF Application, since Application.Current supplies the
            // dispatcher used for all notifications.
            Dispatcher = Application.Current.Dispatcher;
            State = ModelState.Invalid;
            MinProgress = 0;
            MaxProgress = 100;
        }

        /// <summary>
        /// These run on a thread-pool thread, so overrides report through State and Progress, whose
        /// notifications are marshalled back to the dispatcher.
        /// </summary>
        protected abstract void FetchModel();
        protected abstract void StoreModel();

        public void Activate()
        {
            if(IsActive)
            {
                return;
            }

            IsActive = true;

            // Passing through Invalid makes the later Fetching a real change, so it is reported
            // even if State already held Fetching.
            State = ModelState.Invalid;

            Progress = MinProgress;

            // Set before the work item runs, so a quick fetch's final state is not overwritten.
            // State goes back to Invalid if the work item is not queued.
            State = ModelState.Fetching;
            if (!ThreadPool.QueueUserWorkItem(param => FetchModel()))
            {
                State = ModelState.Invalid;
            }
        }

        public void Deactivate()
        {
            if(!IsActive)
            {
                return;
            }

            IsActive = false;

            // Same sequence as Activate, ending in Storing with StoreModel queued; IsActive is
            // cleared first so a second call returns early.
            State = ModelState.Invalid;

            Progress = MinProgress;

            State = ModelState.Storing;
            if (!ThreadPool.QueueUserWorkItem(param => StoreModel()))
            {
                State = ModelState.Invalid;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _propertyChangedEvent += value; }
            remove { _propertyChangedEvent -= value; }
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // BeginInvoke returns at once. The handler list is read only when the item runs at
            // DataBind priority, so handlers added after the setter still receive the event.
            Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new ThreadStart(() =>
                {
                    if (_propertyChangedEvent != null)
                    {
                        _propertyChangedEvent(this, new PropertyChangedEventArgs(propertyName));
                    }
                }));
        }

        [XmlIgnore]
        public ModelState State
        {
            get { return _state; }
            set 
            {
                // Equal values are not reported, so a setter posts a notification only on a real
                // change.
                if (value == _state)
                {
                    return;
                }
                _state = value;

                OnPropertyChanged("State");
            }
        }

        [XmlIgnore]
        public bool IsActive
        {
            get { return _isActive; }
            set 
            {
                if (value.Equals(_isActive))
                {
                    return;
                }
                _isActive = value;

                OnPropertyChanged("IsActive");
            }
        }

        [XmlIgnore]
        public double Progress
        {
            get { return _progress; }
            set
            {
                // Equals treats NaN as equal to NaN, so repeated NaN values are not reported
                // either.
                if (value.Equals(_progress))
                {
                    return;
                }

                _progress = value;
                OnPropertyChanged("Progress");
            }
        }

        [XmlIgnore]
        public double MaxProgress
        {
            get { return _maxProgress; }
            set
            {
                if (value.Equals(_maxProgress))
                {
                    return;
                }

                _maxProgress = value;
                OnPropertyChanged("MaxProgress");
            }
        }

        [XmlIgnore]
        public double MinProgress
        {
            get { return _minProgress; }
            set
            {
                if (value.Equals(_minProgress))
                {
                    return;
                }

                _minProgress = value;
                OnPropertyChanged("MinProgress");
            }
        }
    }
}
