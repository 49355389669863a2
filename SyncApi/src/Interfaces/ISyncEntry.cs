/*
 * Gives one sync pair: a source string and a sink string.
 */
namespace SyncApi.Interfaces
{
    public interface ISyncEntry
    {
        string GetSource();
        string GetSink();
    }
}
