using System;
using System.Threading;

namespace BriroVan.LoggerAddInLite
{
    public class LoggingImpl
    {
        /// <summary>
        /// Caches the factory on first use; the unsynchronized check is harmless because
        /// GetInstance returns one shared instance.
        /// </summary>
        private static LoggingFactory _logger; 
        public static void LogDebug(string name, string message)
        {
            if (_logger == null) { _logger = LoggingFactory.GetInstance(); }

            int threadId = Thread.CurrentThread.ManagedThreadId;
            // Prefixes the managed thread id in braces, e.g. thread 7 gives "{7} message"; only
            // debug messages carry it.
            message = "{" + threadId.ToString() + "} " + message;

            _logger.Logger.DebugLog(name, message);
        }

        public static void LogInformation(string name, string message)
        {
            if (_logger == null) { _logger = LoggingFactory.GetInstance(); }

            _logger.Logger.InfoLog(name, message);
        }

        public static void LogInformation(string name, string message, Exception ex)
        {
            if (_logger == null) { _logger = LoggingFactory.GetInstance(); }
            
            // ex must not be null; the message is joined directly to "Exception Message: " with no
            // separator added.
            _logger.Logger.InfoLog(name, message + "Exception Message: " + ex.Message);
        }



        public static void LogError(string name, string message)
        {
            if (_logger == null) { _logger = LoggingFactory.GetInstance(); }

            _logger.Logger.ErrorLog(name, message);
        }


        public static string GetLogPath()
        {
            // Returns empty until some other Log method has created the factory.
            if (_logger != null)
            {
                return _logger.Logger.GetLogPath();
            }
            return string.Empty;
        }

    }
}
