/*
 * Tracks internet reachability by resolving a host name. It re-checks every CheckInterval seconds
 * on a background worker and also whenever the system reports a network availability change. Both
 * paths run the same check under a lock on the worker and publish the result through
 * IsConnectionAvailable, which notifies only on change.
 */
namespace TorbeVel.ModelView
{
    using System;
    using System.ComponentModel;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Runtime.CompilerServices;
    using System.Threading;

    using JetBrains.Annotations;

    public class InternetAvailableMonitor : INotifyPropertyChanged
    {
        /// <summary>
        /// In seconds; the loop sleeps CheckInterval*1000 milliseconds between checks.
        /// </summary>
        public static readonly int DefaultCheckInterval = 15;
        /// <summary>
        /// The host whose name must resolve for the connection to count, a setting so that it can
        /// point elsewhere.
        /// </summary>
        public static string DefaultCheckAddress { get; set; } = "www.vendor.example";

        private readonly BackgroundWorker _worker;
        private bool _monitoring;
        private bool _isConnectionAvailable;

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

        public int CheckInterval { get; set; }

        public InternetAvailableMonitor()
        {
            _worker = new BackgroundWorker();
            _worker.DoWork += WorkerOnDoWork;
            CheckInterval = DefaultCheckInterval;
        }

        private void WorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            while (_monitoring)
            {
                lock (_worker) IsConnectionAvailable = Check();
                // Stop only clears the flag, so the loop ends after this sleep; if Start runs
                // during the sleep, the worker is still busy and the same loop simply continues.
                Thread.Sleep(CheckInterval*1000);
            }
        }

        public void Start()
        {
            if (_monitoring) return;
            _monitoring = true;
            NetworkChange.NetworkAvailabilityChanged += NetworkChangeOnNetworkAvailabilityChanged;
            if (!_worker.IsBusy) _worker.RunWorkerAsync();
        }

        public void Stop()
        {
            if (!_monitoring) return;
            _monitoring = false;
            NetworkChange.NetworkAvailabilityChanged -= NetworkChangeOnNetworkAvailabilityChanged;
        }

        private void NetworkChangeOnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs networkAvailabilityEventArgs)
        {
            lock (_worker) IsConnectionAvailable = Check();
        }

        private static bool Check()
        {
            // Without a usable network interface, the result is offline and no DNS lookup is made.
            if (!NetworkInterface.GetIsNetworkAvailable()) return false;

            try
            {
                var hostAddresses = Dns.GetHostAddresses(DefaultCheckAddress);
                // Online means the host resolved and its first address text is longer than six
                // characters; any lookup failure, including an empty result, counts as offline.
                return hostAddresses != null && hostAddresses[0].ToString().Length > 6;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
