/*
 * Keeps a GUID per folder in a hidden file inside that folder. CreateOrGetReplicaId reads the
 * existing file or writes a new GUID, turning any exception into Guid.Empty; GetReplicaId also
 * returns Guid.Empty when the file is absent.
 */
using System;
using System.IO;

namespace SyncApi.Internal
{
    internal static class Api
    {
        internal const string ReplicaIdFile = "TalnoRexFolderId";

        internal static Guid CreateOrGetReplicaId(string guidPath)
        {
            try
            {
                return !File.Exists(Path.GetFullPath(guidPath + Path.DirectorySeparatorChar + ReplicaIdFile))
                    ? CreateReplicaId(guidPath)
                    : GetReplicaId(guidPath);
            }
            catch (Exception)
            {
                // Any I/O or parse failure in either branch yields Guid.Empty instead of throwing.
                return Guid.Empty;
            }
        }

        internal static Guid GetReplicaId(string guidPath)
        {
            var path = Path.GetFullPath(guidPath + Path.DirectorySeparatorChar + ReplicaIdFile);

            // Opened read-only with ReadWrite sharing so another open writer doesn't block it;
            // only the first line is parsed, and a malformed line throws.
            if (File.Exists(path))
                using (var stream = Stream.Synchronized(File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                using (var reader = new StreamReader(stream))
                    return new Guid(reader.ReadLine());

            return Guid.Empty;
        }

        internal static Guid CreateReplicaId(string guidPath)
        {
            var path = Path.GetFullPath(guidPath + Path.DirectorySeparatorChar + ReplicaIdFile);
            var guid = Guid.NewGuid();

            using (var fileStream = File.Open(path, FileMode.OpenOrCreate))
                using (var writer = new StreamWriter(fileStream))
                    writer.WriteLine(guid.ToString());

            // SetAttributes replaces all existing attributes, leaving only Hidden.
            File.SetAttributes(path, FileAttributes.Hidden);

            return guid;
        }

        internal static bool DeleteReplicaId(string guidPath)
        {
            var path = Path.GetFullPath(guidPath + Path.DirectorySeparatorChar + ReplicaIdFile);

            // False covers both a missing file and a failed delete.
            if (!File.Exists(path))
                return false;

            try
            {
                File.Delete(path);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
