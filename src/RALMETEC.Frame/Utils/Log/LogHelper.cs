/*
 * Static logging facade over the root Logger. Debug and Info calls with a format string are queued
 * and written by one long-running background task. The object overloads and every Error and Warn
 * call write synchronously on the caller's thread. A string argument binds to the format overload,
 * so even plain Info("text") goes through the queue, and queued and direct messages can appear out
 * of order.
 */
using System.Collections.Concurrent;

namespace RALMETEC.Frame.Utils
{
    public class LogHelper
    {
        private static Logger logger;

        static LogHelper()
        {
            logger = LoggerFactory.Instance().GetRootLogger();
            // The queue must exist before the consumer starts, because DoLog reads logQueue
            // immediately.
            logQueue = new BlockingCollection<Tuple<LogLevel, string, object[]>>();
            Task.Factory.StartNew(() =>
            {
                DoLog();
            }, TaskCreationOptions.LongRunning);
        }

        private static void DoLog()
        {
            while (true)
            {
                try
                {
                    // Take blocks until an item arrives. Formatting is applied only when arguments
                    // were supplied, so text containing braces with no arguments is logged
                    // verbatim.
                    var item = logQueue.Take();
                    var msg = item.Item2;
                    var ps = item.Item3;
                    switch (item.Item1)
                    {
                    case LogLevel.Debug:
                        if (ps.Length > 0)
                            logger.DebugFormat(msg, ps);
                        else
                            logger.Debug(msg);
                        break;
                        case LogLevel.Info:
                            if (ps.Length > 0)
                                logger.InfoFormat(msg, ps);
                            else
                                logger.Info(msg);
                            break;
                    }
                }
                catch
                {
                    // Any failure, including a bad format string, drops that item and pauses the
                    // consumer for three seconds before it takes the next.
                    System.Threading.Thread.Sleep(3000);
                }
            }
          
        }

        public static void Debug(object msg)
        {
            logger.Debug(msg);
        }
       
        public static void Debug(string format, params object[] msgs)
        {
            logQueue.Add(new Tuple<LogLevel, string, object[]>(LogLevel.Debug, format, msgs));
        }

        public static void Error(object msg, Exception ex)
        {
            logger.Error(msg, ex);
        }

        public static void Error(object msg)
        {
            logger.Error(msg);
        }

        public static void Warn(object msg)
        {
            logger.Warn(msg);
        }

        public static void Warn(object msg, Exception ex)
        {
            logger.Warn(msg, ex);
        }

        public static void Info(object msg)
        {
            logger.Info(msg);
        }

        public static void Info(string format, params object[] ps)
        {
            logQueue.Add(new Tuple<LogLevel, string, object[]>(LogLevel.Info, format, ps));
        }

        private static BlockingCollection<Tuple<LogLevel, string, object[]>> logQueue;
    }
}
