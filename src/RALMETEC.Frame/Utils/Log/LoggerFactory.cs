/*
 * Configures log4net and hands out Logger wrappers. LoggerFactory is a lazily created singleton.
 * The application either loads an XML configuration file through Configure or ConfigureAndWatch,
 * or builds a rolling file appender in code with ConfigureClassic, which attaches it to the
 * log4net root. GetLogger and GetRootLogger wrap log4net ILog instances in Logger, a pass-through
 * that forwards each call and level check unchanged.
 */
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Filter;
using log4net.Layout;

namespace RALMETEC.Frame.Utils
{
    public class LoggerFactory
    {
        private static object lockObject = new object();
        private static LoggerFactory _instance = null;

        /// <summary>
        ///     一个LoggerFactory的实例对象
        /// </summary>
        /// <returns></returns>
        public static LoggerFactory Instance()
        {
            // Double-checked creation: the unlocked null test skips the lock once the instance
            // exists, and ??= inside the lock ensures racing threads still build only one
            // instance.
            if (_instance == null)
            {
                lock (lockObject)
                {
                    _instance ??= new LoggerFactory();
                }
            }

            return _instance;
        }

        /// <summary>
        /// Private, so Instance is the only way to obtain the factory.
        /// </summary>
        private LoggerFactory()
        {
        }

        /// <summary>
        ///     Tell log4net to load the specified configuration file.
        /// </summary>
        /// <param name="config">the file to load</param>
        public void ConfigureAndWatch(string config)
        {
            // Unlike Configure, this also makes log4net watch the file and reapply it when it
            // changes.
            XmlConfigurator.ConfigureAndWatch(new FileInfo(config));
        }

        /// <summary>
        ///     Tell log4net to load the specified configuration file.
        /// </summary>
        /// <param name="config">the file to load</param>
        public void Configure(string config)
        {
            XmlConfigurator.Configure(new FileInfo(config));
        }

        /// <summary>
        ///     配置文件
        /// </summary>
        /// <param name="logPath">配置文件的地址</param>
        /// <param name="logLevel">日志的级别</param>
        public void ConfigureClassic(string logPath, string logLevel)
        {
            // Inserts the user name as a folder before the file name, so
            // LocalEnv.UserInfo.UserName must be set before this call to get per-user logs.
            // Example: "Logs/app" with user "u1" splits at index 4 into "Logs" and "/app", giving
            // "Logs/u1/app". Only '/' is searched, so a path with only backslashes, or whose sole
            // slash is the first character, is left as is.
            if (!string.IsNullOrWhiteSpace(logPath) && !string.IsNullOrWhiteSpace(LocalEnv.UserInfo.UserName))
            {
                var index = logPath.LastIndexOf("/");
                if (index > 0)
                {
                    var logPathHeadStr = logPath.Substring(0, index);
                    var logPathTailStr = logPath.Substring(index);
                    logPath = logPathHeadStr + @"/" + LocalEnv.UserInfo.UserName + logPathTailStr;
                }
            }

            // Composite rolling starts a new file for each date, and also when a file exceeds
            // MaxFileSize within the same date.
            var roll = new RollingFileAppender
            {
                RollingStyle = RollingFileAppender.RollingMode.Composite
            };

            // MinimalLock opens the file only for each write, so another process can share it at
            // some cost in speed.
            roll.LockingModel = new FileAppender.MinimalLock();
            roll.File = logPath;
            roll.AppendToFile = true;
            // With StaticLogFileName false, the date pattern is appended to File, so the actual
            // file name is File plus the formatted date and the literal text .LOG.
            roll.DatePattern = "yyyyMMdd'.LOG'";
            // 20 MiB (20,971,520 bytes) per file, keeping at most 30 size-based backups.
            roll.MaxFileSize = 20 * 1024 * 1024;
            roll.MaxSizeRollBackups = 30;
            roll.StaticLogFileName = false;
            // Each line holds the timestamp with milliseconds padded to 30 characters, the thread
            // in brackets, the level, the message and a newline.
            roll.Layout = new PatternLayout("%-30d{yyyy/MM/dd HH:mm:ss fff} [%t] %level  %m %n");
            var filter = new LevelRangeFilter();
            filter.LevelMax = Level.Fatal;
            // Level names match ignoring case. Null or any unrecognised text falls back to Info,
            // and Fatal is always the upper bound.
            if ("debug".Equals(logLevel, StringComparison.OrdinalIgnoreCase))
            {
                filter.LevelMin = Level.Debug;
            }
            else if ("info".Equals(logLevel, StringComparison.OrdinalIgnoreCase))
            {
                filter.LevelMin = Level.Info;
            }
            else if ("warn".Equals(logLevel, StringComparison.OrdinalIgnoreCase))
            {
                filter.LevelMin = Level.Warn;
            }
            else if ("error".Equals(logLevel, StringComparison.OrdinalIgnoreCase))
            {
                filter.LevelMin = Level.Error;
            }
            else
            {
                filter.LevelMin = Level.Info;
            }

            roll.AddFilter(filter);
            // ActivateOptions must run after every property is set and before the appender is
            // used, or the settings do not take effect.
            roll.ActivateOptions();
            // BasicConfigurator adds the appender to the root logger, so loggers from GetLogger
            // and GetRootLogger reach it through additivity.
            BasicConfigurator.Configure(roll);
        }

        /// <summary>
        ///     获取Logger 工厂类
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public Logger GetLogger(Type type)
        {
            // Each call returns a new wrapper, although log4net itself returns the same ILog for
            // the same type.
            return new Logger(LogManager.GetLogger(type));
        }

        /// <summary>
        ///     初始化Root Logger的实例
        /// </summary>
        /// <returns></returns>
        public Logger GetRootLogger()
        {
            // Returns a logger named "Root" through LogManager, wrapped the same way as GetLogger.
            return new(LogManager.GetLogger("Root"));
        }

        /// <summary>
        ///     获取ILog工厂类
        /// </summary>
        /// <param name="LogName"></param>
        /// <returns></returns>
        public Logger GetLogger(string LogName)
        {
            return new(LogManager.GetLogger(LogName));
        }
    }

    /// <summary>
    /// Thin adapter that forwards every message, format call and Is...Enabled check to the wrapped
    /// ILog without adding behaviour.
    /// </summary>
    public class Logger
    {
        private ILog _ILog;

        /// <summary>
        /// iLog is stored as given; a null here makes every later call throw.
        /// </summary>
        public Logger(ILog iLog)
        {
            _ILog = iLog;
        }

        public void Debug(object message, Exception exception)
        {
            _ILog.Debug(message, exception);
        }

        public void Debug(object message)
        {
            _ILog.Debug(message);
        }

        public void DebugFormat(IFormatProvider provider, string format,
            params object[] args)
        {
            _ILog.DebugFormat(provider, format, args);
        }

        public void DebugFormat(string format, object arg0, object arg1, object arg2)
        {
            _ILog.DebugFormat(format, arg0, arg1, arg2);
        }

        public void DebugFormat(string format, object arg0, object arg1)
        {
            _ILog.DebugFormat(format, arg0, arg1);
        }

        public void DebugFormat(string format, object arg0)
        {
            _ILog.DebugFormat(format, arg0);
        }

        public void DebugFormat(string format, params object[] args)
        {
            _ILog.DebugFormat(format, args);
        }

        public void Error(object message, Exception exception)
        {
            _ILog.Error(message, exception);
        }

        public void Error(object message)
        {
            _ILog.Error(message);
        }

        public void ErrorFormat(IFormatProvider provider, string format, params object[] args)
        {
            _ILog.ErrorFormat(provider, format, args);
        }

        public void ErrorFormat(string format, object arg0, object arg1, object arg2)
        {
            _ILog.ErrorFormat(format, arg0, arg1, arg2);
        }

        public void ErrorFormat(string format, object arg0, object arg1)
        {
            _ILog.ErrorFormat(format, arg0, arg1);
        }

        public void ErrorFormat(string format, object arg0)
        {
            _ILog.ErrorFormat(format, arg0);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            _ILog.ErrorFormat(format, args);
        }

        public void Fatal(object message, Exception exception)
        {
            _ILog.Fatal(message, exception);
        }

        public void Fatal(object message)
        {
            _ILog.Fatal(message);
        }

        public void FatalFormat(IFormatProvider provider, string format, params object[] args)
        {
            _ILog.FatalFormat(provider, format, args);
        }

        public void FatalFormat(string format, object arg0, object arg1, object arg2)
        {
            _ILog.FatalFormat(format, arg0, arg1, arg2);
        }

        public void FatalFormat(string format, object arg0, object arg1)
        {
            _ILog.FatalFormat(format, arg0, arg1);
        }

        public void FatalFormat(string format, object arg0)
        {
            _ILog.FatalFormat(format, arg0);
        }

        public void FatalFormat(string format, params object[] args)
        {
            _ILog.FatalFormat(format, args);
        }

        public void Info(object message, Exception exception)
        {
            _ILog.Info(message, exception);
        }

        public void Info(object message)
        {
            _ILog.Info(message);
        }

        public void InfoFormat(IFormatProvider provider, string format, params object[] args)
        {
            _ILog.InfoFormat(provider, format, args);
        }

        public void InfoFormat(string format, object arg0, object arg1, object arg2)
        {
            _ILog.InfoFormat(format, arg0, arg1, arg2);
        }

        public void InfoFormat(string format, object arg0, object arg1)
        {
            _ILog.InfoFormat(format, arg0, arg1);
        }

        public void InfoFormat(string format, object arg0)
        {
            _ILog.InfoFormat(format, arg0);
        }

        public void InfoFormat(string format, params object[] args)
        {
            _ILog.InfoFormat(format, args);
        }

        /// <summary>
        /// These reflect the logger's level setting, not appender filters such as the
        /// LevelRangeFilter from ConfigureClassic, so IsDebugEnabled can be true while debug lines
        /// are filtered out.
        /// </summary>
        public bool IsDebugEnabled { get { return _ILog.IsDebugEnabled; } }
        public bool IsErrorEnabled { get { return _ILog.IsErrorEnabled; } }
        public bool IsFatalEnabled { get { return _ILog.IsFatalEnabled; } }
        public bool IsInfoEnabled { get { return _ILog.IsInfoEnabled; } }
        public bool IsWarnEnabled { get { return _ILog.IsWarnEnabled; } }
        public void Warn(object message, Exception exception)
        {
            _ILog.Warn(message, exception);
        }

        public void Warn(object message)
        {
            _ILog.Warn(message);
        }

        public void WarnFormat(IFormatProvider provider, string format, params object[] args)
        {
            _ILog.WarnFormat(provider, format, args);
        }

        public void WarnFormat(string format, object arg0, object arg1, object arg2)
        {
            _ILog.WarnFormat(format, arg0, arg1, arg2);
        }

        public void WarnFormat(string format, object arg0, object arg1)
        {
            _ILog.WarnFormat(format, arg0, arg1);
        }

        public void WarnFormat(string format, object arg0)
        {
            _ILog.WarnFormat(format, arg0);
        }

        public void WarnFormat(string format, params object[] args)
        {
            _ILog.WarnFormat(format, args);
        }

        /// <summary>
        /// Exposes the underlying log4net ILogger. The cast throws InvalidCastException if the
        /// wrapped ILog does not implement ILoggerWrapper.
        /// </summary>
        public ILogger Instance
        {
            get { return ((ILoggerWrapper)_ILog).Logger; }
        }
    }
}
