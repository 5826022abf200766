namespace ConfigUtil
{
    /// <summary>
    /// Marks the logging classes. LogHandler.WriteFormattedLog skips their stack frames to find the caller.
    /// </summary>
    public interface ILogs
    {
    }
}
