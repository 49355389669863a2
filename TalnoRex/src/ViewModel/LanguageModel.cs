/*
 * View model that applies a selected LanguageInfo to the application's language resource
 * dictionary. Setting LanguageInfo queues FetchModel. FetchModel copies each non-blank translation
 * into the merged dictionary loaded from /Resources/Language.xaml. It then raises PropertyChanged
 * for every public property declared on this class, so bound text is re-read.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using AbFlexTrans;

namespace TalnoRex.ViewModel
{
    public class LanguageModel : AbstractModel
    {
        private LanguageInfo _languageInfo;

        public string GetTranslationByPropertyName(string name)
        {
            // GetProperty finds public properties only, including inherited ones such as State; an
            // unknown name returns null.
            var propertyInfo = typeof(LanguageModel).GetProperty(name);
            if(propertyInfo != null)
            {
                return propertyInfo.GetValue(this, null).ToString();
            }

            return null;
        }

        protected override void FetchModel()
        {
            if(LanguageInfo == null)
            {
                State = ModelState.Invalid;
                return;
            }

            // Progress moves in thirds, 33 then 66 then 100, while State stays Fetching until
            // Valid is set at the end.
            Progress = 33;

            LoadLanguage(LanguageInfo);

            Progress = 66;

            LanguageChanged = true;

            Progress = 100;

            State = ModelState.Valid;
        }

        /// <summary>
        /// Nothing is saved; storing only marks the model Valid.
        /// </summary>
        protected override void StoreModel()
        {
            State = ModelState.Valid;
        }

        public bool LanguageChanged
        {
            get
            {
                // Always reads true; the property exists so that assigning true triggers the
                // notifications below.
                return true;
            }
            private set
            {
                if(!value)
                {
                    return;
                }
                // DeclaredOnly limits the notifications to properties of LanguageModel itself, so
                // inherited ones such as State and Progress are not re-announced.
                foreach (var property in (from item in typeof(LanguageModel).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly) select item.Name).ToArray())
                {
                    OnPropertyChanged(property);
                }
            }
        }

        private void LoadLanguage(LanguageInfo languageInfo)
        {
            // First throws if no merged dictionary has that source.
            var languageDictionary = (Application.Current.Resources.MergedDictionaries).First(dic => dic.Source.ToString() == "/Resources/Language.xaml");

            foreach (var translatableStringKey in languageDictionary.Keys)
            {
                var translatedString = (String)languageInfo.GetEntry((string) translatableStringKey);
                // Keys with no translation keep their current text.
                if (String.IsNullOrWhiteSpace(translatedString))
                {
                    continue;
                }
                // Remove then Add replaces the value under the same key.
                languageDictionary.Remove(translatableStringKey);
                languageDictionary.Add(translatableStringKey, translatedString);
            }
        }

        public LanguageInfo LanguageInfo
        {
            get
            {
                return _languageInfo;
            }
            set 
            {
                if (Equals(value, _languageInfo))
                {
                    return;
                }

                _languageInfo = value;
                OnPropertyChanged("LanguageInfo");

                // A new language starts a fetch even when the model is not active. Setting the
                // same language does not reload.
                // Set before the work item runs, so a quick fetch's final state is not overwritten.
                State = ModelState.Fetching;
                if (!ThreadPool.QueueUserWorkItem(param => FetchModel()))
                {
                    State = ModelState.Invalid;
                }
            }
        }
    }
}
