/*
 * Holds the logged-in user's identity and session data, and answers whether an id or a name refers
 * to this user.
 */
namespace RALMETEC.Frame.Utils;

public class UserInfo
{
    private string userIdKey = string.Empty;
    public string prods;
    public string UserId;
    private string userName;
    public string Termids;
    public string FullName;
    public string Password;
    public string SessionID;
    public ServerInfo ServerInfo;

    public string UserName
    {
        get => userName;
        set => userName = value;
    }

    public bool IsMyself(string userid)
    {
        return UserId.Equals(userid);
    }

    public bool IsMySelfByName(string name)
    {
        return FullName.Equals(name);
    }

    /// <summary>
    /// Matches whole ids in a comma list by wrapping both sides in commas: UserId "12" matches
    /// "3,12,45" but not "123". The wrapped key is cached on first use, so later UserId changes are
    /// ignored.
    /// </summary>
    public bool IsContainsUserId(string userIds)
    {
        if (string.IsNullOrEmpty(userIds))
        {
            return false;
        }

        if (string.IsNullOrEmpty(userIdKey))
        {
            userIdKey = string.Format(",{0},", UserId);
        }

        if (string.Format(",{0},", userIds).Contains(userIdKey))
        {
            return true;
        }

        return false;
    }
}
