using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SyncApi.Interfaces;
using SyncApi.Internal;

namespace SyncApi
{
    /// <summary>
    /// Runs the program's sync jobs and keeps the replica ids of their folders. The status texts
    /// are resource keys that the program translates.
    /// </summary>
    public class SyncApi
    {
        public const string StatusPreparing = "StatusPreparing";
        public const string StatusCanceling = "StatusCanceling";
        public const string StatusCalculating = "StatusCalculating";
        public const string StatusSync = "StatusSync";
        public const string StatusWaiting = "StatusWaiting";
        public const string StatusError = "StatusError";

        public static SyncApi Instance { get; } = new SyncApi();

        private readonly Dictionary<ISyncJob, SyncJob> _jobs = new Dictionary<ISyncJob, SyncJob>(ReferenceEqualityComparer.Instance);

        /// <summary>
        /// Starts the job unless it is running already.
        /// </summary>
        public void AddJob(ISyncJob job)
        {
            var syncJob = new SyncJob { Job = job };
            lock (_jobs)
            {
                if (!_jobs.TryAdd(job, syncJob)) return;
            }
            syncJob.Start();
        }

        public void StopJob(ISyncJob job)
        {
            SyncJob syncJob;
            lock (_jobs)
            {
                if (!_jobs.TryGetValue(job, out syncJob)) return;
            }
            syncJob.Cancel();
        }

        public void RemoveJob(ISyncJob job)
        {
            lock (_jobs)
            {
                _jobs.Remove(job);
            }
        }

        public static Guid CreateOrGetReplicaId(string path)
        {
            return Api.CreateOrGetReplicaId(path);
        }

        public static Guid GetReplicaId(string path)
        {
            return Api.GetReplicaId(path);
        }

        /// <summary>
        /// Deletes the folder's replica id only when it is folderId.
        /// </summary>
        public static bool DeleteReplicaId(string folderId, string path)
        {
            return GetReplicaId(path).ToString() == folderId && Api.DeleteReplicaId(path);
        }

        /// <summary>
        /// True when the folder holds nothing but its replica id file.
        /// </summary>
        public static bool IsFolderEmpty(string path)
        {
            return Directory.EnumerateFileSystemEntries(path).All(entry => Path.GetFileName(entry) == Api.ReplicaIdFile);
        }
    }
}
