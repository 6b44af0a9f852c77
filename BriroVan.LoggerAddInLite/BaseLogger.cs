/*
 * Provides the shared level filter and message layout for add-in loggers. Each public XxxLog
 * method takes a lock, compares its fixed level with the current threshold through ShouldLog, and
 * only then calls the virtual Log. The format-string overloads expand their arguments with
 * string.Format and pass the result to the plain-message Log, so a subclass that overrides the
 * plain Log changes the destination for both. The default destination is standard output. The
 * check and the write run under the same lock that SetLogLevel uses, so writes from different
 * threads are serialized with each other and with level changes.
 */
using System;
using System.Linq;

namespace BriroVan.LoggerAddInLite
{
    public abstract class BaseLogger : IAddInLogger
    {
        /// <summary>
        /// Minimum level a message needs to be written; the constructor overwrites this initial
        /// value.
        /// </summary>
        protected LogLevel _level = LogLevel.Information;
        /// <summary>
        /// Guards _level and serializes every write made through the public logging methods.
        /// </summary>
        protected object _threadedLockObj = new object();

        internal BaseLogger(LogLevel level)
        {
            _level = level;
            
        }

        /// <summary>
        /// Relies on the numeric enum order. With _level Warning (2), Error (3) passes and
        /// Information (1) is dropped; All and Debug are both 0, so a threshold of All lets every
        /// level through.
        /// </summary>
        protected bool ShouldLog(LogLevel level)
        {
            return (level >= _level)? true : false;
        }

        protected string FormatDateTime()
        {
            // Local time with second precision and no zone offset.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        protected virtual void Log(LogLevel level, string documentName, string msg)
        {
            // EventLogger writes entries in the same pipe-separated layout.
            string format = "Document:{0}|DateTime:{1}|Level:{2}|Msg:{3}";
            string msg2Log = string.Format(format, documentName, FormatDateTime(), level.ToString(), msg);
            Console.Out.WriteLine(msg2Log);
        }

        protected virtual void Log(LogLevel level, string documentName, string format, params object[] args)
        {
            // A format that references more arguments than were supplied throws FormatException;
            // it propagates out of the public method, and the lock statement releases the lock.
            string msg = string.Format(format, args);
            Log(level, documentName, msg);
        }

        public void SetLogLevel(LogLevel level)
        {
            lock (_threadedLockObj)
            {
                _level = level;
            }
        }

        public void DebugLog(string documentName, string msg)
        {
            lock (_threadedLockObj)
            {
                // Debug messages are filtered and labelled as LogLevel.All, so they pass only when
                // the threshold is 0.
                if (ShouldLog(LogLevel.All))
                {
                    Log(LogLevel.All, documentName, msg);
                }
            }
        }

        public void DebugLog(string documentName, string format, params object[] args) 
        {
            lock (_threadedLockObj)
            {
                if (ShouldLog(LogLevel.All))
                {
                    Log(LogLevel.All, documentName, format, args);
                }
            }
        }

        public void InfoLog(string documentName, string msg)
        {
            lock (_threadedLockObj)
            {
                if (ShouldLog(LogLevel.Information))
                {
                    Log(LogLevel.Information, documentName, msg);
                }
            }
        }

        public void InfoLog(string documentName, string format, params object[] args) 
        {
            lock (_threadedLockObj)
            {
                if (ShouldLog(LogLevel.Information))
                {
                    Log(LogLevel.Information, documentName, format, args);
                }
            }
        }

        public void WarnLog(string documentName, string msg)
        {
            lock (_threadedLockObj)
            {
                if (ShouldLog(LogLevel.Warning))
                {
                    Log(LogLevel.Warning, documentName, msg);
                }
            }
        }

        public void WarnLog(string documentName, string format, params object[] args) 
        {
            lock (_threadedLockObj)
            {
                if (ShouldLog(LogLevel.Warning))
                {
                    Log(LogLevel.Warning, documentName, format, args);
                }
            }
        }

        public void ErrorLog(string documentName, string msg)
        {
            lock (_threadedLockObj)
            {
                if (ShouldLog(LogLevel.Error))
                {
                    Log(LogLevel.Error, documentName, msg);
                }
            }
        }

        public void ErrorLog(string documentName, string format, params object[] args)
        {
            lock (_threadedLockObj)
            {
                if (ShouldLog(LogLevel.Error))
                {
                    Log(LogLevel.Error, documentName, format, args);
                }
            }
        }

        public void FatalLog(string documentName, string msg)
        {
            lock (_threadedLockObj)
            {
                if (ShouldLog(LogLevel.Fatal))
                {
                    Log(LogLevel.Fatal, documentName, msg);
                }
            }
        }

        public void FatalLog(string documentName, string format, params object[] args)
        {
            lock (_threadedLockObj)
            {
                if (ShouldLog(LogLevel.Fatal))
                {
                    Log(LogLevel.Fatal, documentName, format, args);
                }
            }
        }

        /// <summary>
        /// Returns empty when the logger has no log path; subclasses can override this.
        /// </summary>
        public virtual string GetLogPath()
        {
            return string.Empty;
        }
    }
}
