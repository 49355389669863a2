namespace AbLog.Enumerations
{
    /// <summary>
    /// The least level written: All writes everything, Off nothing.
    /// </summary>
    public enum AbLogLevel
    {
        All,
        Debug,
        Info,
        Warn,
        Error,
        Fatal,
        Off
    }
}
