/*
 * Keeps a process-wide map from topic to subscribed observers and calls them in subscription order
 * when that topic is published. Publish with a payload reaches only observers castable to
 * IObserver of the payload type; Publish without one reaches only IObserver implementers.
 */
using System.Collections.Generic;

namespace RALMETEC.Frame.Utils.Cfg
{
    /// <summary>
    /// 系统事件管理
    /// </summary>
    public static class SysEventManage
    {
        private static Dictionary<ETopic, List<IObserverBase>> Observers = new Dictionary<ETopic, List<IObserverBase>>();

        /// <summary>
        /// 订阅
        /// </summary>
        /// <param name="topic"></param>
        /// <param name="observer"></param>
        public static void Subscribe(ETopic topic, IObserverBase observer)
        {
            // A topic's list is created on first subscribe; subscribing the same observer twice
            // adds it twice, so it is called twice per publish.
            if (Observers.ContainsKey(topic))
            {
                Observers[topic].Add(observer);
            }
            else
            {
                Observers[topic] = new List<IObserverBase> { observer };
            }
        }
        /// <summary>
        /// 取消订阅
        /// </summary>
        /// <param name="topic"></param>
        /// <param name="observer"></param>
        public static void UnSubscribe(ETopic topic, IObserverBase observer)
        {
            // Removes one occurrence; an unknown topic or observer is ignored.
            if (Observers.ContainsKey(topic))
            {
                Observers[topic].Remove(observer);
            }
        }
        /// <summary>
        /// 发布消息
        /// </summary>
        /// <param name="topic"></param>
        /// <param name="t"></param>
        public static void Publish<T>(ETopic topic, T t)
        {
            if (Observers.ContainsKey(topic))
            {
                // Observers that cannot be cast to IObserver<T> are skipped. Subscribing or
                // unsubscribing on this topic from inside Action changes the list being enumerated
                // and makes the loop throw.
                foreach (var o in Observers[topic])
                {
                    (o as IObserver<T>)?.Action(t);
                }
            }
        }
        public static void Publish(ETopic topic)
        {
            if (Observers.ContainsKey(topic))
            {
                foreach (var o in Observers[topic])
                {
                    (o as IObserver)?.Action();
                }
            }
        }
    }
}
