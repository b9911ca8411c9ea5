using System.Configuration;
using CedaServer;
using RALMETEC.Frame.Utils;

namespace RALMETEC.Frame.Tests
{
    /// <summary>The stand-in CEDA server on a free loopback port, with the shipped users.txt; the client takes the shipped LoginPublicKey</summary>
    public sealed class ServerFixture : IDisposable
    {
        /// <summary>
        /// Port 0 asks for any free port. Info and the tests read Server.Port only after Start.
        /// </summary>
        public readonly MessageServer Server = new MessageServer(0, Path.Combine(AppContext.BaseDirectory, "users.txt"));

        public ServerFixture()
        {
            Server.Start();
            var map = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(AppContext.BaseDirectory, "RALMETEC.Frame.dll.config") };
            // The key comes from the library's config file in the base directory. A missing
            // LoginPublicKey entry fails here, before any test runs.
            LocalEnv.ConfInfo.LoginPublicKey = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None).AppSettings.Settings["LoginPublicKey"].Value;
        }

        /// <summary>
        /// Each access builds a new ServerInfo, so one test changing it cannot affect another.
        /// </summary>
        public ServerInfo Info => new ServerInfo { Host = "127.0.0.1", Port = Server.Port.ToString(), Protocal = "TCP" };

        public void Dispose()
        {
            Server.Stop();
        }
    }
}
