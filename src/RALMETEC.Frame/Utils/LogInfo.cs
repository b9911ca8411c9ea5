/*
 * Holds the log path and level strings that LocalEnv.Load reads from appSettings.
 */
namespace RALMETEC.Frame.Utils;

public class LogInfo
{
    public string LogPath;
    public string LogLevel;
}
