/*
 * Lists five sync direction values, numbered zero through four explicitly.
 */
namespace SyncApi.Internal
{
    public enum SyncDirection
    {
        Download           = 0,
        DownloadAndUpload  = 1,
        Upload             = 2,
        UploadAndDownload  = 3,
        NotSet             = 4
    }
}
