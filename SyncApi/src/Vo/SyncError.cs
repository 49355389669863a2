namespace SyncApi.Vo
{
    /// <summary>
    /// One file that could not be synced, with the code of the reason.
    /// </summary>
    public class SyncError
    {
        public string FileName { get; set; }

        public string ErrorCode { get; set; }
    }
}
