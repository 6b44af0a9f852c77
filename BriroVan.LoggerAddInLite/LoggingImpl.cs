/*
 * Static shortcuts that fetch the shared factory on first use and forward messages to its current
 * logger.
 */
using System;
using System.Threading;

namespace BriroVan.LoggerAddInLite
{
    public class LoggingImpl
    {
        /// <summary>
        /// Set on the first call and never refreshed, so a later reset of the factory is not seen
        /// here.
        /// </summary>
        private static LoggingFactory _factory; 
        public static void LogDebug(string name, string message)
        {
            if (_factory == null) { _factory = LoggingFactory.GetInstance(); }

            int threadId = Thread.CurrentThread.ManagedThreadId;
            // Prefixes the managed thread id to tell concurrent callers apart; for example, thread
            // 7 gives "{7} message".
            message = "{" + threadId.ToString() + "} " + message;

            _factory.Logger.DebugLog(name, message);
        }

        public static void LogInformation(string name, string message)
        {
            if (_factory == null) { _factory = LoggingFactory.GetInstance(); }

            _factory.Logger.InfoLog(name, message);
        }

        public static void LogInformation(string name, string message, Exception ex)
        {
            if (_factory == null) { _factory = LoggingFactory.GetInstance(); }
            
            // The message and the exception text are joined with no separator, so message needs
            // its own trailing space or punctuation.
            _factory.Logger.InfoLog(name, message + "Exception Message: " + ex.Message);
        }



        public static void LogError(string name, string message)
        {
            if (_factory == null) { _factory = LoggingFactory.GetInstance(); }

            _factory.Logger.ErrorLog(name, message);
        }


        public static string GetLogPath()
        {
            // Returns empty until a logging call has created the factory, instead of creating it
            // here.
            if (_factory != null)
            {
                return _factory.Logger.GetLogPath();
            }
            return string.Empty;
        }

    }
}
