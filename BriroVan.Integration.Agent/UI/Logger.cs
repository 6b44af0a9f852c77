/*
 * Static front for the LoggerAddInLite logging factory. Each method fetches the factory instance
 * on first use, passes the message to the matching debug, info or error log under the source name
 * "BriroVan.Integration.Agent", and writes the same text to the console.
 */
using System;
using System.Threading;
using BriroVan.LoggerAddInLite;



namespace BriroVan.Integration.Agent.UI
{
    public static class Logger
    {
        private static LoggingFactory loggingFactory;

        public static void LogDebug(string message)
        {
            if (loggingFactory == null)
            {
                loggingFactory = LoggingFactory.GetInstance();
            }

            // Only debug messages get the managed thread id prefix: on thread 7, "started" becomes
            // "{7} started", both in the log and on the console.
            var currentThreadID = Thread.CurrentThread.ManagedThreadId;
            message = "{" + currentThreadID + "} " + message;

            loggingFactory.Logger.DebugLog("BriroVan.Integration.Agent", message);
            Console.WriteLine(message);
        }

        public static void LogInformation(string message)
        {
            if (loggingFactory == null)
            {
                loggingFactory = LoggingFactory.GetInstance();
            }

            loggingFactory.Logger.InfoLog("BriroVan.Integration.Agent", message);
            Console.WriteLine(message);
        }

        public static void LogError(string message)
        {
            if (loggingFactory == null)
            {
                loggingFactory = LoggingFactory.GetInstance();
            }

            loggingFactory.Logger.ErrorLog("BriroVan.Integration.Agent", message);
            Console.WriteLine(message);
        }

     }
}
