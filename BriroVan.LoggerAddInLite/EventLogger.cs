/*
 * Sends the messages that BaseLogger lets through to the Windows Application event log instead of
 * the console. The constructor makes sure the event source exists. Each write opens an EventLog,
 * sets the source, and maps the add-in level to an entry type, while level filtering and locking
 * stay in BaseLogger.
 */
using System;
using System.Diagnostics;

namespace BriroVan.LoggerAddInLite
{
    internal class EventLogger : BaseLogger
    {
        /// <summary>
        /// Same source name that AddInLogInstaller registers.
        /// </summary>
        const string _eventSource = "BriroVan.OfficeIntegration.AddIn";
        const string _eventLog = "Application";
        

        internal EventLogger(LogLevel level) : base(level)
        {
            try
            {
                // A failure to check for or create the source is only traced, so the logger is
                // still constructed.
                if(false == EventLog.SourceExists(EventLogger._eventSource))
                {
                    EventLog.CreateEventSource( EventLogger._eventSource, EventLogger._eventLog );
                }
                
            }
            catch (Exception ex) {
                Trace.TraceError("EventLogger: Exception Occurred: {0}", ex.Message);
                
            }
        }

        private EventLogEntryType ConvertLogLevel2EventLogEntryType(LogLevel level)
        {
            EventLogEntryType eventLevel = EventLogEntryType.Information;
            // Only three entry types are used, so debug folds into Information and Fatal folds
            // into Error.
            switch (level)
            {
                case LogLevel.All:
                case LogLevel.Information:
                    eventLevel = EventLogEntryType.Information;
                    break;
                case LogLevel.Warning:
                    eventLevel = EventLogEntryType.Warning;
                    break;

                case LogLevel.Error:
                case LogLevel.Fatal:
                    eventLevel = EventLogEntryType.Error;
                    break;
                
                
                default:
                    eventLevel = EventLogEntryType.Information;
                    break;
            }

            return eventLevel;
        }

        protected override void Log(LogLevel level, string documentName, string msg)
        {
            string format = "Document:{0}|DateTime:{1}|Level:{2}|Msg:{3}";
            // A new EventLog is opened and disposed for each entry, so no handle is held between
            // writes.
            using ( EventLog myLog = new EventLog(EventLogger._eventLog))
            {
                myLog.Source = EventLogger._eventSource;
                string msg2Log = string.Format(format, documentName, FormatDateTime(), level.ToString(), msg);
                myLog.WriteEntry(msg2Log, ConvertLogLevel2EventLogEntryType(level));
            }
        }

        protected override void Log(LogLevel level, string documentName, string format, params object[] args)
        {
            string msg = string.Format(format, args);
            Log(level, documentName, msg);
        }
    }
}
