/*
 * Checks a web service for application updates, then downloads or opens the offered one, and
 * reports state and progress through property-change notifications. An InternetAvailableMonitor
 * tracks connectivity. A single WebClient serves both the check and the download, so neither can
 * start while the other is running. CheckForUpdates posts the string fields of UpdateParameter.
 * Its completion handler parses the XML reply into AbApiResponseVo and sets UpdateAvailable.
 * Update then acts on that cached reply, which expires after one hour. A downloaded file is saved
 * to the user's Downloads folder and started as a process.
 */
namespace TorbeVel.ModelView
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Xml.Linq;
    using System.Xml.Serialization;

    using AbCommons.Helper;

    using AbLog;

    using JetBrains.Annotations;

    using Model.Vo;

    public class AbApiModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The address of the update service, a setting so that it can point elsewhere.
        /// </summary>
        public static string AbApiUrl { get; set; } = "https://api.vendor.example/api/";
        /// <summary>
        /// Placed after AbApiId in Uri, so an AbApiId of abc gives the base address followed by
        /// abc/api.php.
        /// </summary>
        private const string PhpFile = "/api.php";

        /// <summary>
        /// Used for both the upload of the check and the file download; the IsCheckingForUpdates,
        /// IsDownloading and IsBusy checks keep its operations from overlapping.
        /// </summary>
        private readonly WebClient _client;
        private readonly InternetAvailableMonitor _monitor;
        private UpdateParameterVo _updateParameter;
        private AbApiResponseVo _abApiResponseVo;
        private double _progress;
        private bool _isCheckingForUpdates;
        private bool _isDownloading;
        private bool _isConnectionAvailable;
        private bool _updateAvailable;

        public string AbApiId { get; set; }

        public bool UpdateAvailable
        {
            get { return _updateAvailable; }
            set
            {
                if (value.Equals(_updateAvailable)) return;
                _updateAvailable = value;
                OnPropertyChanged();
            }
        }

        public bool IsConnectionAvailable
        {
            get { return _isConnectionAvailable; }
            set
            {
                if (value.Equals(_isConnectionAvailable)) return;
                _isConnectionAvailable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The monitor starts at once, and IsConnectionAvailable follows it after its first
        /// background check; one progress handler serves both uploads and downloads.
        /// </summary>
        public AbApiModel()
        {
            _monitor = new InternetAvailableMonitor();
            _monitor.PropertyChanged += MonitorOnPropertyChanged;
            _monitor.Start();

            _client = new WebClient();
            _client.UploadProgressChanged += ClientOnProgressChanged;
            _client.DownloadProgressChanged += ClientOnProgressChanged;
        }

        private void MonitorOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only the connectivity flag is mirrored. This runs on the monitor's worker or
            // network-event thread, so listeners hear about IsConnectionAvailable off the caller's
            // thread.
            if (propertyChangedEventArgs.PropertyName != nameof(IsConnectionAvailable)) return;
            IsConnectionAvailable = _monitor.IsConnectionAvailable;
        }

        private void ClientOnProgressChanged(object sender, ProgressChangedEventArgs eventArgs)
        {
            Progress = eventArgs.ProgressPercentage;
        }

        /// <summary>
        /// Builds the form body by reflection from each public instance string property with a
        /// non-blank value; for example, AppVersion 2.1 with an empty Language yields only
        /// AppVersion=2.1. UpdateParameter must be set, since reading from a null target throws.
        /// </summary>
        private System.Collections.Specialized.NameValueCollection GetParameter()
        {
            var parameter = new System.Collections.Specialized.NameValueCollection();
            foreach (var propertyInfo in typeof (UpdateParameterVo).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (propertyInfo.PropertyType != typeof (string)) continue;
                var value = (string) propertyInfo.GetValue(UpdateParameter, null);
                if (string.IsNullOrWhiteSpace(value)) continue;
                parameter.Add(propertyInfo.Name, value);
            }
            return parameter;
        }

        /// <summary>
        /// Returns false and does nothing when offline or when a check or download is running;
        /// otherwise returns true at once, and the result arrives in
        /// ClientOnCheckForUpdatesCompleted.
        /// </summary>
        public bool CheckForUpdates()
        {
            if (!_monitor.IsConnectionAvailable) return false;
            if (IsCheckingForUpdates || IsDownloading) return false;
            IsCheckingForUpdates = true;
            ThreadPool.QueueUserWorkItem(f =>
            {
                // Removing before adding leaves exactly one subscription, even if an earlier check
                // left the handler attached.
                _client.UploadValuesCompleted -= ClientOnCheckForUpdatesCompleted;
                _client.UploadValuesCompleted += ClientOnCheckForUpdatesCompleted;
                _client.UploadValuesAsync(Uri, GetParameter());
            });
            return true;
        }

        private void ClientOnCheckForUpdatesCompleted(object sender, UploadValuesCompletedEventArgs eventArgs)
        {
            // Detached at once, so a later upload does not reach this handler unless
            // CheckForUpdates subscribes it again.
            _client.UploadValuesCompleted -= ClientOnCheckForUpdatesCompleted;
            XDocument xDocument = null;

            try
            {
                // Reading Result throws when the upload failed or was cancelled; the outer catch
                // absorbs that, leaving xDocument null and UpdateAvailable false.
                using (var stream = new MemoryStream(eventArgs.Result))
                {
                    stream.Position = 0;
                    try
                    {
                        xDocument = XDocument.Load(stream);
                    }
                    catch (Exception)
                    {
                        // A reply that is not XML is rewound and logged as raw text instead.
                        stream.Position = 0;
                        var reader = new StreamReader(stream);
                        Log.Instance.Debug($"Stream: {reader.ReadToEnd()}");
                    }
                }
            }
            catch (Exception)
            {
            }

            try
            {
                if (xDocument != null)
                {
                    ProcessResponse(xDocument);
                    // Only the major and minor entries decide availability; language entries are
                    // ignored.
                    UpdateAvailable = AbApiResponseVo.Updates != null && (AbApiResponseVo.Updates.Major?.IsAvailable == true || AbApiResponseVo.Updates.Minor?.IsAvailable == true);
                }
                else
                {
                    UpdateAvailable = false;
                }
            }
            catch (Exception exception)
            {
                Log.Instance.Debug($"ProcessResponse: {exception}");
                UpdateAvailable = false;
            }

            // Reached on every path, because all exceptions above are caught, so a new check can
            // always start afterwards.
            IsCheckingForUpdates = false;
        }

        private void ProcessResponse(XDocument response)
        {
            // A rootless document is treated as a failed reply: the caller logs it and reports no
            // update.
            if (response.Root == null) throw new ArgumentException();
            var serializer = new XmlSerializer(typeof (AbApiResponseVo), new XmlRootAttribute("response"));
            using (var xmlReader = response.Root.CreateReader())
            {
                var result = (AbApiResponseVo) serializer.Deserialize(xmlReader);
                // Starts the one-hour validity enforced by the AbApiResponseVo getter.
                result.TimeStamp = DateTimeOffset.Now;
                AbApiResponseVo = result;
            }
        }

        /// <summary>
        /// Needs a reply from a check made within the last hour, otherwise it returns false. Major
        /// is tried first, and Minor only when Major starts nothing.
        /// </summary>
        public bool Update()
        {
            if (!_monitor.IsConnectionAvailable) return false;
            if (AbApiResponseVo == null || AbApiResponseVo.Updates == null) return false;
            var updates = AbApiResponseVo.Updates;
            return UpdateToVersion(updates.Major) || UpdateToVersion(updates.Minor);
        }

        private bool UpdateToVersion(UpdateVo update)
        {
            // A download link is preferred over the browse page, and the browse page over the
            // login page; returns whether a download started or a page opened.
            if (update == null || !update.IsAvailable) return false;
            if (!string.IsNullOrWhiteSpace(update.DownloadUrl))
            {
                var source = new Uri(update.DownloadUrl);
                var name = update.DownloadUrl.Split('/').Last();
                return DownloadUpdate(source, name);
            }

            if (!string.IsNullOrWhiteSpace(update.BrowseUrl))
            {
                return InternetHelper.OpenUrl(update.BrowseUrl);
            }

            if (!string.IsNullOrWhiteSpace(update.LoginUrl))
            {
                return InternetHelper.OpenUrl(update.LoginUrl);
            }

            return false;
        }

        private bool DownloadUpdate(Uri address, string name)
        {
            // Refuses while the client still has an operation running, such as an unfinished
            // check.
            if (_client.IsBusy) return false;
            IsDownloading = true;
            // The path is also passed as the operation's user state, so the completion handler
            // knows which file to start.
            var tempPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads", name);
            _client.DownloadFileCompleted -= OnDownloadUpdateFileCompleted;
            _client.DownloadFileCompleted += OnDownloadUpdateFileCompleted;
            // Remove-then-add keeps one progress subscription; the completion handler removes it
            // and the next download adds it again.
            _client.DownloadProgressChanged -= ClientOnProgressChanged;
            _client.DownloadProgressChanged += ClientOnProgressChanged;
            _client.DownloadFileAsync(address, tempPath, tempPath);
            return true;
        }

        private void OnDownloadUpdateFileCompleted(object sender, AsyncCompletedEventArgs asyncCompletedEventArgs)
        {
            _client.DownloadFileCompleted -= OnDownloadUpdateFileCompleted;
            _client.DownloadProgressChanged -= ClientOnProgressChanged;
            IsDownloading = false;
            // IsDownloading is cleared in every case, but the setup starts only after a download
            // that completed without error or cancellation.
            var path = asyncCompletedEventArgs.UserState as string;
            if (path != null && asyncCompletedEventArgs.Error == null && !asyncCompletedEventArgs.Cancelled)
            {
                StartNewSetup(path);
            }
        }

        private void StartNewSetup(string path)
        {
            try
            {
                Process.Start(path);
            }
            catch (Exception exception)
            {
                Log.Instance.Fatal($"StartNewSetup: {exception}");
            }
        }

        public UpdateParameterVo UpdateParameter
        {
            get { return _updateParameter; }
            set
            {
                if (Equals(value, _updateParameter)) return;
                _updateParameter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A reply an hour old or more is dropped on read, without raising PropertyChanged.
        /// </summary>
        public AbApiResponseVo AbApiResponseVo
        {
            get
            {
                if (_abApiResponseVo == null) return null;
                
                if ((DateTimeOffset.Now - _abApiResponseVo.TimeStamp).TotalHours < 1)
                {
                    return _abApiResponseVo;
                }

                _abApiResponseVo = null;
                return _abApiResponseVo;
            }
            set
            {
                if (Equals(value, _abApiResponseVo)) return;
                _abApiResponseVo = value;
                OnPropertyChanged();
            }
        }

        public double Progress
        {
            get { return _progress; }
            set
            {
                if (value.Equals(_progress)) return;
                _progress = value;
                OnPropertyChanged();
            }
        }

        public bool IsDownloading
        {
            get { return _isDownloading; }
            set
            {
                if (value.Equals(_isDownloading)) return;
                _isDownloading = value;
                OnPropertyChanged();
            }
        }

        public bool IsCheckingForUpdates
        {
            get { return _isCheckingForUpdates; }
            set
            {
                if (value.Equals(_isCheckingForUpdates)) return;
                _isCheckingForUpdates = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Rebuilt on each read, so a change to AbApiUrl or AbApiId applies to the next check.
        /// </summary>
        public Uri Uri => new Uri(AbApiUrl + AbApiId + PhpFile);

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
