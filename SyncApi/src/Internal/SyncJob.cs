/*
 * Runs a sync job on a thread-pool thread, taking each folder pair from Job in turn and
 * synchronising it with the file sync providers. Each pair reads both replica ids from a hidden
 * file in the folder root. It then builds a provider per folder, with metadata under local
 * application data. An optional preview pass counts changes, and a real pass applies them while
 * progress is written to Job. Cancel and every event handler share one CancellationTokenSource.
 * Canceled is the single teardown: it unhooks the handlers, drops the providers and orchestrator,
 * and signals the waiting token that Cancel polls before removing the job.
 */
using System;
using System.IO;
using System.Threading;
using log4net;
using Microsoft.Synchronization;
using Microsoft.Synchronization.Files;
using Microsoft.Synchronization.MetadataStorage;
using SyncApi.Interfaces;
using SyncApi.Vo;

namespace SyncApi.Internal
{
    internal class SyncJob
    {
        /// <summary>
        /// Must be set before Start or Cancel. It supplies the folder pairs, direction, excluded
        /// attributes and the ShowProgress flag, and it receives the status, progress, errors and
        /// success result.
        /// </summary>
        public ISyncJob Job { get; set; }

        /// <summary>
        /// Used only by OnSkippedChange to log every skipped change.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof (SyncJob));
        /// <summary>
        /// Holds the same text as ErrorDiskSpace, but is public so other code can compare messages
        /// against it.
        /// </summary>
        public const string NotEnoughSpaceExceptionText = "There is not enough space on the disk.";
        /// <summary>
        /// Passed to both providers, so change detection compares file contents rather than relying
        /// only on metadata.
        /// </summary>
        private const FileSyncOptions Options = FileSyncOptions.CompareFileStreams;
        /// <summary>
        /// The id file kept in each folder root. The scope filter excludes it, so each folder keeps
        /// its own id and never receives the other's.
        /// </summary>
        private const string ReplicaIdFile = "TalnoRexFolderId";
        /// <summary>
        /// Milliseconds Sync waits between attempts while the replica metadata is in use.
        /// </summary>
        private const int RetryDelay = 2500;
        /// <summary>
        /// Replaced on every Start and checked before each step and in every handler.
        /// </summary>
        private CancellationTokenSource _token;
        /// <summary>
        /// The code stored in SyncError when a skipped change failed for lack of disk space.
        /// </summary>
        private const string ErrorCodeDiskSpace = "ErrorCodeDiskSpace";
        private const string ErrorDiskSpace = "There is not enough space on the disk.";
        /// <summary>
        /// Filter, providers and orchestrator are rebuilt for each attempt. Canceled detaches them
        /// and sets them to null.
        /// </summary>
        private FileSyncScopeFilter _filter;
        private FileSyncProvider _sourceProvider;
        private FileSyncProvider _sinkProvider;
        private SyncOrchestrator _syncOrchestrator;
        /// <summary>
        /// True only during the preview pass, where applied changes are counted, not reported as
        /// progress.
        /// </summary>
        private bool _simulate;
        /// <summary>
        /// _totalSyncs and _progressSyncs count folder pairs; _total and _progress count changes
        /// within the current pair.
        /// </summary>
        private int _totalSyncs;
        private int _progressSyncs;
        private int _total;
        private int _progress;
        /// <summary>
        /// Set by any failed pair and never cleared until the next Start, so one failure makes the
        /// whole run unsuccessful.
        /// </summary>
        private bool _failed;
        /// <summary>
        /// Non-null while a Cancel is in progress. Canceled signals it once teardown is done, and
        /// Cancel resets it to null afterwards.
        /// </summary>
        private CancellationTokenSource _cancelWaitingToken;

        public void Start()
        {
            _token = new CancellationTokenSource();
            // The token is passed as the work item's state, and the worker reads it through that
            // argument rather than the field.
            if (ThreadPool.QueueUserWorkItem(delegate(object token)
                {
                    var syncEntries = Job.GetSyncEntries();

                    // A new dictionary per run, so errors from a previous run are not kept.
                    Job.ErrorsDictionary = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<SyncError>>();

                    Job.Success = false;
                    _failed = false;
                    _progressSyncs = 0;
                    _totalSyncs = syncEntries.Count;
                    Job.Progress = 0.0;
                    Job.StatusMessage = SyncApi.StatusPreparing;
                    // Counters restart for each folder pair. _progressSyncs is 1-based, so the
                    // first of 4 pairs covers 0 to 25%.
                    foreach (var syncEntry in syncEntries)
                    {
                        _total = 0;
                        _progress = 0;
                        _progressSyncs++;
                        // Leaving here skips Finished. On cancellation, the worker queued by
                        // Cancel calls it instead, once Canceled has signalled it.
                        if (((CancellationTokenSource) token).IsCancellationRequested)
                        {
                            Canceled();
                            return;
                        }
                        // Runs synchronously on this worker thread, so pairs are processed
                        // strictly one after another.
                        Sync(syncEntry.GetSource(), syncEntry.GetSink());

                    }
                    // Success is reported only when no pair failed and no cancellation arrived
                    // during the run.
                    Job.Success = !_failed && !((CancellationTokenSource) token).IsCancellationRequested;
                    Finished();
                }, _token))
            {
                // Set on the calling thread only when the work item was queued. The worker itself
                // never sets it to true.
                Job.IsSyncing = true;
            }
        }

        /// <summary>
        /// Returns false when a cancellation is already pending. Otherwise it queues the cancel
        /// work and returns true at once, without waiting for the job to stop.
        /// </summary>
        public bool Cancel()
        {
            if (_cancelWaitingToken != null)
            {
                return false;
            }

            _cancelWaitingToken = new CancellationTokenSource();

            ThreadPool.QueueUserWorkItem(arg =>
                {
                    Job.StatusMessage = SyncApi.StatusCanceling;
                    // Signals the token seen by Start's loop, Sync, TryToSync and the handlers,
                    // each of which then calls Canceled.
                    _token.Cancel();
                    // Polls every 250 ms until Canceled signals the waiting token after teardown,
                    // so the job is removed only once the handlers are unhooked, or until the run
                    // has ended without seeing the cancellation.
                    var waitingTask = new System.Threading.Tasks.Task(() =>
                        {
                            while (true)
                            {
                                if (_cancelWaitingToken.IsCancellationRequested || !Job.IsSyncing)
                                {
                                    return;
                                }
                                Thread.Sleep(250);
                            }
                        });
                    waitingTask.Start();
                    // Blocks this pool thread until the polling task returns.
                    System.Threading.Tasks.Task.WaitAny(waitingTask);
                    // Cleared before Finished, so a later Cancel can start again and Canceled no
                    // longer takes its early return.
                    _cancelWaitingToken = null;
                    Finished();
                });
            return true;
        }

       

        /// <summary>
        /// Clears IsSyncing and removes the job from SyncApi.Instance. It is reached from the end
        /// of Start's worker and from Cancel's worker.
        /// </summary>
        private void Finished()
        {
            Job.IsSyncing = false;
            SyncApi.Instance.RemoveJob(Job);
        }

        private void Sync(string source, string sink)
        {
            // A fresh filter per pair, which excludes the id file and any file whose attributes
            // match Job.ExcludedAttributes.
            _filter = new FileSyncScopeFilter();
            _filter.FileNameExcludes.Add(ReplicaIdFile);
            _filter.AttributeExcludeMask = Job.ExcludedAttributes;

            var sourceGuid = Guid.Empty;
            var sinkGuid = Guid.Empty;

            // Up to five tries, 5 s apart, to read both replica ids while a folder may be
            // unreachable. A missing id file gives Guid.Empty without an exception, so it is not
            // retried and fails this pair below.
            for (var i = 0; i < 5; i++)
            {
                if (_token.IsCancellationRequested)
                {
                    Canceled();
                    return;
                }

                try
                {
                    sourceGuid = Api.GetReplicaId(source);
                    sinkGuid = Api.GetReplicaId(sink);
                }
                catch (Exception)
                {
                    Thread.Sleep(5000);
                    continue;
                }
                break;
            }

            if (sourceGuid == Guid.Empty || sinkGuid == Guid.Empty)
            {
                // Could not access replica id for sink or source.
                Job.StatusMessage = SyncApi.StatusError;
                _failed = true;
                return;
            }

            // Repeats only while TryToSync reports that the metadata is in use. Success, an error
            // or cancellation ends the loop.
            while (TryToSync(sourceGuid, sinkGuid, source, sink))
            {
                if (_token.IsCancellationRequested)
                {
                    Canceled();
                    return;
                }

                Thread.Sleep(RetryDelay);
            }
        }

        /// <summary>
        /// Returns true only when ReplicaMetadataInUseException was caught, asking Sync to retry.
        /// Every other outcome returns false.
        /// </summary>
        private bool TryToSync(Guid sourceGuid, Guid sinkGuid, string source, string sink)
        {
            var wait = false;
            try
            {
                if (_token.IsCancellationRequested)
                {
                    Canceled();
                    return false;
                }
                // One directory per replica id, passed as the metadata, temporary and
                // conflict-loser paths, with the file name filesync.metadata.
                var sourceMetaDataPath = GetMetadataDirectoryPath(sourceGuid);
                this._sourceProvider = new FileSyncProvider(sourceGuid, source, _filter, Options, sourceMetaDataPath, "filesync.metadata",
                   sourceMetaDataPath, sourceMetaDataPath);

                if (_token.IsCancellationRequested)
                {
                    Canceled();
                    return false;
                }
                var sinkMetaDataPath = GetMetadataDirectoryPath(sinkGuid);
                this._sinkProvider = new FileSyncProvider(sinkGuid, sink, _filter, Options, sinkMetaDataPath, "filesync.metadata",
                 sinkMetaDataPath, sinkMetaDataPath);

                // Both providers share the same handlers, so counts, errors and cancellation
                // checks from either side land in the same fields.
                _sourceProvider.ApplyingChange += this.ProviderOnApplyingChange;
                _sourceProvider.SkippedChange += this.OnSkippedChange;
                _sourceProvider.DetectedChanges += this.OnDetectedChanges;
                _sourceProvider.DetectingChanges += this.OnDetectingChanges;

                this._sinkProvider.ApplyingChange += this.ProviderOnApplyingChange;
                this._sinkProvider.SkippedChange += this.OnSkippedChange;
                this._sinkProvider.DetectedChanges += this.OnDetectedChanges;
                this._sinkProvider.DetectingChanges += this.OnDetectingChanges;

                if (_token.IsCancellationRequested)
                {
                    Canceled();
                    return false;
                }
                // Change detection runs explicitly on each provider before either orchestrator
                // pass.
                this._sourceProvider.DetectChanges();


                if (_token.IsCancellationRequested)
                {
                    Canceled();
                    return false;
                }
                this._sinkProvider.DetectChanges();


                if (_token.IsCancellationRequested)
                {
                    Canceled();
                    return false;
                }
                // The preview pass runs with PreviewMode on, so ProviderOnApplyingChange counts
                // changes into _total and nothing is written. Without ShowProgress, _total stays 0
                // and so does progress.
                if (Job.ShowProgress)
                {
                    Job.StatusMessage = SyncApi.StatusCalculating;
                    // The chained assignment switches both providers and _simulate together, so
                    // counting in ProviderOnApplyingChange matches preview mode.
                    this._sinkProvider.PreviewMode = this._sourceProvider.PreviewMode = _simulate = true;

                    // The source is always the local provider and the sink the remote one. The
                    // direction comes from Job and is mapped by ConvertDirectionEnum.
                    this._syncOrchestrator = new SyncOrchestrator()
                    {
                        LocalProvider = this._sourceProvider,
                        RemoteProvider = this._sinkProvider,
                        Direction = ConvertDirectionEnum(Job.GetDirection())
                    };

                    this._syncOrchestrator.Synchronize();

                    if (_token.IsCancellationRequested)
                    {
                        Canceled();
                        return false;
                    }
                }

                Job.StatusMessage = SyncApi.StatusSync;
                // Turns preview off on the same providers, so the real pass reuses the changes
                // detected above.
                this._sinkProvider.PreviewMode = this._sourceProvider.PreviewMode = _simulate = false;
                this._syncOrchestrator = new SyncOrchestrator()
                {
                    LocalProvider = this._sourceProvider,
                    RemoteProvider = this._sinkProvider,
                    Direction = ConvertDirectionEnum(Job.GetDirection())
                };

                // Progress and state handlers are attached only for the real pass.
                this._syncOrchestrator.SessionProgress += this.SyncOrchestratorOnSessionProgress;
                this._syncOrchestrator.StateChanged += this.SyncOrchestratorOnStateChanged;
                this._syncOrchestrator.Synchronize();
            }
            catch (ReplicaMetadataInUseException)
            {
                // The only case that retries: the status shows waiting, and Sync sleeps RetryDelay
                // before trying again.
                Job.StatusMessage = SyncApi.StatusWaiting;
                wait = true;
            }
            catch (Exception)
            {
                // Any other failure ends the attempt without a retry and the run without success.
                Job.StatusMessage = SyncApi.StatusError;
                _failed = true;
            }
            finally
            {
                // Runs after every attempt, so handlers are unhooked and providers dropped even on
                // success. Each retry therefore builds new providers, and a pending Cancel is
                // signalled here.
                Canceled();
            }
            return wait;
        }

        private static string GetMetadataDirectoryPath(Guid guid)
        {
            // The path under local application data is built from fixed folder names and the
            // replica id, and the directory is created if absent.
            var directoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Obrotia", "SyncApi", guid.ToString());
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            return directoryPath;
        }

        /// <summary>
        /// The detection, progress and state handlers below only check for cancellation and tear
        /// down.
        /// </summary>
        private void OnDetectingChanges(object sender, DetectingChangesEventArgs detectingChangesEventArgs)
        {
            if (_token.IsCancellationRequested)
            {
                Canceled();
            }
        }

        private void OnDetectedChanges(object sender, DetectedChangesEventArgs detectedChangesEventArgs)
        {
            if (_token.IsCancellationRequested)
            {
                Canceled();
            }
        }

        private void SyncOrchestratorOnSessionProgress(object sender,
            SyncStagedProgressEventArgs syncStagedProgressEventArgs)
        {
            if (_token.IsCancellationRequested)
            {
                Canceled();
            }
        }

        private void SyncOrchestratorOnStateChanged(object sender,
            SyncOrchestratorStateChangedEventArgs syncOrchestratorStateChangedEventArgs)
        {
            if (_token.IsCancellationRequested)
            {
                Canceled();
            }
        }


        /// <summary>
        /// Can be called many times per attempt, from checks, handlers and finally. Once a pending
        /// Cancel has been signalled, later calls return at once.
        /// </summary>
        private void Canceled()
        {
            if (_cancelWaitingToken != null && _cancelWaitingToken.IsCancellationRequested)
            {
                return;
            }
            if (this._syncOrchestrator != null)
            {
                this._syncOrchestrator.SessionProgress -= this.SyncOrchestratorOnSessionProgress;
                this._syncOrchestrator.StateChanged -= this.SyncOrchestratorOnStateChanged;
                // The orchestrator is cancelled only while it is uploading or downloading. In any
                // other state it is just detached.
                if (_syncOrchestrator.State == SyncOrchestratorState.Uploading ||
                    _syncOrchestrator.State == SyncOrchestratorState.Downloading ||
                    _syncOrchestrator.State == SyncOrchestratorState.UploadingAndDownloading)
                {
                    this._syncOrchestrator.Cancel();
                }
                this._syncOrchestrator = null;
            }
            if (this._sourceProvider != null)
            {
                this._sourceProvider.ApplyingChange -= this.ProviderOnApplyingChange;
                this._sourceProvider.SkippedChange -= this.OnSkippedChange;
                this._sourceProvider.DetectedChanges -= this.OnDetectedChanges;
                this._sourceProvider.DetectingChanges -= this.OnDetectingChanges;

                this._sourceProvider = null;
            }
            if (this._sinkProvider != null)
            {
                this._sinkProvider.ApplyingChange -= this.ProviderOnApplyingChange;
                this._sinkProvider.SkippedChange -= this.OnSkippedChange;
                this._sinkProvider.DetectedChanges -= this.OnDetectedChanges;
                this._sinkProvider.DetectingChanges -= this.OnDetectingChanges;

                this._sinkProvider = null;
            }
            if (_cancelWaitingToken != null)
            {
                // Tells Cancel's polling task that teardown is done.
                _cancelWaitingToken.Cancel();
            }
        }

        /// <summary>
        /// For a change skipped because of an exception, any earlier entry for the path is removed.
        /// A new entry is added only when the message contains the disk-space text, so other errors
        /// are only logged.
        /// </summary>
        private void OnSkippedChange(object sender, SkippedChangeEventArgs e)
        {
            if (_token.IsCancellationRequested)
            {
                Canceled();
            }
            if (e.SkipReason == SkipReason.ExceptionThrown)
            {
                if (Job.ErrorsDictionary.ContainsKey(e.NewFilePath))
                {
                    Job.ErrorsDictionary.Remove(e.NewFilePath);
                }

                if (e.Exception.Message.Contains(SyncJob.ErrorDiskSpace))
                {
                    Job.ErrorsDictionary.Add(e.NewFilePath, new System.Collections.Generic.List<SyncError>
                        {new SyncError() {FileName = e.NewFilePath, ErrorCode = ErrorCodeDiskSpace}});
                }
            }
            var info = "OnSkippedChange: " + e.ChangeType + " " + e.CurrentFilePath + " - " + e.NewFilePath +
                "   because: " + e.SkipReason + "  exception: " + e.Exception;
            Log.Info(info);

        }

        private void ProviderOnApplyingChange(object sender, ApplyingChangeEventArgs e)
        {
            if (_token.IsCancellationRequested)
            {
                Canceled();
                
            }
            // Preview pass: each change is counted into _total and nothing else happens.
            if (_simulate)
            {
                _total++;
                return;
            }
            Job.StatusMessage = SyncApi.StatusSync;
            // Zero means no preview ran or it found nothing, so progress stays at 0.
            if (_total == 0)
            {
                Job.Progress = 0.0;
                return;
            }
            // Example: with _total 50, the tenth change gives 20%. As the second of 4 pairs
            // (25 to 50%), Job.Progress becomes 30.
            var syncPercentage = (Math.Min(100, (100 / (double)_total) * ++_progress));
            // Each pair gets an equal share of the run: with 4 pairs, each share is 0.25.
            var currentSyncPart = 1d / _totalSyncs;
            Job.Progress = Math.Min(100, (100d * (_progressSyncs - 1) + syncPercentage) * currentSyncPart);
            
        }

        /// <summary>
        /// The source is always the local provider and the sink the remote one. NotSet throws.
        /// </summary>
        private static SyncDirectionOrder ConvertDirectionEnum(SyncDirection direction)
        {
            switch (direction)
            {
                case SyncDirection.Download:
                    return SyncDirectionOrder.Download;
                case SyncDirection.DownloadAndUpload:
                    return SyncDirectionOrder.DownloadAndUpload;
                case SyncDirection.Upload:
                    return SyncDirectionOrder.Upload;
                case SyncDirection.UploadAndDownload:
                    return SyncDirectionOrder.UploadAndDownload;
                default:
                    throw new NotImplementedException("ConvertDirectionEnum not implemented for: " + direction);
            }
        }

        /// <summary>
        /// Returns the existing id if the file exists, otherwise writes a new one. Any exception,
        /// including an unreadable or malformed file, gives Guid.Empty.
        /// </summary>
        internal static Guid CreateOrGetReplicaId(string guidPath)
        {
            try
            {
                var fileName = Path.GetFullPath(guidPath + Path.DirectorySeparatorChar + ReplicaIdFile);
                return
                    File.Exists(fileName)
                        ? GetReplicaId(guidPath)
                        : CreateReplicaId(guidPath);
            }
            catch (Exception)
            {
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Reads the first line of the id file and parses it as a Guid, or returns Guid.Empty if
        /// there is no file. File.Open with only a mode asks for read/write access with no sharing,
        /// so opening the file while another handle holds it throws.
        /// </summary>
        internal static Guid GetReplicaId(string guidPath)
        {
            var fileName = Path.GetFullPath(guidPath + Path.DirectorySeparatorChar + ReplicaIdFile);
            if (File.Exists(fileName))
            {
                using (
                    var stream = Stream.Synchronized(File.Open(fileName, FileMode.Open))
                    )
                {
                    using (var sr = new StreamReader(stream))
                    {
                        // An empty file makes ReadLine return null and the Guid constructor throw;
                        // a malformed line throws a FormatException.
                        return new Guid(sr.ReadLine());
                    }
                }
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Writes a new random id, then marks the file hidden.
        /// </summary>
        internal static Guid CreateReplicaId(string guidPath)
        {
            var fileName = Path.GetFullPath(guidPath + Path.DirectorySeparatorChar + ReplicaIdFile);

            var guid = Guid.NewGuid();
            
                // OpenOrCreate keeps an existing file and writes from its start.
                using (var fileStream = File.Open(fileName, FileMode.OpenOrCreate))
                {

                    using (var sw = new StreamWriter(fileStream))
                    {
                        sw.WriteLine(guid.ToString());
                    }
                }
                // SetAttributes replaces all of the file's attributes with Hidden alone.
                File.SetAttributes(fileName, FileAttributes.Hidden);
            
            return guid;
        }
    }
}
