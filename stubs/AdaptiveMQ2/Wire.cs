// 替身：stubs/ 内部的线路格式（客户端替身与 stubs/CedaServer 之间，TCP 上每行一个 JSON 对象），stubs/ 以外不使用
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using com.adaptiveMQ2.message;
using Newtonsoft.Json;

namespace Atf.MQIII
{
    public class WirePacket
    {
        public string Op; // login, request, reply, push, event, sub, subimage, unsub
        public long Id;
        public int Code;
        public string[] Topics;
        public string Destination;
        public string SignalID;
        public Dictionary<int, string> Fields;

        public static WirePacket Of(string op, Message msg)
        {
            var p = new WirePacket { Op = op, Destination = msg.Destination, SignalID = msg.SignalID, Fields = new Dictionary<int, string>() };
            foreach (var f in msg.MessageBody.fields)
            {
                p.Fields[f.Key] = f.Value switch
                {
                    int i => "i:" + i,
                    byte[] b => (f.Key == msg.MessageBody.blobPosition ? "B:" : "b:") + Convert.ToBase64String(b),
                    _ => "s:" + f.Value
                };
            }
            return p;
        }

        public Message ToMessage()
        {
            var msg = new Message { Destination = Destination, SignalID = SignalID };
            foreach (var f in Fields ?? new Dictionary<int, string>())
            {
                string v = f.Value.Substring(2);
                switch (f.Value[0])
                {
                    case 'i': msg.MessageBody.addInt(f.Key, int.Parse(v)); break;
                    case 'b': msg.MessageBody.addBytes(f.Key, Convert.FromBase64String(v)); break;
                    case 'B': msg.MessageBody.setBlobField(f.Key, Convert.FromBase64String(v)); break;
                    default: msg.MessageBody.addString(f.Key, v); break;
                }
            }
            return msg;
        }
    }

    public class WireConnection
    {
        private readonly TcpClient client;
        private readonly StreamReader reader;
        private readonly StreamWriter writer;

        public WireConnection(TcpClient client)
        {
            this.client = client;
            reader = new StreamReader(client.GetStream(), Encoding.UTF8);
            writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
        }

        public bool Connected { get; private set; } = true;

        public void Send(WirePacket p)
        {
            try
            {
                lock (writer)
                {
                    writer.WriteLine(JsonConvert.SerializeObject(p));
                }
            }
            catch (Exception)
            {
                Close();
            }
        }

        /// <summary>下一个包；连接关闭时为 null</summary>
        public WirePacket Receive()
        {
            try
            {
                string line = reader.ReadLine();
                if (line != null)
                {
                    return JsonConvert.DeserializeObject<WirePacket>(line);
                }
            }
            catch (Exception)
            {
            }
            Close();
            return null;
        }

        public void Close()
        {
            Connected = false;
            client.Close();
        }
    }
}
