/*
 * Base class for models with a fetch and store life cycle. Activate and Deactivate flip IsActive,
 * reset the state and progress, and chain RunFetchModel or RunStoreModel onto the previous work so
 * the two run one after another. Subclasses supply FetchModel and StoreModel. Every property
 * setter skips equal values, so PropertyChanged fires only on real changes.
 */
namespace BelnoNix.ViewModel {
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using System.Xml.Serialization;
    using AbCommons.Models;
    using LordaNia.ViewModels;

    public abstract class AbstractModel : INotifyPropertyChanged {
        public enum ModelState {
            Invalid,
            Fetching,
            Storing,
            Valid
        }

        private double      _progress;
        private double      _maxProgress;
        private double      _minProgress;

        private ModelState _currentModelState;
        private bool       _isActive;
        // The last fetch or store started by Activate or Deactivate; the next one waits for it.
        private Task       _work = Task.CompletedTask;

        [XmlIgnore]
        public ModelState CurrentModelState {
            get { return _currentModelState; }
            private set {
                if(value == _currentModelState) {
                    return;
                }

                _currentModelState = value;
                OnPropertyChanged(nameof(CurrentModelState));
            }
        }
   
        [XmlIgnore]
        public bool IsActive {
            get { return _isActive; }
            set {
                if(value.Equals(_isActive)) {
                    return;
                }

                _isActive = value;
                OnPropertyChanged(nameof(IsActive));
            }
        }

        [XmlIgnore]
        public double Progress {
            get { return _progress; }
            set {
                // Equal values return early so that listeners, such as a parent that sums
                // Progress, are not notified for a non-change.
                if(value.Equals(_progress)) {
                    return;
                }

                _progress = value;
                OnPropertyChanged(nameof(Progress));
            }
        }

        [XmlIgnore]
        public double MaxProgress {
            get { return _maxProgress; }
            set {
                if(value.Equals(_maxProgress)) {
                    return;
                }

                _maxProgress = value;
                OnPropertyChanged(nameof(MaxProgress));
            }
        }

        [XmlIgnore]
        public double MinProgress {
            get { return _minProgress; }
            set {
                if(value.Equals(_minProgress)) {
                    return;
                }

                _minProgress = value;
                OnPropertyChanged(nameof(MinProgress));
            }
        }

        protected AbstractModel() {
            // Invalid and 0.0 equal the field defaults, so these two assignments raise no event.
            // Of the progress bounds, only MaxProgress actually changes here.
            CurrentModelState = ModelState.Invalid;
            MinProgress       = 0.0;
            MaxProgress       = 100.0;
            _isActive = false;
        }

        public void Activate() {
            // A second Activate while the model is active is ignored, so each activation queues at
            // most one fetch.
            if(IsActive) {
                return;
            }

            IsActive          = true;
            CurrentModelState = ModelState.Invalid;
            // Progress drops back to MinProgress on both activation and deactivation, so a
            // parent's summed Progress falls as well.
            Progress          = MinProgress;

            // No continuation options are given, so the fetch runs whether the previous task
            // completed or faulted.
            _work = _work.ContinueWith(task => RunFetchModel());
        }

        protected void RunFetchModel() {
            // This guard prevents re-entry while a fetch is already under way.
            if (CurrentModelState == ModelState.Fetching) {
                return;
            }

            CurrentModelState = ModelState.Fetching;
            // Fetching is announced before FetchModel runs so listeners see the transition. The
            // result then decides between Valid and Invalid.
            CurrentModelState = FetchModel() ? ModelState.Valid : ModelState.Invalid;
        }

        public void Deactivate() {
            if(!IsActive) {
                return;
            }

            IsActive          = false;
            CurrentModelState = ModelState.Invalid;
            Progress          = MinProgress;

            _work = _work.ContinueWith(task => RunStoreModel());
        }

        protected void RunStoreModel() {
            if (CurrentModelState == ModelState.Storing) {
                return;
            }

            CurrentModelState = ModelState.Storing;
            StoreModel();
            // StoreModel's return value is not consulted, so the state ends Valid after any store
            // that returns.
            CurrentModelState = ModelState.Valid;
        }

        protected abstract bool FetchModel();
        protected abstract bool StoreModel();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When no argument is given, CallerMemberName fills propertyName with the calling member's
        /// name.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
