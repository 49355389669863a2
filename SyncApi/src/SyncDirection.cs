using SyncApi.Interfaces;

namespace SyncApi
{
    public enum SyncDirection
    {
        /// <summary>
        /// Download (1 -> 2)
        /// </summary>
        Download,

        /// <summary>
        /// Before synchronization from 2 to 1, and then synchronization from 1 to 2
        /// </summary>
        DownloadAndUpload,

        /// <summary>
        /// Upload (2 -> 1) 
        /// </summary>
        Upload,

        /// <summary>
        ///  Before synchronization from 1 to 2, and then synchronization from 2 to 1
        /// </summary>
        UploadAndDownload,

        /// <summary>
        /// No Sync Framework order exists for this value; converting it throws
        /// NotImplementedException.
        /// </summary>
        NotSet
    }
}
