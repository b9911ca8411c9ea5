// 替身：CEDA 登录服务器与消息服务的替身（不是真实服务器）。监听 127.0.0.1，按 stubs/AdaptiveMQ2 的线路格式处理登录、修改密码、请求回显与订阅
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Atf.MQIII;
using com.adaptiveMQ2.message;
using Newtonsoft.Json.Linq;

namespace CedaServer
{
    public class MessageServer
    {
        private class User
        {
            public string Id;
            public string Password;
            public string Name;
            public string Prods;
        }

        private class Session
        {
            public WireConnection Conn;
            public string UserName;
            public string Sid;
            public readonly HashSet<string> Topics = new HashSet<string>();
        }

        private readonly TcpListener listener;
        private readonly Dictionary<string, User> users = new Dictionary<string, User>();
        private readonly List<Session> sessions = new List<Session>();
        private readonly Dictionary<string, Message> latest = new Dictionary<string, Message>();
        private readonly RSA loginKey = RSA.Create();

        /// <param name="port">0 取一个空闲端口</param>
        /// <param name="usersFile">每行：用户名 密码 显示名 产品权限，# 开头为注释</param>
        public MessageServer(int port, string usersFile)
        {
            foreach (var line in File.ReadAllLines(usersFile))
            {
                var f = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 4 && !f[0].StartsWith("#"))
                {
                    users[f[0]] = new User { Id = (users.Count + 1).ToString(), Password = f[1], Name = f[2], Prods = f[3] };
                }
            }
            listener = new TcpListener(IPAddress.Loopback, port);
            loginKey.ImportFromPem(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "login.key")));
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var s = new Session { Conn = new WireConnection(listener.AcceptTcpClient()) };
                        lock (sessions)
                        {
                            sessions.Add(s);
                        }
                        new Thread(() => Serve(s)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            Sessions().ForEach(s => s.Conn.Close());
        }

        /// <summary>向订阅了该主题的连接发布消息（JSON 放在字段 3），并记为该主题的最新消息</summary>
        public void Publish(string topic, string json)
        {
            var msg = new Message { Destination = topic };
            msg.MessageBody.addString(3, json);
            lock (latest)
            {
                latest[topic] = msg;
            }
            foreach (var s in Sessions().Where(s => Has(s, topic)))
            {
                s.Conn.Send(WirePacket.Of("push", msg));
            }
        }

        private List<Session> Sessions()
        {
            lock (sessions)
            {
                return sessions.ToList();
            }
        }

        private static bool Has(Session s, string topic)
        {
            lock (s.Topics)
            {
                return s.Topics.Contains(topic);
            }
        }

        private void Serve(Session s)
        {
            WirePacket p;
            while ((p = s.Conn.Receive()) != null)
            {
                try
                {
                    Handle(s, p);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }
            lock (sessions)
            {
                sessions.Remove(s);
            }
        }

        private void Handle(Session s, WirePacket p)
        {
            switch (p.Op)
            {
                case "login":
                    Login(s, JObject.Parse(p.ToMessage().MessageBody.getString(3)));
                    return;
                case "request":
                    // 原样回显参数（字段 1/3 及打包方式 5、参数类型 4），附时间 7 与成功标志 11
                    var fields = p.Fields.Where(f => f.Key is 1 or 3 or 4 or 5).ToDictionary(f => f.Key, f => f.Value);
                    fields[7] = "s:" + DateTime.Now.ToString("yyyyMMdd HH:mm:ss");
                    fields[11] = "i:1";
                    s.Conn.Send(new WirePacket { Op = "reply", Id = p.Id, Destination = p.Destination, Fields = fields });
                    return;
                case "unsub":
                    lock (s.Topics)
                    {
                        s.Topics.ExceptWith(p.Topics);
                    }
                    break;
                default:
                    lock (s.Topics)
                    {
                        s.Topics.UnionWith(p.Topics);
                    }
                    if (p.Op == "subimage")
                    {
                        foreach (var topic in p.Topics)
                        {
                            Message image;
                            lock (latest)
                            {
                                latest.TryGetValue(topic, out image);
                            }
                            if (image != null)
                            {
                                s.Conn.Send(WirePacket.Of("push", image));
                            }
                        }
                    }
                    break;
            }
            s.Conn.Send(new WirePacket { Op = "reply", Id = p.Id });
        }

        private void Login(Session s, JObject login)
        {
            var p = (JObject)login["parameter"];
            bool encrypted = (string)login["isEncrypt"] == "Y";
            string method = (string)login["method"];
            string userName = (string)p["userName"] ?? "";
            var result = new JObject { ["type"] = method, ["method"] = method };
            User user;
            lock (users)
            {
                users.TryGetValue(userName, out user);
                if (user == null)
                {
                    result["Code"] = "5006";
                }
                else if (method == "updatePassword")
                {
                    result["Code"] = Password(p, encrypted, "old") != user.Password ? "5009" : "0000";
                    if ((string)result["Code"] == "0000")
                    {
                        user.Password = Password(p, encrypted, "new");
                    }
                }
                else
                {
                    // 客户端要求校验密码强度时，弱密码答 5011（客户端转到修改密码）
                    string password = Password(p, encrypted, "");
                    result["Code"] = password != user.Password ? "5007"
                        : (string)p["passWordStrengthIsCheck"] == "Y" && !Regex.IsMatch(password, @"^(?=.*\d)(?=.*[A-Za-z])(?=.*[^A-Za-z\d]).{8,}$") ? "5011" : "0001";
                }
            }
            if ((string)result["Code"] == "0001")
            {
                // 同一账号在其他连接上的会话被挤下线
                foreach (var other in Sessions().Where(o => o != s && o.UserName == userName))
                {
                    other.Conn.Send(WirePacket.Of("push", LoginMessage(new JObject { ["type"] = "logout", ["sid"] = other.Sid })));
                }
                s.UserName = userName;
                s.Sid = Guid.NewGuid().ToString("N");
                result["sid"] = s.Sid;
                result["userId"] = user.Id;
                result["userName"] = userName;
                result["Name"] = user.Name;
                result["prods"] = user.Prods;
                result["ServerTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            }
            s.Conn.Send(WirePacket.Of("push", LoginMessage(result)));
            if ((string)result["Code"] == "0001")
            {
                s.Conn.Send(new WirePacket { Op = "event", Code = 7 });
            }
        }

        private static Message LoginMessage(JObject content)
        {
            var msg = new Message { Destination = MQIIIManager.LOGIN_TOPIC };
            msg.MessageBody.addString(3, content.ToString(Newtonsoft.Json.Formatting.None));
            return msg;
        }

        /// <summary>
        /// 取出密码：prefix 为 ""（登录）、"old" 或 "new"（修改密码）。
        /// 加密时 {prefix}param1 为 AES-CBC 密文，{prefix}param2 为以 login.key 的公钥（RSA-OAEP-SHA256）加密的 32 字节密钥加 16 字节向量，均为 Base64（EncrypterHelper 的方案）
        /// </summary>
        private string Password(JObject p, bool encrypted, string prefix)
        {
            if (!encrypted)
            {
                return (string)p[prefix == "" ? "password" : prefix + "Password"];
            }
            byte[] keyIv = loginKey.Decrypt(Convert.FromBase64String((string)p[prefix + "param2"]), RSAEncryptionPadding.OaepSHA256);
            using (var aes = Aes.Create())
            {
                aes.Key = keyIv[..32];
                return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String((string)p[prefix + "param1"]), keyIv[32..]));
            }
        }
    }
}
