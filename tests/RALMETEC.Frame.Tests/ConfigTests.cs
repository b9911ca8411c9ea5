/*
 * Checks the shipped RALMETEC.Frame.dll.config and the typed reads of LocalEnv.GetAppSettingValue.
 * The first test opens the copied config file by path and reads its server group and AppExe. The
 * second test writes three keys into the test process's own exe config, saves and refreshes it,
 * and then reads the keys back as int, bool and string.
 */
using System.Configuration;
using RALMETEC.Frame.Utils;
using RALMETEC.Frame.Utils.Cfg;
using Xunit;

namespace RALMETEC.Frame.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void ShippedAppConfigListsTheServers()
        {
            // A mapped open reads this exact file, not the config of the test host.
            var map = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(AppContext.BaseDirectory, "RALMETEC.Frame.dll.config") };
            var config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            var section = (ServerCfgSection)config.GetSection("ServerGroupCfg");
            // Assert.Single fails unless the group has exactly one server entry.
            var server = Assert.Single(section.ServerGroup.Cast<ServerSection>());
            Assert.Equal(new[] { "1", "本机替身服务器", "127.0.0.1", "9100", "TCP" },
                new[] { server.Id, server.Name, server.Host, server.Port, server.Protocol });
            Assert.Equal("RALMETEC", config.AppSettings.Settings["AppExe"].Value);
        }

        [Fact]
        public void AppSettingValuesAreTypedWithDefaults()
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Removing the keys first stops values left by an earlier run from staying in the
            // saved file.
            config.AppSettings.Settings.Remove("TestInt");
            config.AppSettings.Settings.Remove("TestBool");
            config.AppSettings.Settings.Remove("TestText");
            config.AppSettings.Settings.Add("TestInt", "42");
            config.AppSettings.Settings.Add("TestBool", "true");
            config.AppSettings.Settings.Add("TestText", "abc");
            config.Save(ConfigurationSaveMode.Modified);
            // Without a refresh, the next read would return the cached appSettings from before the
            // save.
            ConfigurationManager.RefreshSection("appSettings");

            Assert.Equal(42, LocalEnv.GetAppSettingValue<int>("TestInt", 7));
            // "abc" does not parse as an int, so the default 7 comes back. The same holds for bool
            // further down.
            Assert.Equal(7, LocalEnv.GetAppSettingValue<int>("TestText", 7));
            Assert.True(LocalEnv.GetAppSettingValue<bool>("TestBool", false));
            Assert.False(LocalEnv.GetAppSettingValue<bool>("TestText", false));
            Assert.Equal("abc", LocalEnv.GetAppSettingValue<string>("TestText", "none"));
            Assert.Equal("none", LocalEnv.GetAppSettingValue<string>("Missing", "none"));
        }
    }
}
