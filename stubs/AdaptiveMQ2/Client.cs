// 替身：CEDA 消息客户端库 com.adaptiveMQ2.client / event_c 的替代（连接信息与监听接口）
using com.adaptiveMQ2.message;

namespace com.adaptiveMQ2.client
{
    public class ClientInfo
    {
        public string Host;
        public int Port;
        public string User;
        public string Password;
        public int Protocol;
        public Message LoginMessage;
        public string SID;

        public void setAddress(string host, int port)
        {
            Host = host;
            Port = port;
        }

        public void setUser(string user, string password)
        {
            User = user;
            Password = password;
        }
    }

    public interface IMessageListener
    {
        void onMessage(Message msg);
    }
}

namespace com.adaptiveMQ2.event_c
{
    public abstract class IEventListener
    {
        public abstract void onEvent(int nCode);
    }
}
