/*
 * Builds one process-wide logger lazily. GetInstance creates the factory under a lock. The factory
 * starts with a file logger at Warning, then replaces or adjusts it from appSettings in the
 * assembly's own .config file, reading Logger, LogLevel, MaxDays and MaxFiles. Read errors,
 * missing keys or an unknown logger type keep the default logger and record an error or warning
 * through it. LogTypeOverride lets tests force the logger type and drop the cached instance, so
 * the next GetInstance rebuilds it.
 */
using System;
using System.Linq;
using System.Configuration;
using System.Reflection;


namespace BriroVan.LoggerAddInLite
{
    public enum LoggerType
    {
        None = 0,
        File = 1,
        EventViewer,
    }

    public class LoggingFactory
    {
        static LoggingFactory _instance = null;
        private IAddInLogger _logger;
        /// <summary>
        /// Threshold of the fallback file logger, used until or instead of the configured settings.
        /// </summary>
        const LogLevel _defaultLevel = LogLevel.Warning;
        const uint _maxDays = 30;
        const uint _maxFiles = 100;

        /// <summary>
        /// None means no override; any other value replaces the configured Logger setting.
        /// </summary>
        static LoggerType _logTypeOverride = LoggerType.None;

        private LoggingFactory()
        {
            
            // A working logger exists before CreateLogger runs, so configuration problems can
            // themselves be logged.
            _logger = new FileLogger(_defaultLevel, _maxDays, _maxFiles);
            
        }
        static object _lockObj = new object();

        public static LoggingFactory GetInstance()
        {
            // Double-checked: the outer test skips the lock once the factory is built, and the
            // inner test stops a thread that waited on the lock from building a second one.
            if (_instance == null)
            {
                lock (LoggingFactory._lockObj)
                {
                    if (_instance == null)
                    {
                        // CreateLogger runs before _instance is assigned, so the factory is
                        // configured before the outer null check can see it.
                        LoggingFactory instance = new LoggingFactory();
                        instance.CreateLogger();
                        _instance = instance;
                    }
                }
            }


            return _instance;
        }

        /// <summary>
        /// For unit testing support, don't use it unless you're sure what you're doing.
        /// </summary>
        internal static LoggerType LogTypeOverride
        {
            get { return LoggingFactory._logTypeOverride; }
            set 
            {
                lock (LoggingFactory._lockObj)
                {
                    LoggingFactory._logTypeOverride = value; 
                    // Clearing the cache makes the next GetInstance build a new factory with the
                    // override; LoggingImpl's own cached factory reference is not cleared.
                    LoggingFactory._instance = null;
                }
                
            }
        }

        public IAddInLogger Logger
        {
            get { return _logger; }
        }

        private void CreateLogger()
        {
            string loggerType = string.Empty;
            string loggerLevel = string.Empty;
            uint maxDays = LoggingFactory._maxDays;
            uint maxFiles = LoggingFactory._maxFiles;

            try
            {
                // Get the uninterrupted path to the configuration of the dll.
                System.UriBuilder uri = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
                // Given a path, OpenExeConfiguration opens path plus ".config", which is the
                // settings file beside this DLL. UriBuilder.Path is escaped, so it is unescaped
                // first to handle paths with spaces.
                System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Uri.UnescapeDataString(uri.Path));

                string[] keys = config.AppSettings.Settings.AllKeys;
                foreach (string key in keys)
                {
                    if ("Logger" == key)
                    {
                        loggerType = config.AppSettings.Settings[key].Value;
                    }
                    else if ("LogLevel" == key)
                    {
                        loggerLevel = config.AppSettings.Settings[key].Value;
                    }
                    else if ("MaxDays" == key)
                    {
                        uint days = 0;
                        if (uint.TryParse(config.AppSettings.Settings[key].Value, out days))
                        {
                            // Zero or unparsable values keep the defaults of 30 days and 100
                            // files.
                            if (days > 0)
                            {
                                maxDays = days;
                            }
                        }
                    }
                    else if ("MaxFiles" == key)
                    {
                        uint files = 0;
                        if (uint.TryParse(config.AppSettings.Settings[key].Value, out files))
                        {
                            if (files > 0)
                            {
                                maxFiles = files;
                            }
                        }
                    }
                }
                
            }

            catch (System.Exception ex)
            {
                // On a read error the default file logger and its Warning level are kept, and the
                // override is not applied.
                _logger.ErrorLog("Logger", "LoggingFactory: Exception occurred: {0}", ex.Message);
                return;
            }

            // The configuration is rejected only when both keys are missing or empty, and then the
            // override is ignored as well. With only LogLevel, the default file logger is kept.
            // With only Logger, the threshold stays at Warning.
            if (string.Empty == loggerType && String.Empty == loggerLevel)
            {
                _logger.WarnLog("Logger", "LoggingFactory: Invalid logging configuration file");
                return;
            }

            if (LoggerType.None != LogTypeOverride) { loggerType = LogTypeOverride.ToString(); }
            if (loggerType == LoggerType.File.ToString())
            {
                // The new logger starts at Warning, and the LogLevel handling below adjusts it.
                _logger = new FileLogger(LogLevel.Warning, maxDays, maxFiles);
            }
            else if (loggerType == LoggerType.EventViewer.ToString())
            {
                _logger = new EventLogger(LogLevel.Warning);
            }
            else
            {
                // For an unknown type, the default file logger is kept and still receives the
                // LogLevel setting.
                _logger.WarnLog("Logger", "LoggingFactory Invalid logger type found:{0}", (loggerType == string.Empty)?"No value": loggerType);
            }

            //Debug..Information, Warning, Error, Fatal

            if (loggerLevel == "All" || loggerLevel == "Debug")
            {
                // Names are compared case-sensitively, and Debug is accepted as an alias of All.
                // Any other value leaves the current threshold unchanged.
                _logger.SetLogLevel(LogLevel.All);
            }
            else if (loggerLevel == LogLevel.Information.ToString())
            {
                _logger.SetLogLevel(LogLevel.Information);
            }
            else if (loggerLevel == LogLevel.Warning.ToString())
            {
                _logger.SetLogLevel(LogLevel.Warning);
            }
            else if (loggerLevel == LogLevel.Error.ToString())
            {
                _logger.SetLogLevel(LogLevel.Error);
            }

            else if (loggerLevel == LogLevel.Fatal.ToString())
            {
                _logger.SetLogLevel(LogLevel.Fatal);
            }





        }
    }
}
