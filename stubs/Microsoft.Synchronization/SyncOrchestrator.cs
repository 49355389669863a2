// Stand-in for Microsoft Sync Framework's orchestrator, which no registry serves: it applies the
// changes that one FileSyncProvider detected to the other, in the order that Direction names.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Synchronization.Files;

namespace Microsoft.Synchronization
{
    /// <summary>
    /// Upload is local to remote, Download remote to local; a combined order runs both passes in
    /// the order of its name.
    /// </summary>
    public enum SyncDirectionOrder
    {
        Upload,
        Download,
        UploadAndDownload,
        DownloadAndUpload
    }

    public enum SyncOrchestratorState
    {
        Ready,
        Uploading,
        Downloading,
        UploadingAndDownloading
    }

    public class SyncOrchestratorStateChangedEventArgs : EventArgs
    {
        public SyncOrchestratorState NewState { get; internal set; }
    }

    public class SyncStagedProgressEventArgs : EventArgs
    {
        public int CompletedWork { get; internal set; }
        public int TotalWork { get; internal set; }
    }

    public class SyncOrchestrator
    {
        private SyncOrchestratorState _state;
        private volatile bool _canceled;

        public FileSyncProvider LocalProvider { get; set; }
        public FileSyncProvider RemoteProvider { get; set; }
        public SyncDirectionOrder Direction { get; set; }

        public event EventHandler<SyncStagedProgressEventArgs> SessionProgress;
        public event EventHandler<SyncOrchestratorStateChangedEventArgs> StateChanged;

        public SyncOrchestratorState State
        {
            get { return _state; }
            private set
            {
                if (value == _state) return;
                _state = value;
                StateChanged?.Invoke(this, new SyncOrchestratorStateChangedEventArgs { NewState = value });
            }
        }

        /// <summary>
        /// Stops the session before the next file; what has been applied stays, and no metadata
        /// is stored, so the next session detects the rest again.
        /// </summary>
        public void Cancel()
        {
            _canceled = true;
        }

        public void Synchronize()
        {
            var localChanges = LocalProvider.ChangesSince(RemoteProvider.ReplicaId);
            var remoteChanges = RemoteProvider.ChangesSince(LocalProvider.ReplicaId);
            var passes = Direction == SyncDirectionOrder.Upload ? new[] { true }
                : Direction == SyncDirectionOrder.Download ? new[] { false }
                : Direction == SyncDirectionOrder.UploadAndDownload ? new[] { true, false }
                : new[] { false, true };
            var total = (Direction != SyncDirectionOrder.Download ? localChanges.Count : 0) +
                        (Direction != SyncDirectionOrder.Upload ? remoteChanges.Count : 0);
            var completed = 0;
            var applied = new HashSet<string>();
            try
            {
                foreach (var upload in passes)
                {
                    State = upload ? SyncOrchestratorState.Uploading : SyncOrchestratorState.Downloading;
                    var source = upload ? LocalProvider : RemoteProvider;
                    var sink = upload ? RemoteProvider : LocalProvider;
                    foreach (var change in upload ? localChanges.Values : remoteChanges.Values)
                    {
                        if (_canceled) return;
                        if (sink.Apply(source, change, upload ? remoteChanges : localChanges))
                            applied.Add(change.RelativePath);
                        SessionProgress?.Invoke(this, new SyncStagedProgressEventArgs { CompletedWork = ++completed, TotalWork = total });
                    }
                }
                if (_canceled || LocalProvider.PreviewMode || RemoteProvider.PreviewMode) return;
                // A one-way session does not send the receiving side's own changes: that side keeps
                // its former state for each one that a sent change did not overwrite, so a session
                // in the other direction finds it again.
                if (passes.Length == 1)
                    (passes[0] ? RemoteProvider : LocalProvider).KeepFormerState(
                        (passes[0] ? remoteChanges : localChanges).Keys.Where(path => !applied.Contains(path)));
                LocalProvider.StoreMetadata(RemoteProvider.ReplicaId);
                RemoteProvider.StoreMetadata(LocalProvider.ReplicaId);
            }
            finally
            {
                State = SyncOrchestratorState.Ready;
            }
        }
    }
}
