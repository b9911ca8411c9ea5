// 替身：Ats.Foundation.Message 的替代（JSON 序列化交给 Newtonsoft.Json，AtsMsg 报文）
using Newtonsoft.Json;

namespace Ats.Foundation.Message
{
    public class MsgHelper
    {
        public static string Serializer(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }

    public class AtsMsgHeader
    {
        public string Code;
        public string Source;
        public string Exception;
        public string SendTime;
    }

    public class AtsMsg<T>
    {
        public AtsMsgHeader Header = new AtsMsgHeader();
        public T Body;
    }

    public class AtsMsgHelper
    {
        public static AtsMsg<T> CreateAtsMessage<T>()
        {
            return new AtsMsg<T>();
        }
    }
}
