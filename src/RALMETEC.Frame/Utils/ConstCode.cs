/*
 * Translates login server return codes into user-facing messages through one shared instance.
 */
namespace RALMETEC.Frame.Utils;

/// <summary>
///     登录服务器返回码的提示信息
/// </summary>
public class ConstCode
{
    public static ConstCode Instance { get; } = new();

    private readonly Dictionary<string, string> msgs = new()
    {
        { "5005", "用户名不能为空" },
        { "5006", "用户不存在" },
        { "5007", "密码错误" },
        { "5008", "没有产品权限" },
        { "5009", "原密码错误" },
        { "5011", "密码过于简单，请重新设定" }
    };

    public string getMsg(string code)
    {
        // A null code is looked up as an empty key. Unknown codes, such as "5010", fall back to
        // the generic failure text with the code appended.
        return msgs.TryGetValue(code ?? "", out var msg) ? msg : string.Format("登录失败，错误码：{0}", code);
    }
}
