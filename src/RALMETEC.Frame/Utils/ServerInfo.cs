/*
 * Describes one server entry plus the application name, version and icon, filled by LocalEnv.Load
 * from configuration.
 */
using System.Windows.Media;

namespace RALMETEC.Frame.Utils;

public class ServerInfo
{
    public string Id;

    public string Name;

    public string Host;

    public string Port;

    public string Protocal;

    public string LoginTitle;

    public long Add_ServerTicks;

    public string AppExe;

    public string AppName;

    public string Version;

    public ImageSource AppImage;
}
