/*
 * Static logging entry point that sends messages to registered handlers through an event. While no
 * handler is registered, messages wait in a queue. RegisterLogger first replays that queue to the
 * new handler and then subscribes it. StandardLogger is a ready handler that writes Info and
 * Warning to standard output and Error and Exception to standard error.
 */
using System;
using System.Collections.Generic;

namespace BrivoRo.Animo.Tools
{
    public static class AnimoLogger
    {
        /// <summary>
        /// Used only as the queue's initial capacity. Enqueue keeps adding past it.
        /// </summary>
        private const int MaxStoredLogs = 50;

        internal static bool LogNans = true;
        private static event Action<object, LogType> Logger;

        private static Queue<(object,LogType)> logs = new(MaxStoredLogs);
        public static void Log(object message) => QueueLog((message, LogType.Info));
        
        public static void LogWarning(object message) => QueueLog((message, LogType.Warning));
        
        public static void LogError(object message) => QueueLog((message, LogType.Error));

        public static void LogException(Exception exception) => QueueLog((exception, LogType.Exception));
        

        
        public static Action<object,LogType> StandardLogger = (o, type) => {
            switch(type)
            {
                case LogType.Info: 
                case LogType.Warning:
                    Console.WriteLine(o);
                    break;
                case LogType.Error: 
                case LogType.Exception:
                    Console.Error.WriteLine(o);
                    break;
                // Any value outside the four enum members throws instead of being printed.
                default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        };

        public static void RegisterLogger(Action<object, LogType> printLog)
        {
            while (0 < logs.Count)
            {
                (object msg, LogType logType) = logs.Dequeue();
                // Replayed messages are passed as strings, with null becoming an empty string.
                // Live messages reach handlers as the original object.
                printLog(msg?.ToString() ?? "", logType);
            }
            // Subscription happens after the drain, so the queued messages reach only this handler
            // and not ones registered earlier.
            Logger += printLog;
        }

        internal static void RemoveLogger(Action<object, LogType> printLog)
        {
            // Once the last handler is removed, Logger is null again and new messages go back into
            // the queue.
            Logger -= printLog;
        }
        
        private static void QueueLog((object message, LogType logType) log)
        {
            if (Logger == null) logs.Enqueue(log);
            else Logger(log.message, log.logType);
        }
        
        
        public enum LogType
        {
            Info, 
            Warning,
            Error,
            Exception,
        }
        
    }
}
