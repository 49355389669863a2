using System.Collections.Generic;
using System.IO;

using SyncApi.Internal;

namespace SyncApi.Interfaces
{
    public interface ISyncJob
    {
        bool ShowProgress { get; set; }

        Internal.SyncDirection GetDirection();

        /// <summary>
        /// Set while the job is running; Progress, StatusMessage and StatusLastFile describe that
        /// run.
        /// </summary>
        bool IsSyncing { get; set; }

        ulong Id { get; set; }

        double Progress { get; set; }

        string StatusMessage { get; set; }

        string StatusLastFile { get; set; }

        bool Success { get; set; }

        /// <summary>
        /// The errors of the last run, a list per file.
        /// </summary>
        Dictionary<string, List<Vo.SyncError>> ErrorsDictionary { get; set; }

        /// <summary>
        /// Files having any of these attribute flags are meant to be excluded.
        /// </summary>
        FileAttributes ExcludedAttributes { get; set; }

        bool UseShadowCopy { get; set; }

        string GetLeftLocation();

        string GetRightLocation();

        /// <summary>
        /// The folder pairs that a run syncs, one after another.
        /// </summary>
        List<ISyncEntry> GetSyncEntries();
    }
}
