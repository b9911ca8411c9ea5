/*
 * Plain holder of client feature switches, timings and defaults, filled by LocalEnv.Load from
 * appSettings; a field whose setting is absent keeps the initializer shown here or its type
 * default (false, null, 0). Several string fields keep the raw setting text rather than a parsed
 * value.
 */
using System.Windows.Documents;

namespace RALMETEC.Frame.Utils;

public class ConfInfo
{
    public bool CanGoodsQuickSearch;

    public string MaxWarningCount;
    public bool UISendQQ;
    public int? QQStartSleep;
    public int? QQSendSleep;
    public string ShowPosition;
    public bool QuoteBtnVisual;   
    public bool DetailPosition;
    public bool ExecPosition;

    public string ResetDataTime;

    public int StartNum;

    public List<ServerInfo> ServerInfos;

    public bool BridgeVisible;

    public string BrokerBConfirmTime;

    public string TaskDelayTime;

    /// <summary>
    /// Filled from the LoadDcsDLL setting as raw text; IsPaymentInst below likewise comes from
    /// CostSettingButtonIsShow.
    /// </summary>
    public string IsLoadDcs;

    public string IsPaymentInst;

    public bool IsShowMessage { get; set; }

    public bool IsShowInternalTransaction { get; set; }

    public bool IsShowReserveButton { get; set; }

    public bool IsShowOutgoingButton { get; set; }

    public bool IsShowSendManuallyButton { get; set; }

    public string SendLogTo { get; set; } = "support.a@company.example;support.b@company.example";

    public string SendLogCC { get; set; } = "support.c@company.example;support.d@company.example";

    /// <summary>
    /// LocalEnv.Load assigns neither this nor the two log recipient lists above, so their initial
    /// values stand unless other code sets them.
    /// </summary>
    public int SendDays { get; set; } = 5;

    public bool IsNewOrderBackground { get; set; }

    public bool IsCheckPassWordStrength { get; set; }

    public int OrderPageSize { get; set; } = 1000;

    public int CloneOrderCount { get; set; } = 30;

    private int cacheDigitLength = 5;

    public string BrokerNameFlag { get; set; } = "TP";

    /// <summary>
    /// Clamped to 0..100: setting -3 stores 0, 250 stores 100, and 7 stores 7. The initial value of
    /// 5 bypasses the setter.
    /// </summary>
    public int CacheDigitLength
    {
        get => cacheDigitLength;
        set
        {
            if (value < 0)
            {
                cacheDigitLength = 0;
            }
            else if (value > 100)
            {
                cacheDigitLength = 100;
            }
            else
            {
                cacheDigitLength = value;
            }
        }
    }

    public bool ShowSentLogBtn { get; set; }

    public bool ShowBridgeRoleSetting { get; set; }

    public bool ShowLookupSetting { get; set; }

    public bool ShowLookupOtherSetting { get; set; }

    public bool ShowAssistantSetting { get; set; }

    /// <summary>
    ///     默认业务台
    /// </summary>
    public string BusinessDesk;

    /// <summary>
    ///     登录服务器的 RSA 公钥（SubjectPublicKeyInfo，Base64），加密登录口令的密钥用
    /// </summary>
    public string LoginPublicKey;
}
