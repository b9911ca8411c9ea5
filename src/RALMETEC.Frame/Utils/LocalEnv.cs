/*
 * Process-wide configuration snapshot. Load rebuilds the user, server, log and feature objects and
 * fills them from App.config appSettings, the ServerGroupCfg section and the optional
 * FileServerUrl section. Other code reads the static fields directly, so anything holding a
 * reference from before Load keeps the old instance. Missing or unparsable numeric settings leave
 * the ConfInfo defaults in place. Most flags become true only when the text equals "true" ignoring
 * case, so a missing key means false. GetAppSettingValue gives typed reads with a fallback.
 */
using System.Configuration;
using System.Windows.Media.Imaging;
using RALMETEC.Frame.Utils.Cfg;

namespace RALMETEC.Frame.Utils;

public class LocalEnv
{
    public static UserInfo UserInfo = new();
    public static ServerInfo ServerInfo = new();
    public static LogInfo LogInfo = new();
    public static ConfInfo ConfInfo = new();

    public static void Load()
    {
        // Fresh instances discard every value from an earlier Load, including anything stored on
        // UserInfo after login.
        UserInfo = new UserInfo();
        ServerInfo = new ServerInfo();
        LogInfo = new LogInfo();
        ConfInfo = new ConfInfo();
        int intVal = 0;
        // TryParse leaves StartNum at 0 when the key is missing or not an integer. intVal is
        // reused by later TryParse calls, which is harmless because each result is used only on
        // success.
        if (int.TryParse(ConfigurationManager.AppSettings["StartNum"], out intVal))
        {
            ConfInfo.StartNum = intVal;
        }

        ServerInfo.LoginTitle = ConfigurationManager.AppSettings["LoginTitle"];
        ServerInfo.AppExe = ConfigurationManager.AppSettings["AppExe"];
        ServerInfo.AppName = ConfigurationManager.AppSettings["AppName"];
        // Only the AppExe values RALMETEC and IDBPlus get an icon; any other value leaves AppImage
        // null. This step must follow the AppExe read.
        switch (ServerInfo.AppExe)
        {
            case "RALMETEC":
                ServerInfo.AppImage = new BitmapImage(new Uri("pack://application:,,,/Images/128_128.png"));
                break;
            case "IDBPlus":
                ServerInfo.AppImage = new BitmapImage(new Uri("pack://application:,,,/Images/128_128_2.png"));
                break;
        }

        ServerInfo.Version = ConfigurationManager.AppSettings["Version"];

        LogInfo.LogPath = ConfigurationManager.AppSettings["LogPath"];
        LogInfo.LogLevel = ConfigurationManager.AppSettings["LogLevel"];
        // Compared against "true" ignoring case: "TRUE" gives true, while null, "1" or "yes" give
        // false.
        ConfInfo.BridgeVisible = "true".Equals(ConfigurationManager.AppSettings["BridgeVisible"],
            StringComparison.InvariantCultureIgnoreCase);
        ConfInfo.CanGoodsQuickSearch = "true".Equals(ConfigurationManager.AppSettings["CanGoodsQuickSearch"],
            StringComparison.InvariantCultureIgnoreCase);
        ConfInfo.MaxWarningCount = ConfigurationManager.AppSettings["MaxWarningCount"];
        ConfInfo.UISendQQ = "true".Equals(ConfigurationManager.AppSettings["UISendQQ"],
            StringComparison.OrdinalIgnoreCase);
        ConfInfo.ShowPosition = ConfigurationManager.AppSettings["ShowPosition"];
        ConfInfo.QuoteBtnVisual = "true".Equals(ConfigurationManager.AppSettings["QuoteBtnVisual"],
            StringComparison.OrdinalIgnoreCase);
        ConfInfo.DetailPosition = "true".Equals(ConfigurationManager.AppSettings["DetailPosition"],
            StringComparison.OrdinalIgnoreCase);
        ConfInfo.ExecPosition = "true".Equals(ConfigurationManager.AppSettings["ExecPosition"],
            StringComparison.OrdinalIgnoreCase);
        ConfInfo.ResetDataTime = ConfigurationManager.AppSettings["ResetDataTime"];
        ConfInfo.BrokerBConfirmTime = ConfigurationManager.AppSettings["BrokerBConfirmTime"];
        ConfInfo.TaskDelayTime = ConfigurationManager.AppSettings["TaskDelayTime"];
        ConfInfo.IsLoadDcs = ConfigurationManager.AppSettings["LoadDcsDLL"];
        ConfInfo.IsPaymentInst = ConfigurationManager.AppSettings["CostSettingButtonIsShow"];
        ConfInfo.IsShowMessage =
            "true".Equals(ConfigurationManager.AppSettings["MessageButtonIsShow"],
                StringComparison.OrdinalIgnoreCase);
        ConfInfo.IsShowInternalTransaction = "true".Equals(
            ConfigurationManager.AppSettings["InternalTransactionButtonIsShow"],
            StringComparison.OrdinalIgnoreCase);
        ConfInfo.IsShowReserveButton =
            "true".Equals(ConfigurationManager.AppSettings["ReserveButtonIsShow"],
                StringComparison.OrdinalIgnoreCase);
        ConfInfo.IsShowOutgoingButton =
            "true".Equals(ConfigurationManager.AppSettings["OutgoingButtonIsShow"],
                StringComparison.OrdinalIgnoreCase);
        ConfInfo.IsShowSendManuallyButton =
            "true".Equals(ConfigurationManager.AppSettings["SendManuallyButtonIsShow"],
                StringComparison.OrdinalIgnoreCase);
        ConfInfo.IsNewOrderBackground =
            "true".Equals(ConfigurationManager.AppSettings["OrderBackgroundIsNew"],
                StringComparison.OrdinalIgnoreCase);
        ConfInfo.IsCheckPassWordStrength =
            "true".Equals(ConfigurationManager.AppSettings["PassWordStrengthIsCheck"],
                StringComparison.OrdinalIgnoreCase);
        ConfInfo.BusinessDesk = ConfigurationManager.AppSettings["BusinessDesk"];
        ConfInfo.LoginPublicKey = ConfigurationManager.AppSettings["LoginPublicKey"];
        // Convert.ToInt32 throws on non-numeric text here, unlike the TryParse reads below, so a
        // bad CloneOrderCount stops Load.
        if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["CloneOrderCount"]))
        {
            ConfInfo.CloneOrderCount = Convert.ToInt32(ConfigurationManager.AppSettings["CloneOrderCount"]);
        }

        // Passes the current value as the fallback, so an empty or missing BrokerNameFlag keeps
        // "TP".
        ConfInfo.BrokerNameFlag = GetAppSettingValue<string>("BrokerNameFlag", ConfInfo.BrokerNameFlag);
        if (int.TryParse(ConfigurationManager.AppSettings["QQStartSleep"], out intVal))
        {
            ConfInfo.QQStartSleep = intVal;
        }

        if (int.TryParse(ConfigurationManager.AppSettings["QQSendSleep"], out intVal))
        {
            ConfInfo.QQSendSleep = intVal;
        }

        if (int.TryParse(ConfigurationManager.AppSettings["OrderPageSize"], out intVal))
        {
            ConfInfo.OrderPageSize = intVal;
        }

        // Goes through the clamping setter, so 500 in the config stores 100.
        if (int.TryParse(ConfigurationManager.AppSettings["CacheDigitLength"], out intVal))
        {
            ConfInfo.CacheDigitLength = intVal;
        }

        // bool配置
        bool boolVal;

        // bool.TryParse accepts "true" or "false" in any case; anything else leaves false.
        if (bool.TryParse(ConfigurationManager.AppSettings["ShowSentLogBtn"], out boolVal))
        {
            ConfInfo.ShowSentLogBtn = boolVal;
        }

        ConfInfo.ShowBridgeRoleSetting = GetAppSettingValue<bool>("ShowBridgeRoleSetting", true);
        ConfInfo.ShowLookupSetting = GetAppSettingValue<bool>("ShowLookupSetting", true);
        ConfInfo.ShowLookupOtherSetting = GetAppSettingValue<bool>("ShowLookupOtherSetting", false);
        ConfInfo.ShowAssistantSetting = GetAppSettingValue<bool>("ShowAssistantSetting", true);
        // The ServerGroupCfg section must exist as a ServerCfgSection, because a null result makes
        // the foreach throw. Each entry copies the app identity fields from the global ServerInfo,
        // so those must be read first.
        var serverCfgSection = ConfigurationManager.GetSection("ServerGroupCfg") as ServerCfgSection;
        ConfInfo.ServerInfos = new List<ServerInfo>();
        foreach (ServerSection server in serverCfgSection.ServerGroup)
        {
            var serverInfo = new ServerInfo();
            serverInfo.Id = server.Id;
            serverInfo.Host = server.Host;
            serverInfo.Name = server.Name;
            serverInfo.Port = server.Port;
            serverInfo.Protocal = server.Protocol;
            serverInfo.AppExe = ServerInfo.AppExe;
            serverInfo.AppName = ServerInfo.AppName;
            serverInfo.AppImage = ServerInfo.AppImage;
            serverInfo.Version = ServerInfo.Version;
            ConfInfo.ServerInfos.Add(serverInfo);
        }

        // FileUrl and DownLoadUrl change only when this section is present. Otherwise they keep
        // whatever a previous Load stored, or null.
        var fileServerUrlSection = ConfigurationManager.GetSection("FileServerUrl") as System.Collections.Specialized.NameValueCollection;
        if (fileServerUrlSection != null)
        {
            FileUrl = fileServerUrlSection["UrlName"];
            DownLoadUrl = fileServerUrlSection["UrlDownLoad"];
        }
    }

    public static string FileUrl;
    public static string DownLoadUrl;

    /// <summary>
    /// Chooses parsing by the runtime name of T: Int32 and Boolean are parsed, and anything else
    /// returns the raw string cast to T, which throws InvalidCastException for a non-string T when
    /// the setting is non-empty. defaultValue is unboxed straight to T, so it must be exactly a T;
    /// an int default for a long T throws. Example: for T bool, the setting "False" yields false
    /// even with a default of true, while an empty setting yields the default.
    /// </summary>
    public static T GetAppSettingValue<T>(string name, object defaultValue)
    {
        var result = default(T);
        var val = ConfigurationManager.AppSettings[name];
        switch (typeof(T).Name.ToLower())
        {
            case "int32":
                int intVal;
                if (!string.IsNullOrEmpty(val) && int.TryParse(val, out intVal))
                {
                    result = (T)(object)intVal;
                }
                else
                {
                    result = (T)defaultValue;
                }

                break;
            case "boolean":
                bool boolVal;
                if (!string.IsNullOrEmpty(val) && bool.TryParse(val, out boolVal))
                {
                    result = (T)(object)boolVal;
                }
                else
                {
                    result = (T)defaultValue;
                }

                break;
            default:
                if (!string.IsNullOrEmpty(val))
                {
                    result = (T)(object)val;
                }
                else
                {
                    result = (T)defaultValue;
                }

                break;
        }

        return result;
    }
}
