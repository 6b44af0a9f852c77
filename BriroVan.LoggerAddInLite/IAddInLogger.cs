/*
 * Defines the severity scale and the logging contract that BaseLogger implements and
 * LoggingFactory hands out.
 */
namespace BriroVan.LoggerAddInLite
{
    public enum LogLevel
    {
        All = 0,
        /// <summary>
        /// Alias of All (both 0), so either threshold logs every message.
        /// </summary>
        Debug = 0,
        Information = 1,
        Warning = 2,
        Error = 3,
        Fatal = 4,
    }

    public interface IAddInLogger
    {
        void SetLogLevel(LogLevel level);
        void DebugLog(string documentName, string msg);
        void DebugLog(string documentName, string format, params object[] args);

        void InfoLog(string documentName, string msg);
        void InfoLog(string documentName, string format, params object[] args);

        void WarnLog(string documentName, string msg);
        void WarnLog(string documentName, string format, params object[] args);
        void ErrorLog(string documentName, string msg);
        void ErrorLog(string documentName, string format, params object[] args);

        void FatalLog(string documentName, string msg);
        void FatalLog(string documentName, string format, params object[] args);

        /// <summary>
        /// Callers get an empty string when the logger has no log path.
        /// </summary>
        string GetLogPath();
    }
}
