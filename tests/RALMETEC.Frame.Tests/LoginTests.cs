using System.Net.Sockets;
using Atf.MQIII;
using Ats.Foundation.Message;
using com.adaptiveMQ2.message;
using RALMETEC.Frame.Utils;
using Xunit;

namespace RALMETEC.Frame.Tests
{
    public class LoginTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture fx;

        public LoginTests(ServerFixture fx)
        {
            this.fx = fx;
        }

        [Fact]
        public void LoginSucceedsAndKeepsTheSession()
        {
            LoginResult result = LoginHandler.Instance.Login("trader1", "Trader#2026", false, fx.Info);
            Assert.Equal("0001", result.Code);
            // A successful login copies the session id into LocalEnv.UserInfo.
            Assert.Equal(result.sid, LocalEnv.UserInfo.SessionID);
            Assert.True(LoginHandler.Instance.isLoginSuccess);
            Assert.True(MQIIIManager.Instance.RequestEnabled("any"));
            // The product list comes from the user's entry on the server, which is "BOND" for
            // trader1.
            Assert.Equal("BOND", result.prods);
            // ServerTime must parse with DateTimeEx and fall within a minute of the local clock.
            Assert.InRange(DateTimeEx.GetDatetime(result.ServerTime), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void RememberedPasswordLogsIn()
        {
            // A remembered password is the serialized dictionary from getEncryptDic, passed with
            // the flag set to true, not the plain text.
            string remembered = MsgHelper.Serializer(EncrypterHelper.getEncryptDic("Trader#2026"));
            Assert.Equal("0001", LoginHandler.Instance.Login("trader1", remembered, true, fx.Info).Code);
        }

        [Fact]
        public void FailedLoginsDisconnectWithAMessageForTheirCode()
        {
            LoginResult wrong = LoginHandler.Instance.Login("trader1", "wrong", false, fx.Info);
            Assert.Equal("5007", wrong.Code);
            // A failed login leaves requests disabled, so it drops the connection as well as
            // returning the code.
            Assert.False(MQIIIManager.Instance.RequestEnabled("any"));
            LoginResult unknown = LoginHandler.Instance.Login("nobody", "x", false, fx.Info);
            Assert.False(MQIIIManager.Instance.RequestEnabled("any"));
            Assert.Equal("5006", unknown.Code);
            Assert.Equal("用户不存在", ConstCode.Instance.getMsg(unknown.Code));
            // The message for 5007 must not include the code itself. The message for an unknown
            // code such as 9999 must include it.
            Assert.DoesNotContain(wrong.Code, ConstCode.Instance.getMsg(wrong.Code));
            Assert.Contains("9999", ConstCode.Instance.getMsg("9999"));

            // The strength check is a global switch. The finally block turns it off again so later
            // logins are not rejected as weak.
            LocalEnv.ConfInfo.IsCheckPassWordStrength = true;
            try
            {
                // trader3's password lacks an upper-case letter and a special character, so it is
                // refused with 5011. trader1's stronger password still logs in.
                Assert.Equal("5011", LoginHandler.Instance.Login("trader3", "abc12345", false, fx.Info).Code);
                Assert.Equal("0001", LoginHandler.Instance.Login("trader1", "Trader#2026", false, fx.Info).Code);
            }
            finally
            {
                LocalEnv.ConfInfo.IsCheckPassWordStrength = false;
            }
        }

        [Fact]
        public void UpdatedPasswordIsTheOneThatLogsIn()
        {
            Assert.Equal("5009", LoginHandler.Instance.UpdatePassword("trader2", "wrong", "New#2028x", fx.Info).Code);
            Assert.Equal("0000", LoginHandler.Instance.UpdatePassword("trader2", "Trader#2027", "New#2028x", fx.Info).Code);
            // Only failure is asserted for the old password, not which code it gets.
            Assert.NotEqual("0001", LoginHandler.Instance.Login("trader2", "Trader#2027", false, fx.Info).Code);
            Assert.Equal("0001", LoginHandler.Instance.Login("trader2", "New#2028x", false, fx.Info).Code);
        }

        [Fact]
        public void LoginElsewherePushesLogoutToTheOldSession()
        {
            // A raw WireConnection, which bypasses LoginHandler, plays the session that gets
            // logged in elsewhere.
            var old = new WireConnection(new TcpClient("127.0.0.1", fx.Server.Port));
            var login = new Message();
            login.MessageBody.addString(3, "{\"method\":\"login\",\"parameter\":{\"userName\":\"admin\",\"password\":\"Admin@2026\"}}");
            old.Send(WirePacket.Of("login", login));
            var first = MsgHelper.Deserialize<LoginResult>(old.Receive().ToMessage().MessageBody.getString(3));
            Assert.Equal("0001", first.Code);
            // After the login reply the old connection expects an "event" packet. Reading it here
            // leaves the logout push as the next packet received.
            Assert.Equal("event", old.Receive().Op);

            Assert.Equal("0001", LoginHandler.Instance.Login("admin", "Admin@2026", false, fx.Info).Code);
            Message pushed = old.Receive().ToMessage();
            var logout = MsgHelper.Deserialize<LoginResult>(pushed.MessageBody.getString(3));
            // The logout reaches the old connection on SYS.ATS.LOGIN and names the old session's
            // sid.
            Assert.Equal("SYS.ATS.LOGIN", pushed.Destination);
            Assert.Equal("logout", logout.type);
            Assert.Equal(first.sid, logout.sid);
            old.Close();
        }
    }
}
