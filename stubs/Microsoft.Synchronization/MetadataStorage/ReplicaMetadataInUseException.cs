// Stand-in for Microsoft Sync Framework's metadata-in-use error, which no registry serves: a
// provider throws it while another process holds its replica's metadata file open.
using System;

namespace Microsoft.Synchronization.MetadataStorage
{
    public class ReplicaMetadataInUseException : Exception
    {
        public ReplicaMetadataInUseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
