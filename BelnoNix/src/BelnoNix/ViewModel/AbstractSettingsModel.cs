/*
 * Persists a model's public settings as XML in a per-application folder under the local
 * application data directory. A fetch deserializes the file into a second instance of the runtime
 * type and copies its writable, serializable properties onto this one. A store serializes this
 * instance over the file. Both directions swallow any exception and report success, so a missing
 * or unreadable file leaves the current values in place. The language view model starts listening
 * after every fetch attempt.
 */
namespace BelnoNix.ViewModel {
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;
    using AbCommons.Models;
    using LordaNia.ViewModels;

    public abstract class AbstractSettingsModel : AbstractModel {
        private bool   _sendEmail;
        private string _email;

        
        private readonly string _storagePath;

        /// <summary>
        /// This file name is joined to _storagePath for both reading and writing.
        /// </summary>
        private const string Settings = "Settings.xml";

        public LanguageViewModel Language { get; set; }

        
        public AppInformation AppInformation { get; }

        [XmlIgnore]
        public string Affiliate => AppInformation.Affiliate;

        [XmlIgnore]
        public string Version => AppInformation.Version;

        [XmlIgnore]
        public string AppTitle => AppInformation.Title;

        [XmlIgnore]
        public string Year => AppInformation.Year;

        [XmlIgnore]
        public string StoragePath => _storagePath;

        public string Email {
            get { return _email; }
            set {
                if(value == _email) {
                    return;
                }

                _email = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        public bool SendEmail {
            get { return _sendEmail; }
            set {
                if(value.Equals(_sendEmail)) {
                    return;
                }
                _sendEmail = value;
                OnPropertyChanged(nameof(SendEmail));
            }
        }

        private bool _autoUpdates = true;
        public bool AutoUpdates {
            get { return _autoUpdates; }
            set {
                if(value.Equals(_autoUpdates)) {
                    return;
                }

                _autoUpdates = value;
                OnPropertyChanged(nameof(AutoUpdates));
            }
        }

        protected AbstractSettingsModel(AppInformation appInformation) {
            // At design time the constructor stops here, leaving AppInformation, the storage path
            // and Language null.
            if(AbCommons.Helper.DebugHelper.IsDesignTime()) {
                return;
            }

            AppInformation = appInformation;
            // The folder sits two levels below LocalApplicationData, named first by the company
            // and then by the app.
            _storagePath             = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), appInformation.CompanyName, appInformation.AppName);
            Language       = new LanguageViewModel();
        }

        protected override bool FetchModel() {
            StreamReader reader = null;

            try {
                if (!Directory.Exists(_storagePath)) {
                    // This return still passes through finally, so Language.Listen runs even when
                    // nothing is loaded. If the folder exists but the file does not, the
                    // StreamReader throws and the catch absorbs it.
                    return true;
                }

                reader                        = new StreamReader(Path.Combine(_storagePath, Settings));
                                             
                // The serializer uses the runtime type, so a derived class's own properties are
                // read as well.
                var serializer                = new XmlSerializer(GetType());
                object deserializedAppSettings = serializer.Deserialize(reader);
                
                if(deserializedAppSettings.GetType() != GetType()) {
                    throw new Exception("Load Settings");
                }

                foreach(var property in GetType().GetProperties().Select(item => item.Name).ToArray()) {
                    if(
                        deserializedAppSettings.GetType().GetProperty(property).GetCustomAttributes(false).Any(attribute => attribute is XmlIgnoreAttribute)
                        || !GetType().GetProperty(property).CanWrite
                    ) {
                        continue;
                    }

                    var value = GetType().GetProperty(property).GetValue(deserializedAppSettings, null);

                    // A null value, such as an unset string, leaves the current value unchanged.
                    // Value-type properties such as SendEmail are never null, so they are always
                    // copied.
                    if(value != null) {
                        GetType().GetProperty(property).SetValue(this, value, null);
                    }
                }
            }
            catch(Exception) {
                // ignored
            }
            finally {
                Language.Listen();
                reader?.Dispose();
            }

            return true;
        }

        protected override bool StoreModel() {
            StreamWriter writer = null;

            try {
                if (!Directory.Exists(_storagePath)) {
                    // CreateDirectory also creates the company-level parent folder if it is
                    // missing.
                    Directory.CreateDirectory(_storagePath);
                }

                // Passing false makes the writer overwrite the file rather than append to it.
                writer         = new StreamWriter(Path.Combine(_storagePath, Settings), false);
                var serializer = new XmlSerializer(GetType());
                serializer.Serialize(writer, this);
            }
            catch(Exception) {
                // ignored
            }
            finally {
                writer?.Dispose();
            }

            return true;
        }
    }
}
