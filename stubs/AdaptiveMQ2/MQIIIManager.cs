// 替身：CEDA 消息客户端库 Atf.MQIII 的替代：默认连接（登录）、请求/应答、按主题订阅，经 Wire.cs 与 stubs/CedaServer 通信
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using com.adaptiveMQ2.client;
using com.adaptiveMQ2.event_c;
using com.adaptiveMQ2.message;

namespace Atf.MQIII
{
    public class MQIIIManager
    {
        public const string LOGIN_TOPIC = "SYS.ATS.LOGIN";
        internal const int SUBSCRIBE_TIMEOUT = 5000;

        private static readonly MQIIIManager instance = new MQIIIManager();
        public static MQIIIManager Instance { get { return instance; } }

        private WireConnection conn;
        private long lastId;
        private readonly ConcurrentDictionary<long, TaskCompletionSource<WirePacket>> pending = new ConcurrentDictionary<long, TaskCompletionSource<WirePacket>>();
        private readonly ConcurrentDictionary<string, MQIIIHandler> handlers = new ConcurrentDictionary<string, MQIIIHandler>();

        public void StartDefaultServer(ClientInfo info, IMessageListener listener)
        {
            StopDefaultServer();
            var c = new WireConnection(new TcpClient(info.Host, info.Port));
            conn = c;
            new Thread(() => Read(c, listener)) { IsBackground = true }.Start();
            c.Send(WirePacket.Of("login", info.LoginMessage));
        }

        private void Read(WireConnection c, IMessageListener listener)
        {
            WirePacket p;
            while ((p = c.Receive()) != null && c == conn)
            {
                if (p.Op == "reply" && pending.TryRemove(p.Id, out var call))
                {
                    call.TrySetResult(p);
                }
                else if (p.Op == "event")
                {
                    (listener as IEventListener)?.onEvent(p.Code);
                }
                else if (p.Op == "push")
                {
                    Message msg = p.ToMessage();
                    if (msg.Destination == LOGIN_TOPIC)
                    {
                        listener.onMessage(msg);
                    }
                    foreach (var handler in handlers.Values)
                    {
                        handler.Dispatch(msg);
                    }
                }
            }
            (listener as IEventListener)?.onEvent(2);
        }

        public void StopDefaultServer()
        {
            conn?.Close();
            conn = null;
        }

        public void Stop()
        {
            StopDefaultServer();
        }

        public bool RequestEnabled(string svrId)
        {
            var c = conn;
            return c != null && c.Connected;
        }

        /// <summary>发送请求，timeout 毫秒内无应答时返回 null</summary>
        public Message RequestMessage(string svrId, Message msg, int timeout)
        {
            return Call(WirePacket.Of("request", msg), timeout)?.ToMessage();
        }

        internal WirePacket Call(WirePacket p, int timeout)
        {
            var c = conn;
            if (c == null)
            {
                return null;
            }
            p.Id = Interlocked.Increment(ref lastId);
            var call = new TaskCompletionSource<WirePacket>(TaskCreationOptions.RunContinuationsAsynchronously);
            pending[p.Id] = call;
            try
            {
                c.Send(p);
                return call.Task.Wait(timeout) ? call.Task.Result : null;
            }
            finally
            {
                pending.TryRemove(p.Id, out _);
            }
        }

        public MQIIIHandler RegisterHandler(string svrId, string guid)
        {
            return handlers.GetOrAdd(svrId + "|" + guid, k => new MQIIIHandler(svrId));
        }

        internal bool Subscribed(string topic)
        {
            return handlers.Values.Any(h => h.Has(topic));
        }
    }

    public class MQIIIHandler
    {
        private readonly string svrId;
        private readonly HashSet<string> topics = new HashSet<string>();

        public event Action<string, string, Message> MQMessage;

        internal MQIIIHandler(string svrId)
        {
            this.svrId = svrId;
        }

        public void SubscribeTopics(string[] topics)
        {
            Subscribe("sub", topics);
        }

        /// <summary>带快照订阅：服务器先发送各主题的最新消息</summary>
        public void subscribe(string[] topics, string svrId, string signalID)
        {
            Subscribe("subimage", topics);
        }

        private void Subscribe(string op, string[] topics)
        {
            lock (this.topics)
            {
                this.topics.UnionWith(topics);
            }
            MQIIIManager.Instance.Call(new WirePacket { Op = op, Topics = topics }, MQIIIManager.SUBSCRIBE_TIMEOUT);
        }

        public void UnsubscribeTopics(string[] topics)
        {
            lock (this.topics)
            {
                this.topics.ExceptWith(topics);
            }
            var unused = topics.Where(t => !MQIIIManager.Instance.Subscribed(t)).ToArray();
            MQIIIManager.Instance.Call(new WirePacket { Op = "unsub", Topics = unused }, MQIIIManager.SUBSCRIBE_TIMEOUT);
        }

        internal bool Has(string topic)
        {
            lock (topics)
            {
                return topics.Contains(topic);
            }
        }

        internal void Dispatch(Message msg)
        {
            if (Has(msg.Destination))
            {
                MQMessage?.Invoke(svrId, msg.Destination, msg);
            }
        }
    }
}
