/*
 * Creates loggers on first request and caches them by ID, all through static state shared by every
 * instance. Init must run first: it sets the default ID, the log directory and the level, and
 * installs a new empty cache. Instance throws until Init has run. GetLogger(id, type) looks up the
 * ID, and on a miss it builds a Log4NetLogger for type 0 or a CSVLogLogger for any other type,
 * stores it, logs a start line, and returns the cached entry.
 */
using com.evvirio.prosigner.logger.log4net;
using System;
using System.Collections.Generic;
using System.IO;

namespace com.evvirio.prosigner.logger.common
{
    public interface ILoggerManager {
        ILogger GetLogger(string loggerID, int type = 0);
    }

    public class LoggerManager: ILoggerManager
    {
        private static LoggerManager ms_instance = null;
        private static ILogCach ms_logCach = null;
        private static string m_DefaultLoggerID = null;
        private static string m_LogDirectoryPath = null;
        private static LOG_LEVEL m_Level = LOG_LEVEL.WARN;

        public static LoggerManager Instance()
        {
            if (ms_instance == null)
            {
                ms_instance = new LoggerManager();
            }
            // The instance is created before this check, so it exists even when the call throws.
            if (m_DefaultLoggerID == null || m_LogDirectoryPath == null) {
                throw new Exception("Unable to init logger, did you forget to Initialize logger?");
            }
            return ms_instance;
        }
        /// <summary>
        /// A null or empty loggerID becomes "default", and a null or empty location becomes the
        /// working directory at the time of the call. Calling Init again discards loggers cached
        /// earlier.
        /// </summary>
        public static void Init(string loggerID,string location = null,LOG_LEVEL level = LOG_LEVEL.WARN) {

         
            if (!String.IsNullOrEmpty(loggerID))
            {
                m_DefaultLoggerID = loggerID;
            }
            else {
                m_DefaultLoggerID = "default";
            }

            if (String.IsNullOrEmpty(location))
            {
                m_LogDirectoryPath = Directory.GetCurrentDirectory();
            }
            else {
                m_LogDirectoryPath = location;
            }

            ms_logCach = new LogCach();
            m_Level = level;
        }
   
        /// <summary>
        /// type matters only on a miss: after GetLogger("ps-api") a later GetLogger("ps-api", 1)
        /// returns the Log4NetLogger built first.
        /// </summary>
        public ILogger GetLogger(string loggerID,int type = 0)
        {
            
            try
            {
                ms_logCach.GetLogger(loggerID);
            }
            catch
            {
                ILogger newLogger = null;
                if (type == 0)
                {
                    newLogger = new Log4NetLogger(loggerID, m_LogDirectoryPath,m_Level);
                }
                else {
                    newLogger = new CSVLogLogger(loggerID, m_LogDirectoryPath, m_Level);
                }

                ms_logCach.SetLogger(newLogger);
                // LogInfo drops this line unless m_Level is INFO (4) or higher, so with the
                // default WARN nothing is written.
                newLogger.LogInfo("New logger started with level: " + m_Level.ToString());
            }

            return ms_logCach.GetLogger(loggerID);
        }
        public ICollection<ILogger> GetActiveLoggers() {
            return ms_logCach.GetAllLoggers();
        }
        public ILogger GetLogger(){
            if(!string.IsNullOrEmpty(m_DefaultLoggerID)){
                return GetLogger(m_DefaultLoggerID);
            }
            return GetLogger(LogSource.DEFAULT_LOG_FILE_NAME);
        }
    }
}
