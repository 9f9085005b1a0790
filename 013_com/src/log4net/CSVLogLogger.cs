/*
 * Writes each message as a "timestamp, message" line to logHome\id.log through a log4net
 * repository named after the logger ID. The constructor builds a rolling file appender that
 * appends, flushes every line, rolls by date and locks the file only while writing, then
 * configures the repository with it. Every ToLog overload ends in ToLog(msg, level), which drops
 * messages that ShouldLog rejects. LogDebug and LogError prefix the caller's class, method and
 * line. CSVLogConsumer reads these lines back by splitting at the first ", ".
 */
using com.evvirio.prosigner.logger.common;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Filter;
using log4net.Layout;
using System;
using System.IO;

namespace com.evvirio.prosigner.logger.log4net
{
    public class CSVLogLogger : ALogger
    {
        /// <summary>
        /// %timestamp is milliseconds since the application started, and the message after the
        /// first ", " is kept whole even when it holds commas.
        /// </summary>
        static string mPattern = "%timestamp, %message%newline";
        private LevelMatchFilter mFilter = null;
        private RollingFileAppender mAppender = null;
        public CSVLogLogger(string id, string logHome,LOG_LEVEL level = LOG_LEVEL.WARN) : base(id) {
            MaxLogLevel = level;
            mFilter = new LevelMatchFilter();
            mFilter.LevelToMatch = global::log4net.Core.Level.All;
            mFilter.ActivateOptions();

            mAppender = new RollingFileAppender();
            // The path is joined with a backslash, so logHome is expected without a trailing
            // separator.
            mAppender.File = String.Format("{0}\\{1}", logHome,mLogID + ".log");
            mAppender.ImmediateFlush = true;
            mAppender.AppendToFile = true;
            mAppender.RollingStyle = RollingFileAppender.RollingMode.Date;
            // On rollover this pattern is added to the file name, and its spaces and dashes appear
            // literally in that name.
            mAppender.DatePattern = "-yyyy - MM - dd";
            mAppender.LockingModel = new FileAppender.MinimalLock();
            mAppender.Name = String.Format("{0} Appender", mLogID);
            mAppender.AddFilter(mFilter);
            mAppender.Layout = new PatternLayout(mPattern);
            mAppender.ActivateOptions();

            global::log4net.Repository.ILoggerRepository rep = null;
            // GetRepository throws when no repository has this name; the catch turns that into
            // null so one is created. id and mLogID hold the same value here.
            try { rep = global::log4net.Core.LoggerManager.GetRepository(id);} catch { rep = null; }
            if(rep == null) {
                rep = global::log4net.Core.LoggerManager.CreateRepository(mLogID);
            }
            // Building the logger again for the same ID replaces the appender it added before.
            rep.ResetConfiguration();
            BasicConfigurator.Configure(rep, mAppender);
        }
        /// <summary>
        /// Frame 2 is the caller of LogDebug or LogError: frame 0 is this method and frame 1 is the
        /// Log method. Without symbol files the line number is 0, and any exception gives an empty
        /// string.
        /// </summary>
        private string GetLastCallerDiagnostics() {
            string to_ret = String.Empty;
            try {
                var stack = new System.Diagnostics.StackTrace(true);
                if (stack.FrameCount == 0) {
                    return to_ret;
                }
                var level = 2;

                var frame = stack.GetFrame(level);
                string methodName = frame.GetMethod().Name;
                string objectName = frame.GetMethod().ReflectedType.Name;
                int lineNum = frame.GetFileLineNumber();
                return String.Format("{0}:{1}({2})", objectName, methodName, lineNum);
            } catch {}
            return to_ret;
        }

        public override void ToLog(string msg)
        {
            ToLog(msg, LOG_LEVEL.INFO);
        }
        public override void ToLog(LOG_MESSAGE_ID msgID, string msg, LOG_LEVEL level){
            ToLog(msgID.ToString() + "=>" + msg, level);
        }
        public override void ToLog(string msg,LOG_LEVEL level)
        {
            if (ShouldLog(level))
            {
                // Repository and logger name are both the ID, which selects the repository
                // configured in the constructor.
                global::log4net.ILog logger = global::log4net.LogManager.GetLogger(mLogID, mLogID);
                // Every message goes out at log4net's Debug level, because level filtering has
                // already been done by ShouldLog.
                logger.Debug(msg);
            }
        }
        public override void LogDebug(string msg) { 
            if(ShouldLog(LOG_LEVEL.DEBUG)){
                msg = GetLastCallerDiagnostics() + " " + msg;
                ToLog(msg, LOG_LEVEL.DEBUG);
            }
        }
        public override void LogError(string msg) {
            if (ShouldLog(LOG_LEVEL.ERROR)) {
                msg = GetLastCallerDiagnostics() + " " + msg;
                ToLog(msg, LOG_LEVEL.ERROR);
            }
        }
        public override void LogInfo(string msg) {
            // ToLog repeats this check, so the result is the same whether or not this test runs.
            if (ShouldLog(LOG_LEVEL.INFO)) {
                ToLog(msg, LOG_LEVEL.INFO);
            }
        }
    }
}
