/*
 * Runs the client side of login and password change over an MQ connection. The single shared
 * instance builds a serialized request and starts the default MQIIIManager server with that
 * request as its login message. It then blocks, polling a concurrent cache until its own onMessage
 * callback stores the reply. Replies on the SYS.ATS.LOGIN topic are sorted by type into the login
 * or updatePassword cache slot. A logout that matches the current session instead triggers a
 * forced logout, which stops messaging, shows a dialog and may shut the application down. The info
 * field is shared between the request methods and the callback, which stamps the session ID onto
 * it.
 */
using Atf.MQIII;
using Ats.Foundation.Message;
using com.adaptiveMQ2.client;
using com.adaptiveMQ2.event_c;
using com.adaptiveMQ2.message;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

namespace RALMETEC.Frame.Utils {
    /// <summary>
    /// Implements both listener interfaces so the messaging library can deliver connection events
    /// to onEvent and messages to onMessage on this same object, which StartDefaultServer is
    /// handed.
    /// </summary>
    public class LoginHandler : IEventListener, IMessageListener {

        /// <summary>
        /// Created when the type initializes; with the private constructor it is the only instance,
        /// so every caller shares the cache, info and isLoginSuccess.
        /// </summary>
        private static LoginHandler loginHandler = new LoginHandler();

        public static LoginHandler Instance { get { return loginHandler; } }

        /// <summary>
        /// Set to true only after a reply with code 0001; nothing here sets it back to false, so a
        /// later failed login leaves it true.
        /// </summary>
        public bool isLoginSuccess = false;

        /// <summary>
        /// Hands replies from the messaging callback thread to the thread blocked in Login or
        /// UpdatePassword. Keys are login and updatePassword, one slot each, so only one waiting
        /// request per kind is tracked; both threads touch it, hence the concurrent dictionary.
        /// </summary>
        private IDictionary<String, Object> msgCache = new System.Collections.Concurrent.ConcurrentDictionary<string, object>();

        /// <summary>
        /// Connection settings of the latest request; replaced by each Login or UpdatePassword call
        /// and given the session ID by Login and by onMessage.
        /// </summary>
        private ClientInfo info;

        private LoginHandler() {

        }

        /// <summary>
        /// Returns the server reply, or null when none arrives within about 30 seconds or starting
        /// the server throws. When isEncrypt is true, password must already hold a serialized
        /// dictionary of encrypted fields; otherwise it is the plain password handed to
        /// EncrypterHelper. The calling thread is blocked while waiting.
        /// </summary>
        public LoginResult Login(string username, string password,bool isEncrypt, ServerInfo serverInf) {
            Message lMsg = new Message();
            lMsg.MessageBody = new MessageBody();

            Dictionary<String, Object> loginDic = new Dictionary<String, Object>();
            loginDic.Add("method", "login");
            Dictionary<String, Object> parameterDic = new Dictionary<String, Object>();
            parameterDic.Add("userName", username);
            if (!string.IsNullOrWhiteSpace(LocalEnv.ConfInfo.BusinessDesk))
            {
                parameterDic.Add("source", LocalEnv.ConfInfo.BusinessDesk);
            }
            // The strength-check flag is only added when configured; otherwise the key is left out
            // entirely rather than sent with another value.
            if(LocalEnv.ConfInfo.IsCheckPassWordStrength)
            {
                parameterDic.Add("passWordStrengthIsCheck", "Y");
            }
            Dictionary<string, object> encryptDic = null;
            if (isEncrypt)
            {
                encryptDic = MsgHelper.Deserialize<Dictionary<string, object>>(password);
            }
            else
            {
                encryptDic = EncrypterHelper.getEncryptDic(password);
            }

            // Only a dictionary of exactly two entries counts as encrypted credentials; null or
            // any other count falls back to sending the password as given. Encrypted entries
            // replace any same-named parameter already present, such as userName, because Add
            // throws on a duplicate key.
            if (encryptDic != null && encryptDic.Count == 2)
            {
                loginDic.Add("isEncrypt", "Y");
                foreach (string str in encryptDic.Keys)
                {
                    if (parameterDic.ContainsKey(str))
                    {
                        parameterDic.Remove(str);
                    }
                    parameterDic.Add(str, encryptDic[str]);
                }
            }
            else
            {
                parameterDic.Add("password", password);
            }
            loginDic.Add("parameter", parameterDic);


            // Each environment string carries its own label and leading comma; ip and mac are
            // comma-joined lists of every address, ipv4 is only the first IPv4 address, and
            // macAddr uses hyphen separators.
            string netFramework = string.Format("FrameWork版本号:{0}", Environment.Version);
            string os = string.Format(",操作系统版本号:{0},{1}", MachineHelper.GetOperatingSystem(), MachineHelper.GetSystemType());
            string ip = string.Format(",IP:{0}", MachineHelper.GetIP());
            string mac = string.Format(",MAC:{0}",MachineHelper.GetMAC());
            string ipv4 = string.Format(",IP:{0}", MachineHelper.GetIpV4());
            string macAddr = string.Format(",MAC:{0}", MachineHelper.GetMacByNetworkInterface());

            Dictionary<string, object> clientEnv = new Dictionary<string, object>();
            clientEnv.Add("netFramework", netFramework);
            clientEnv.Add("OS", os);
            clientEnv.Add("MAC", mac);
            clientEnv.Add("IP", ip);
            clientEnv.Add("MACAddr", macAddr);
            clientEnv.Add("IPv4", ipv4);
            loginDic.Add("clientEvn", clientEnv);

            string loginMsg = MsgHelper.Serializer(loginDic);
            LogHelper.Info("login msg, user:{0}", username);
            // The serialized request goes into body field 3, the same field onMessage reads
            // replies from.
            lMsg.MessageBody.addString(3, loginMsg);

            info = new ClientInfo();

            // int.Parse throws on a non-numeric port before any connection starts; that exception
            // is outside the try below and reaches the caller.
            info.setAddress(serverInf.Host, int.Parse(serverInf.Port));
            // The connection itself carries a masked password; the real credentials travel only
            // inside the login message.
            info.setUser(username, "******");
            // Defaults to 3, the value HTTP maps to, so an unrecognized or null Protocal connects
            // like HTTP. Each name is accepted bare or with the PROTOCOL_ prefix, e.g. TCPS or
            // PROTOCOL_TCPS both give 2.
            info.Protocol = 3;
            if (serverInf.Protocal == "TCP" || serverInf.Protocal == "PROTOCOL_TCP") {
                info.Protocol = 1;
            } else if (serverInf.Protocal == "TCPS" || serverInf.Protocal == "PROTOCOL_TCPS") {
                info.Protocol = 2;
            } else if (serverInf.Protocal == "HTTP" || serverInf.Protocal == "PROTOCOL_HTTP") {
                info.Protocol = 3;
            } else if (serverInf.Protocal == "HTTPS" || serverInf.Protocal == "PROTOCOL_HTTPS") {
                info.Protocol = 4;
            }
            info.LoginMessage = lMsg;

            LoginResult result = null;
            try {
                //丢弃上次超时后才到的结果
                msgCache.Remove("login");
                //启动消息服务端
                MQIIIManager.Instance.StartDefaultServer(info,this);
                // Polls every 100 ms for at most 300 rounds, about 30 seconds; onMessage fills the
                // login slot from the messaging thread, which ends the loop early.
                int sum = 0;
                while (!msgCache.ContainsKey("login") && sum < 300) {
                    sum++;
                    Thread.Sleep(100);
                }
                if (msgCache.ContainsKey("login")) {
                    result = (LoginResult)msgCache["login"];
                }
            } catch (Exception e) {
                LogHelper.Error("LoginHandler login failed", e);
            } finally {
                // Cleared in every outcome, including an exception, so the reply does not stay in
                // the shared cache after this call returns.
                msgCache.Remove("login");
            }

            //登录失败停止服务
            if(result == null || !"0001".Equals(result.Code))
            {
                // No reply, an exception or any code other than 0001 stops the default server
                // started above.
                MQIIIManager.Instance.StopDefaultServer();
            }
            else if ("0001".Equals(result.Code))
            {
                isLoginSuccess = true;
                // Also records the session ID on the connection info; onMessage has already done
                // the same and set LocalEnv.UserInfo.SessionID.
                info.SID = result.sid;
            }
            LogHelper.Info(string.Format("Login Result:{0}", result != null ? result.Code : "null"));
            return result;
        }

        /// <summary>
        /// 更新密码
        /// </summary>
        /// <param name="username">账户名</param>
        /// <param name="oldPassword">原密码</param>
        /// <param name="newPassword">新密码</param>
        /// <param name="serverInf"></param>
        /// <returns></returns>
        public LoginResult UpdatePassword(string username, string oldPassword, string newPassword,  ServerInfo serverInf)
        {
            // Follows the same build, wait and stop sequence as Login, but with method
            // updatePassword and its own cache slot, filled by onMessage when the reply type is
            // updatePassword.
            Message lMsg = new Message();
            lMsg.MessageBody = new MessageBody();

            Dictionary<String, Object> loginDic = new Dictionary<String, Object>();
            loginDic.Add("method", "updatePassword");
            Dictionary<String, Object> parameterDic = new Dictionary<String, Object>();
            parameterDic.Add("userName", username);
            // This overload takes both passwords; only a result of exactly four entries is used,
            // otherwise both passwords are sent as given under oldPassword and newPassword.
            Dictionary<string, object> encryptDic = EncrypterHelper.GetEncryptDic(oldPassword, newPassword);
            if (encryptDic != null && encryptDic.Count == 4)
            {
                loginDic.Add("isEncrypt", "Y");
                foreach (string str in encryptDic.Keys)
                {
                    if (parameterDic.ContainsKey(str))
                    {
                        parameterDic.Remove(str);
                    }
                    parameterDic.Add(str, encryptDic[str]);
                }
            }
            else
            {
                parameterDic.Add("oldPassword", oldPassword);
                parameterDic.Add("newPassword", newPassword);
            }
            loginDic.Add("parameter", parameterDic);
            string netFramework = string.Format("FrameWork版本号:{0}", Environment.Version);
            string os = string.Format(",操作系统版本号:{0},{1}", MachineHelper.GetOperatingSystem(), MachineHelper.GetSystemType());
            string ip = string.Format(",IP:{0}", MachineHelper.GetIP());
            string mac = string.Format(",MAC:{0}", MachineHelper.GetMAC());
            string ipv4 = string.Format(",IP:{0}", MachineHelper.GetIpV4());
            string macAddr = string.Format(",MAC:{0}", MachineHelper.GetMacByNetworkInterface());

            Dictionary<string, object> clientEnv = new Dictionary<string, object>();
            clientEnv.Add("netFramework", netFramework);
            clientEnv.Add("OS", os);
            clientEnv.Add("MAC", mac);
            clientEnv.Add("IP", ip);
            clientEnv.Add("MACAddr", macAddr);
            clientEnv.Add("IPv4", ipv4);
            loginDic.Add("clientEvn", clientEnv);

            string loginMsg = MsgHelper.Serializer(loginDic);
            LogHelper.Info("updatePassword msg, user:{0}", username);
            lMsg.MessageBody.addString(3, loginMsg);

            // Replaces the shared info, so a password change made after login overwrites the
            // connection settings Login stored.
            info = new ClientInfo();

            info.setAddress(serverInf.Host, int.Parse(serverInf.Port));
            info.setUser(username, "******");
            info.Protocol = 3;
            if (serverInf.Protocal == "TCP" || serverInf.Protocal == "PROTOCOL_TCP")
            {
                info.Protocol = 1;
            }
            else if (serverInf.Protocal == "TCPS" || serverInf.Protocal == "PROTOCOL_TCPS")
            {
                info.Protocol = 2;
            }
            else if (serverInf.Protocal == "HTTP" || serverInf.Protocal == "PROTOCOL_HTTP")
            {
                info.Protocol = 3;
            }
            else if (serverInf.Protocal == "HTTPS" || serverInf.Protocal == "PROTOCOL_HTTPS")
            {
                info.Protocol = 4;
            }
            info.LoginMessage = lMsg;

            LoginResult result = null;
            try
            {
                //丢弃上次超时后才到的结果
                msgCache.Remove("updatePassword");
                //启动消息服务端
                MQIIIManager.Instance.StartDefaultServer(info, this);
                // Same 30 second polling as Login, against the updatePassword slot.
                int sum = 0;
                while (!msgCache.ContainsKey("updatePassword") && sum < 300)
                {
                    sum++;
                    Thread.Sleep(100);
                }
                if (msgCache.ContainsKey("updatePassword"))
                {
                    result = (LoginResult)msgCache["updatePassword"];
                }
            }
            catch (Exception e)
            {
                LogHelper.Error("LoginHandler login failed", e);
            }
            finally
            {
                msgCache.Remove("updatePassword");
            }

            //登录失败停止服务
            if (result == null || !"0000".Equals(result.Code))
            {
                // Success here is code 0000, not the 0001 Login tests for; any other code or no
                // reply stops the default server.
                MQIIIManager.Instance.StopDefaultServer();
            }
            LogHelper.Info(string.Format("updatePassword Result:{0}", result != null ? result.Code : "null"));
            return result;
        }

        /// <summary>
        /// Serializes the two values under the keys userName and password with the same serializer
        /// the requests use; nothing is sent.
        /// </summary>
        public string getLoginInfo(string username, string password)
        {
            Dictionary<String, String> logininfo = new Dictionary<String, String>() {
            { "userName",username},
            { "password", password}
        };
            return MsgHelper.Serializer(logininfo);
        }

        /// <summary>
        /// Queues the forced logout on the thread pool so onMessage returns to the messaging
        /// library at once instead of waiting while the dialog is open.
        /// </summary>
        public void Logout2(string msg) {
            ThreadPool.QueueUserWorkItem(o => {
                Logout(msg);
            });
        }

        //退出软件
        private void Logout(string msg) {
            // Invoke runs the whole sequence on the UI thread, which WPF requires for creating and
            // showing windows; the pool thread from Logout2 waits until the dialog closes.
            Application.Current.Dispatcher.Invoke(() => {
                LogHelper.Warn(msg);
                // Messaging stops before the dialog appears, so no further replies arrive whatever
                // the user chooses.
                MQIIIManager.Instance.Stop();
                LogHelper.Info("CEDA stoped");
                Frame.UI.MessageBoxGUI sys = new Frame.UI.MessageBoxGUI();
                sys.tbMsg.Text = msg;
                // WPF makes the first window created the MainWindow when none is set, and a window
                // cannot own itself, hence the check. Setting Owner can still throw, for instance
                // when the main window was never shown, and that is only logged.
                if (sys != Application.Current.MainWindow) {
                    try {
                        sys.Owner = Application.Current.MainWindow;
                    } catch (Exception e) {
                        LogHelper.Warn(e);
                    }
                }
                sys.Topmost = true;
                sys.ShowDialog();
                // Only a confirmed dialog exits; otherwise the application keeps running with
                // messaging stopped.
                if (sys.IsOk) {
                    AppExit();
                }
            });
        }

        /// <summary>
        /// Marshals Shutdown onto the UI thread so it can be called from any thread; when already
        /// on the UI thread, Invoke runs the delegate directly.
        /// </summary>
        public void AppExit() {
            Application.Current.Dispatcher.Invoke(() => {
                Application.Current.Shutdown();
            });
        }

        /// <summary>
        /// Handles only the SYS.ATS.LOGIN topic and sorts replies by type. A logout for the current
        /// session forces logout, while one with another sid is ignored. An updatePassword reply
        /// fills that cache slot, and any other type is taken as a login reply that sets the
        /// session ID and fills the login slot.
        /// </summary>
        public void onMessage(Message msg) {
            String topic = msg.Destination;
            if (topic.Equals("SYS.ATS.LOGIN")) {
                try {
                    String content = msg.MessageBody.getString(3);
                    LogHelper.Info("LoginHandler onMessage, topic:{0}, msg:{1}", topic, content);
                    LoginResult result = MsgHelper.Deserialize<LoginResult>(content);
                    if ("logout".Equals(result.type)) {
                        if (LocalEnv.UserInfo.SessionID.Equals(result.sid)) {//强制退出
                            Logout2("账号已在其他地方登录，请重新登录！");
                        }
                    }else if ("updatePassword".Equals(result.type))
                    {
                        msgCache["updatePassword"] = result;
                    }
                    else {
                        LocalEnv.UserInfo.SessionID = result.sid;
                        if (info != null) {
                            info.SID = result.sid;
                        }
                        msgCache["login"] = result;
                    }
                } catch (Exception e) {
                    // Any error while reading or dispatching is logged and swallowed, so it does
                    // not propagate into the messaging library; a waiting Login then simply times
                    // out.
                    LogHelper.Error(e.Message, e);
                }
            }
        }

        /// <summary>
        /// Only logs; codes 2 and 7 are the ones the log texts name, and every other code is
        /// ignored.
        /// </summary>
        public override void onEvent(int nCode) {
            switch (nCode) {
                case 2: {
                    LogHelper.Info("Login: CONNECTION_CLOSED");
                }
                break;
                case 7: {
                    LogHelper.Info("Login: CONNECTION_LOGIN_SUCCESS");
                }
                break;
            }
        }
    }

    /// <summary>
    /// Reply shape deserialized from the SYS.ATS.LOGIN body; type picks the branch in onMessage,
    /// sid is the session ID and Code the status that Login and UpdatePassword test.
    /// </summary>
    public class LoginResult {
        public String sid;
        public String Code;
        public String Msg;
        public String ConnectPermissions;
        public String BonDPermissions;
        public String companyId;
        public String companyName;
        public String userId;
        public String userName;
        public String Name;
        public String method;
        public String type;
        public long ServerTime;
        public String accountTermIds;
        public String prods;
    }

    public class Passwordmodel
    {
        public String param1;
        public String param2;
    }
    public class LoginVerificationHelper
    {
        public class PasswordStrength
        {
            public const int MEDIUM = 0;
        }

        /// <summary>
        /// Returns 1 for a null or blank password, 2 when a rule fails, and PasswordStrength.MEDIUM
        /// (0) when all pass. After trimming, a password passes only with at least 8 characters, at
        /// least one digit, one ASCII letter and one other character, and every other character
        /// must be in specialChars.
        /// </summary>
        public static int CheckPasswordStrength(string password)
        {
            if (string.IsNullOrWhiteSpace(password))
            {
                return 1;
            }
            password = password.Trim();
            if (password.Length < 8)
            {
                return 2;
            }

            var length = password.Length;

            // Strips every digit; if nothing was removed there was no digit, and if one character
            // or none remains there is no room for both a letter and a special character. Example:
            // abc123!@ becomes abc!@, length 5 of 8.
            var notNumNotAlphabetStr = System.Text.RegularExpressions.Regex.Replace(password, @"\d", "");

            var notNumNotAlphabetStrLength = notNumNotAlphabetStr.Length;

            if (notNumNotAlphabetStrLength >= length || notNumNotAlphabetStrLength <= 1)
            {
                return 2;
            }

            password = notNumNotAlphabetStr;
            length = notNumNotAlphabetStrLength;

            // Strips ASCII letters from the digit-free string; what remains must be non-empty and
            // shorter than before, proving at least one letter and one other character. abc!@
            // becomes !@.
            notNumNotAlphabetStr = System.Text.RegularExpressions.Regex.Replace(notNumNotAlphabetStr, @"[a-zA-Z]", "");
            notNumNotAlphabetStrLength = notNumNotAlphabetStr.Length;

            if (notNumNotAlphabetStrLength >= length || notNumNotAlphabetStrLength <= 0)
            {
                return 2;
            }

            HashSet<char> specialChars = new HashSet<char>() { '~', '!', '@', '#', '$', '%', '^', '&', '*', '(', ')', '_', '\\', '/', ')', '>', '<', '?', '|', '.', ',', '`' };

            // Every leftover character must be in the set; abc1234- fails here on the hyphen,
            // while !@ passes and the method returns 0.
            foreach (var notNumNotAlphabetChar in notNumNotAlphabetStr)
            {
                if (!specialChars.Contains(notNumNotAlphabetChar))
                {
                    return 2;
                }
            }
            return PasswordStrength.MEDIUM;
        }
    }
}
