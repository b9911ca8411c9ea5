/*
 * Wraps the MQIIIManager message service for two uses: topic subscriptions whose pushed messages
 * become events, and synchronous request/reply calls. Subscribing registers a handler keyed by
 * this instance's guid and hooks handler_MQMessage at most once per handler, so pushed messages
 * flow through ProcessMessage, the overridable CEDAToAtsMsg and onData to OnCEDAData listeners.
 * The base CEDAToAtsMsg returns null, so no event is raised unless a subclass overrides it.
 * RequestMessage packs parameters into numbered body fields, sends them, unpacks the reply into a
 * typed AtsMsg and reports outcomes mainly through Header.Code.
 */
using Atf.MQIII;
using Ats.Foundation;
using Ats.Foundation.Message;
using com.adaptiveMQ2.message;
using com.adaptiveMQ2.utils;
using log4net;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

namespace RALMETEC.Frame.Utils
{
    public class BaseCEDAServer
    {
        CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Default timeout used by the two shorter RequestMessage overloads; it is passed unchanged
        /// to MQIIIManager.RequestMessage.
        /// </summary>
        int timeOut = 120000;

        /// <summary>
        /// Fixed per instance, so every RegisterHandler call from this object, in subscribe and
        /// unsubscribe alike, uses the same key.
        /// </summary>
        private string guid = Guid.NewGuid().ToString();
        /// <summary>
        /// Handlers that already have handler_MQMessage attached; without this check, a handler
        /// returned again would get a second subscription and deliver each message twice.
        /// </summary>
        private ArrayList al = ArrayList.Synchronized(new ArrayList());
        private ConcurrentDictionary<string, BlockingCollection<com.adaptiveMQ2.message.Message>> messageQueue = new ConcurrentDictionary<string, BlockingCollection<com.adaptiveMQ2.message.Message>>();
        BlockingCollection<string> topics = new BlockingCollection<string>();
        public BaseCEDAServer()
        {

        }

        public int TimeOut { get => timeOut; set => timeOut = value; }
        /// <summary>
        /// Receives the Body of the converted message, not the whole AtsMsg.
        /// </summary>
        public event Action<object> OnCEDAData;
        protected void onData(object o)
        {
            // Nothing is raised when there are no listeners or the converted body is null.
            if (OnCEDAData != null && o != null)
            {
                OnCEDAData(o);
            }

        }

        public void ProcessMessage(com.adaptiveMQ2.message.Message msg)
        {
            // Failures in conversion or in listeners are logged and swallowed, so they do not
            // propagate back into the handler's delivery callback.
            try
            {
                var amsg = CEDAToAtsMsg(msg);
                if (amsg != null)
                {
                    onData(amsg.Body);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
        public void SubScribe(string svrId, string[] topics)
        {
            // A null topic array does nothing, not even handler registration.
            if (topics != null)
            {
                try
                {
                    LogHelper.Debug(string.Format("Type:{2},RegisterHandler:[svrId:{0},guid:{1}]", svrId, guid, GetType()));
                    var handler = MQIIIManager.Instance.RegisterHandler(svrId, guid);
                    bool isRegistered = false;
                    foreach (var item in al)
                    {
                        // Compares by reference, since the list holds plain objects.
                        if (item == handler)
                        {
                            isRegistered = true;
                        }
                    }
                    if (!isRegistered && handler != null)
                    {
                        al.Add(handler);
                        handler.MQMessage += handler_MQMessage;
                    }
                    if (handler != null)
                    {
                        // Topics are subscribed on every call, even when the handler was already
                        // hooked.
                        handler.SubscribeTopics(topics);
                    }
                }
                catch (Exception e)
                {
                    foreach (string topic in topics)
                    {
                        LogHelper.Debug(e.ToString() + "调用接口报错：" + string.Format("UnSubScribe:{0},{1}", svrId, topic));
                    }
                }
            }
        }
        void handler_MQMessage(string appName, string topic, com.adaptiveMQ2.message.Message msg)
        {
            ProcessMessage(msg);
        }
        public void UnSubScribe(string svrId, string[] topics)
        {
            if (topics != null)
            {
                try
                {
                    // Fetches the same handler that SubScribe registered; it stays in al with its
                    // event attached, so a later SubScribe reuses it without hooking it again.
                    var handler = MQIIIManager.Instance.RegisterHandler(svrId, guid);
                    if (handler != null)
                    {
                        handler.UnsubscribeTopics(topics);
                        foreach (string topic in topics)
                        {
                            LogHelper.Info(string.Format("UnSubScribe:{0},{1}", svrId, topic));
                        }
                    }
                }
                catch (Exception ex)
                {
                    foreach (string topic in topics)
                    {
                        LogHelper.Debug(ex.ToString() + "调用接口报错：" + string.Format("UnSubScribe:{0},{1}", svrId, topic));
                    }
                }
            }
        }
        /// <summary>
        /// Same registration as SubScribe, but subscribes through handler.subscribe with the
        /// service id and signalID, and has no try/catch, so exceptions reach the caller.
        /// </summary>
        public void SubScribeWithImage(string[] topics, string svrId, string signalID)
        {
            if (topics != null)
            {
                LogHelper.Debug(string.Format("Type:{2},RegisterHandler:[svrId:{0},guid:{1}]", svrId, guid, GetType()));
                var handler = MQIIIManager.Instance.RegisterHandler(svrId, guid);
                bool isRegistered = false;
                foreach (var item in al)
                {
                    if (item == handler)
                    {
                        isRegistered = true;
                    }
                }
                if (!isRegistered && handler != null)
                {
                    al.Add(handler);
                    handler.MQMessage += handler_MQMessage;
                }
                if (handler != null)
                {
                    handler.subscribe(topics, svrId, signalID);
                    foreach (string topic in topics)
                    {
                        LogHelper.Info(string.Format("SubScribe:{0},{1}", svrId, topic));
                    }
                }
            }
        }
        /// <summary>
        /// Subclasses override this to map a raw pushed message to an AtsMsg; returning null drops
        /// the message silently.
        /// </summary>
        public virtual AtsMsg<object> CEDAToAtsMsg(com.adaptiveMQ2.message.Message msg)
        {
            return null;
        }

        protected void doMsg(com.adaptiveMQ2.message.Message msg)
        {
            LogHelper.Debug(msg.Destination);
            com.adaptiveMQ2.message.MessageBody msgBody = msg.MessageBody;
            try
            {
                IEnumerator enumerator = msgBody.Values;
                while (enumerator.MoveNext())
                {
                    // If a value is not a CField, field is null and the next line throws; the
                    // catch logs it and the rest of the fields are skipped.
                    MessageRecord.CField field = enumerator.Current as MessageRecord.CField;

                    LogHelper.Debug(System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "rec:[" + field.nPosition + "]" + field.oField);
                }
            }
            catch (Exception e1)
            {
                LogHelper.Error(e1);
            }
        }

        protected AtsMsg<T> RequestMessage<T>(string svrId, string topic,string paras, string parasType)
        {
            // Leaves fixType empty, which omits body field 12, and uses the instance TimeOut.
            return RequestMessage<T>(svrId, topic, paras, parasType, "", timeOut);
        }
        protected AtsMsg<T> RequestMessage<T>(string svrId, string topic, string paras, string parasType,int timeout)
        {
            return RequestMessage<T>(svrId, topic, paras, parasType, "", timeout);
        }
        /// <summary>
        /// Topics whose result text is not written to the Result log line; matching is exact and
        /// only against the topic argument.
        /// </summary>
        static readonly HashSet<string> noLogBodyApi = new HashSet<string>() {
            "orderQuery",
            "goodsQuery",
            "ralmetec.base.search",
            "CRMSvr",
            "queryHistoryOrder",
            "ralmetec.base.fundobjectives",
            "queryOtherBridgeOrderHandler",
        };
        /// <summary>
        /// Outcome codes set here: 0000 unchanged on success, 0005 no reply, 0006 exception, 0007
        /// requests not enabled for svrId, 0008 reply carried field 9, or the reply's field 10 when
        /// field 11 is not 1.
        /// </summary>
        protected AtsMsg<T> RequestMessage<T>(string svrId, string topic, string paras, string parasType,string fixType,int timeout)
        {
            LogHelper.Info(string.Format("Request:{0},{1},{2}", svrId, topic, paras));
            AtsMsg<T> atsMsgR = AtsMsgHelper.CreateAtsMessage<T>();
            atsMsgR.Header.Code = "0000";
            atsMsgR.Header.Source = svrId;
            string jsonStr = "";
            try
            {
                if (MQIIIManager.Instance.RequestEnabled(svrId))
                {
                    com.adaptiveMQ2.message.Message msg = new com.adaptiveMQ2.message.Message();
                    // Every request carries the current user's session id as its SignalID.
                    msg.SignalID = LocalEnv.UserInfo.SessionID;
                    msg.Destination = topic;
                    MessageBody body = msg.MessageBody;
                    // Field 4 carries the parameter type; the reply may override it in its own
                    // field 4.
                    body.addString(4, parasType);
                    // Field 5 records the packing mode: 0 plain string in field 3, 1 gzip bytes in
                    // field 3, 3 gzip bytes in blob field 1. A short paras takes mode 0; a null
                    // paras throws here and ends up as 0006.
                    if (paras.Length >= com.adaptiveMQ2.message.Message.MAX_GROUP_FIELD_LENGTH)//超过最大长度则压缩
                    {
                        byte[] byteGzip = com.adaptiveMQ2.utils.Utils.gzipStr(paras);
                        if (byteGzip.Length >= com.adaptiveMQ2.message.Message.MAX_SEND_LENGTH)//压缩后仍然超过长度则分片
                        {
                            body.addInt(5, 3);
                            body.setBlobField(1, byteGzip);
                        }
                        else
                        {
                            body.addInt(5, 1);
                            body.addBytes(3, byteGzip);
                        }
                    }
                    else
                    {
                        body.addInt(5, 0);
                        body.addString(3, paras);
                    }

                    // Field 7 stamps the local send time.
                    body.addString(7, System.DateTime.Now.ToString("yyyyMMdd HH:mm:ss"));
                    if (!string.IsNullOrEmpty(fixType))
                    {
                        body.addString(12, fixType);
                    }
                    var sMsg = MQIIIManager.Instance.RequestMessage(svrId, msg, timeout);
                    if (sMsg!=null)
                    {
                        // Any field 9 in the reply returns at once with 0008, before the Result
                        // log line and without reading a body.
                        if (sMsg.MessageBody.haseField(9) != 0)
                        {
                            atsMsgR.Header.Code = "0008";
                            atsMsgR.Header.Source = svrId;
                            LogHelper.Error(atsMsgR.Header.Code);
                            return atsMsgR;

                        }
                        int iPack = 0;
                        string iParaTyp = parasType;
                        // The type taken from the reply decides below whether the text is
                        // deserialized.
                        if (sMsg.MessageBody.haseField(4) != 0)
                        {
                            iParaTyp = sMsg.MessageBody.getString(4);
                        }
                        if (sMsg.MessageBody.haseField(5) != 0)
                        {
                            iPack = sMsg.MessageBody.getInt(5);
                        }
                        // Mirrors the request packing modes; an absent field 5 leaves iPack at 0,
                        // so field 3 is read as a plain string. Mode 3 without field 1 leaves
                        // jsonStr empty.
                        if(iPack == 1)
                        {
                            jsonStr = sMsg.MessageBody.getGZIPString(3);
                        }
                        else if (iPack == 3)
                        {
                            if (sMsg.MessageBody.haseField(1) != 0)
                            {
                                jsonStr = com.adaptiveMQ2.utils.Utils.ungzipByte(sMsg.MessageBody.getBlobField());
                            }
                        }
                        else
                        {
                            jsonStr = sMsg.MessageBody.getString(3);
                        }
                        if (sMsg.MessageBody.haseField(11) != 0)
                        {
                            // Field 11 acts as a status flag where only 1 means success. For
                            // example, 11 = 0 with field 10 present sets the code from field 10;
                            // without field 10 the code stays 0000, and in both cases the decoded
                            // text goes to Header.Exception.
                            if (!sMsg.MessageBody.getInt(11).Equals(1))
                            {
                                if (sMsg.MessageBody.haseField(10) != 0)
                                {
                                    atsMsgR.Header.Code = sMsg.MessageBody.getString(10);
                                }
                                atsMsgR.Header.Exception = jsonStr;
                            }
                        }
                        if (!string.IsNullOrEmpty(jsonStr))
                        {
                            // Only JSON and JSONLIST payloads fill Body, and this happens even
                            // after a failing status above; other types leave Body at its default.
                            if (iParaTyp == "JSON" || iParaTyp == "JSONLIST")
                            {
                                atsMsgR.Body = MsgHelper.Deserialize<T>(jsonStr);
                            }
                        }
                        if (sMsg.MessageBody.haseField(7) != 0)
                        {
                            atsMsgR.Header.SendTime = sMsg.MessageBody.getString(7);
                        }
                    }
                    else
                    {
                        // Source is reassigned, but it already holds svrId from the start.
                        atsMsgR.Header.Code = "0005";
                        atsMsgR.Header.Source = svrId;
                    }
                }
                else
                {
                    atsMsgR.Header.Code = "0007";
                    atsMsgR.Header.Source = svrId;
                    LogHelper.Error(atsMsgR.Header.Code);
                }

            }
            catch (Exception ex)
            {
                // Header.Source keeps the svrId assigned before the try.
                atsMsgR.Header.Code = "0006";
                LogHelper.Error(atsMsgR.Header.Code, ex);
            }
            // Logging sits in its own try, so a failure while writing the log line cannot replace
            // the already-built result.
            try {
                if (!noLogBodyApi.Contains(topic)) {
                    LogHelper.Info(string.Format("Result:{0},{1},{2},{3}", atsMsgR.Header.Code, svrId, topic, jsonStr));
                }
            }
            catch (Exception e1)
            {
                LogHelper.Error(e1);
            }
            return atsMsgR;
        }
    }
}
