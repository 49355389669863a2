/*
 * Returns the final segment of a full path, ignoring a trailing separator, so C:\a\b\ gives b;
 * null or blank input gives an empty string.
 */
using System.IO;
using System.Linq;

namespace TalnoRex.Util.Io
{
    public class PathUtil
    {
        public static string GetLastFolderOfPath(string fullPath)
        {
            if (!string.IsNullOrWhiteSpace(fullPath))
            {
                var normalizedPath = Path.GetFullPath(fullPath).TrimEnd(Path.DirectorySeparatorChar);
                return normalizedPath.Split(Path.DirectorySeparatorChar).Last();
            }
            return "";
        }
    }
}
