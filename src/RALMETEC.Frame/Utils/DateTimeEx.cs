/*
 * Converts Unix-epoch milliseconds to local time. For example, 0 gives the epoch shifted into the
 * machine's time zone.
 */
namespace RALMETEC.Frame.Utils;

public class DateTimeEx
{
    /// <summary>
    ///     1970-01-01 UTC 起的毫秒数转为本地时间
    /// </summary>
    public static DateTime GetDatetime(long milliseconds)
    {
        return DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).LocalDateTime;
    }
}
