/*
 * Maps event-log severities onto a named log4net logger. Error and FailureAudit go out as errors
 * and Warning as warnings. Every other type goes through LogInfo, which writes at debug level when
 * the message is verbose and at info level otherwise. LogSuccess writes at info level.
 */
using System;
using System.Diagnostics;
using log4net;

namespace Zaldatec.Catalog.Logging
{
    /// <summary>
    /// Writes the log through log4net; verbose information goes out at debug level.
    /// </summary>
    public class Log4NetLogger : Statics.ILogger
    {
        private readonly ILog log;

        public Log4NetLogger(string name)
        {
            // log4net returns the same logger for the same name, so its level and appenders come
            // from the log4net configuration.
            log = LogManager.GetLogger(name);
        }

        public void Log(string Message, EventLogEntryType Status)
        {
            Log(Message, Status, false);
        }

        public void Log(string Message, EventLogEntryType Status, bool VerboseInfo)
        {
            switch (Status)
            {
                case EventLogEntryType.Error:
                case EventLogEntryType.FailureAudit:
                    log.Error(Message);
                    break;
                case EventLogEntryType.Warning:
                    log.Warn(Message);
                    break;
                // Information, SuccessAudit and any other value end up here, so only these honor
                // VerboseInfo.
                default:
                    LogInfo(Message, VerboseInfo);
                    break;
            }
        }

        public void LogDebug(string Message)
        {
            log.Debug(Message);
        }

        public void LogError(string Message)
        {
            log.Error(Message);
        }

        public void LogError(string message, Exception exception)
        {
            log.Error(message, exception);
        }

        public void LogSuccess(string Message)
        {
            log.Info(Message);
        }

        public void LogInfo(string Message, bool verboseInfo = false)
        {
            if (verboseInfo)
            {
                log.Debug(Message);
            }
            else
            {
                log.Info(Message);
            }
        }
    }
}
