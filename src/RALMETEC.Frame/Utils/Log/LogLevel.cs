namespace RALMETEC.Frame.Utils
{
    /// <summary>
    /// LogHelper 异步队列中的日志级别
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Info
    }
}
