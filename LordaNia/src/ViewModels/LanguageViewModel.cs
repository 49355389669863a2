/*
 * Exposes the language list and the current selection of LanguageHelper.Reference for data
 * binding. Listen must be called first: it subscribes to LanguageChanged and either copies state
 * at once or waits for InitializationFinished. A selection made before the helper is initialized
 * is parked in _waitingLanguage and applied when initialization finishes. Setting CurrentLanguage
 * never writes the field directly; the value shown always comes back from the helper's
 * SelectedLanguage through UpdateCurrentLanguage.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using LordaNia.Model;

namespace LordaNia.ViewModels
{
    public class LanguageViewModel : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Written only by UpdateCurrentLanguage, so it reflects the helper's selection rather than
        /// what the setter received.
        /// </summary>
        private LanguageMeta _currentLanguage;
        private List<LanguageMeta> _languages;
        /// <summary>
        /// Holds the latest pre-initialization selection; each earlier one is overwritten.
        /// </summary>
        private LanguageMeta _waitingLanguage;

        #endregion

        #region Methods

        /// <summary>
        /// Each call adds the handlers again, so calling it twice delivers every notification
        /// twice.
        /// </summary>
        public void Listen()
        {
            LanguageHelper.Reference.LanguageChanged += ReferenceOnLanguageChanged;

            if (!LanguageHelper.Reference.IsInitialized)
            {
                LanguageHelper.Reference.InitializationFinished += ReferenceOnInitializationFinished;
            }
            else
            {
                Languages = LanguageHelper.Reference.Languages;
                UpdateCurrentLanguage();
            }
        }

        /// <summary>
        /// Unsubscribes itself so it runs once. If nothing was waiting, or the waiting choice
        /// already matches the helper, it just reads the selection; otherwise it goes through the
        /// setter, which calls SetLanguage when the helper reports itself initialized.
        /// </summary>
        private void ReferenceOnInitializationFinished(LanguageMeta newLanguage)
        {
            Languages = LanguageHelper.Reference.Languages;

            LanguageHelper.Reference.InitializationFinished -= ReferenceOnInitializationFinished;
            if (Equals(LanguageHelper.Reference.SelectedLanguage, _waitingLanguage) || _waitingLanguage == null)
            {
                UpdateCurrentLanguage();
            }
            else
            {
                CurrentLanguage = _waitingLanguage;
            }
        }

        /// <summary>
        /// Ignores the argument and rereads SelectedLanguage from the helper.
        /// </summary>
        private void ReferenceOnLanguageChanged(LanguageMeta newLanguage)
        {
            UpdateCurrentLanguage();
        }

        /// <summary>
        /// Raises the notification even when the selection did not change.
        /// </summary>
        private void UpdateCurrentLanguage()
        {
            _currentLanguage = LanguageHelper.Reference.SelectedLanguage;
            OnPropertyChanged("CurrentLanguage");
        }

        #endregion

        #region Overloads

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying the event to a local means a handler removed between the null check and the call
        /// cannot cause a null invocation.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Null is ignored. Only LanguageName is passed on, and the bound value updates later, when
        /// the helper raises LanguageChanged.
        /// </summary>
        public LanguageMeta CurrentLanguage
        {
            get { return _currentLanguage; }
            set
            {
                if (value == null)
                    return;
                if (LanguageHelper.Reference.IsInitialized)
                {
                    LanguageHelper.Reference.SetLanguage(value.LanguageName);
                }
                else
                {
                    _waitingLanguage = value;
                }
            }
        }

        [XmlIgnore]
        public List<LanguageMeta> Languages
        {
            get { return _languages; }
            set
            {
                // List equality is by reference, so reassigning the same instance with changed
                // contents raises no notification.
                if (Equals(value, _languages)) return;
                _languages = value;
                OnPropertyChanged("Languages");
            }
        }

        #endregion
    }
}
