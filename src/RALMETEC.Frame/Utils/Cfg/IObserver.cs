namespace RALMETEC.Frame.Utils.Cfg
{
    /// <summary>
    /// 系统事件主题
    /// </summary>
    public enum ETopic
    {
    }

    /// <summary>
    /// 系统事件观察者
    /// </summary>
    public interface IObserverBase
    {
    }

    /// <summary>
    /// 带数据的系统事件观察者
    /// </summary>
    public interface IObserver<T> : IObserverBase
    {
        /// <summary>
        /// Receives the data published with the event.
        /// </summary>
        void Action(T t);
    }

    /// <summary>
    /// 无数据的系统事件观察者
    /// </summary>
    public interface IObserver : IObserverBase
    {
        /// <summary>
        /// Called for events that carry no data.
        /// </summary>
        void Action();
    }
}
