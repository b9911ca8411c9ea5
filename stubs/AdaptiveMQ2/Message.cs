// 替身：CEDA 消息客户端库 com.adaptiveMQ2.message 的替代（消息与按位置存放的消息体）
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace com.adaptiveMQ2.message
{
    public class Message
    {
        public const int MAX_GROUP_FIELD_LENGTH = 8192;
        public const int MAX_SEND_LENGTH = 65536;

        public string Destination;
        public string SignalID;
        public MessageBody MessageBody = new MessageBody();
    }

    public class MessageRecord
    {
        public class CField
        {
            public int nPosition;
            public object oField;
        }
    }

    public class MessageBody
    {
        internal readonly SortedDictionary<int, object> fields = new SortedDictionary<int, object>();
        internal int blobPosition = -1;

        public void addString(int nPosition, string value) { fields[nPosition] = value; }
        public void addInt(int nPosition, int value) { fields[nPosition] = value; }
        public void addBytes(int nPosition, byte[] value) { fields[nPosition] = value; }

        public void setBlobField(int nPosition, byte[] value)
        {
            fields[nPosition] = value;
            blobPosition = nPosition;
        }

        public byte[] getBlobField() { return (byte[])fields[blobPosition]; }
        public int haseField(int nPosition) { return fields.ContainsKey(nPosition) ? 1 : 0; }
        public string getString(int nPosition) { return (string)fields[nPosition]; }
        public int getInt(int nPosition) { return (int)fields[nPosition]; }
        public string getGZIPString(int nPosition) { return utils.Utils.ungzipByte((byte[])fields[nPosition]); }

        public IEnumerator Values
        {
            get { return fields.Select(f => new MessageRecord.CField { nPosition = f.Key, oField = f.Value }).GetEnumerator(); }
        }
    }
}
