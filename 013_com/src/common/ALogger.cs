/*
 * Defines log levels numbered from OFF (0) to ALL (6), the logger contract, and an abstract base
 * that keeps a logger's ID and its maximum level. Subclasses supply the writing methods and call
 * ShouldLog to filter.
 */
using System;

namespace com.evvirio.prosigner.logger.common
{
    public enum LOG_LEVEL
    {
        OFF = 0,
        FATAL = 1,
        ERROR = 2,
        WARN = 3,
        INFO = 4,
        DEBUG = 5,
        ALL = 6
    }

    public interface ILogger
    {
        string GetID();
        void ToLog(string msg);
        void ToLog(string msg,LOG_LEVEL level);
        void ToLog(LOG_MESSAGE_ID msgID,string msg, LOG_LEVEL level);

        void LogDebug(string msg);
        void LogError(string msg);
        void LogInfo(string msg);
    }

    public abstract class ALogger : ILogger
    {
        /// <summary>
        /// Subclasses must assign this; until they do, it holds OFF (0) and only messages at level
        /// OFF pass.
        /// </summary>
        protected LOG_LEVEL MaxLogLevel;
        protected string mLogID;
        public ALogger(string id) {
            // A null or empty ID throws, so a constructed logger starts with a non-empty mLogID.
            if (string.IsNullOrEmpty(id)) {
                throw new Exception("Invalid log ID");
            }
            mLogID = id;
        }
        public string GetID(){
            return mLogID;
        }
        /// <summary>
        /// With MaxLogLevel WARN, the levels FATAL, ERROR and WARN pass, while INFO and DEBUG are
        /// dropped.
        /// </summary>
        public bool ShouldLog(LOG_LEVEL level) {
            // Compares the enum numbers, for example ERROR (2) <= WARN (3) passes.
            return level <= MaxLogLevel;
        }
        public abstract void ToLog(string msg);
        public abstract void ToLog(string msg, LOG_LEVEL level);
        public abstract void ToLog(LOG_MESSAGE_ID msgID,string msg,LOG_LEVEL level);

        public abstract void LogDebug(string msg);
        public abstract void LogError(string msg);
        public abstract void LogInfo(string msg);
    }
}
