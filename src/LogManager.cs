using System;

namespace Mimera.Common.Installation
{
    /// <summary>
    /// Hands out the library's ILog loggers, each backed by the log4net logger of the given type.
    /// </summary>
    public static class LogManager
    {
        public static ILog GetLogger(Type type)
        {
            return new Log4NetLogger(log4net.LogManager.GetLogger(type));
        }

        private class Log4NetLogger : ILog
        {
            private readonly log4net.ILog mLog;

            public Log4NetLogger(log4net.ILog log)
            {
                mLog = log;
            }

            public void Info(string str)
            {
                mLog.Info(str);
            }

            public void Debug(string str)
            {
                mLog.Debug(str);
            }

            public void Error(string str)
            {
                mLog.Error(str);
            }
        }
    }
}
