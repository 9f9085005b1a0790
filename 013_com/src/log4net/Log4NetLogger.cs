/*
 * Writes messages to logHome\id.log through a log4net repository named after the logger ID, each
 * line holding the date, the thread and the message. The constructor builds a rolling file
 * appender that appends, flushes every line, rolls by date and locks the file only while writing,
 * then configures the repository with that appender. All ToLog overloads funnel into ToLog(msg,
 * level), which filters with ShouldLog and emits through log4net. LogDebug and LogError add the
 * calling class, method and line number in front of the message.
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
    public class Log4NetLogger : ALogger
    {
        /// <summary>
        /// The date is day/abbreviated month/year with milliseconds after a comma, followed by a
        /// tab and the thread name in brackets.
        /// </summary>
        static string mPattern = "%date{dd/MMM/yyyy HH:mm:ss,fff}\t[%thread] %message%newline";
        private LevelMatchFilter mFilter = null;
        private RollingFileAppender mAppender = null;
        public Log4NetLogger(string id, string logHome,LOG_LEVEL level = LOG_LEVEL.WARN) : base(id) {
            MaxLogLevel = level;
            mFilter = new LevelMatchFilter();
            mFilter.LevelToMatch = global::log4net.Core.Level.All;
            mFilter.ActivateOptions();

            mAppender = new RollingFileAppender();
            // The file name is the logger ID plus ".log", joined to logHome with a backslash.
            mAppender.File = String.Format("{0}\\{1}", logHome,mLogID + ".log");
            mAppender.ImmediateFlush = true;
            mAppender.AppendToFile = true;
            mAppender.RollingStyle = RollingFileAppender.RollingMode.Date;
            // When the file rolls, this pattern is added to its name, and its spaces and dashes
            // appear literally in that name.
            mAppender.DatePattern = "-yyyy - MM - dd";
            mAppender.LockingModel = new FileAppender.MinimalLock();
            mAppender.Name = String.Format("{0} Appender", mLogID);
            mAppender.AddFilter(mFilter);
            mAppender.Layout = new PatternLayout(mPattern);
            mAppender.ActivateOptions();

            global::log4net.Repository.ILoggerRepository rep = null;
            // A lookup of a missing repository throws; the catch maps that to null so the
            // repository is created below.
            try { rep = global::log4net.Core.LoggerManager.GetRepository(id);} catch { rep = null; }
            if(rep == null) {
                rep = global::log4net.Core.LoggerManager.CreateRepository(mLogID);
            }
            // Building the logger again for the same ID replaces the appender it added before.
            rep.ResetConfiguration();
            BasicConfigurator.Configure(rep, mAppender);
        }
        /// <summary>
        /// Reads frame 2 of the current stack, the code that called LogDebug or LogError, as
        /// "Class:Method(line)". The line is 0 when no symbol file is present, and any failure
        /// yields an empty string, which leaves the message starting with a space.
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
            // ShouldLog is the only level check, since every message that passes it is written.
            if (ShouldLog(level))
            {
                // Fetches the logger named after the ID from the repository of the same name set
                // up in the constructor.
                global::log4net.ILog logger = global::log4net.LogManager.GetLogger(mLogID, mLogID);
                // All messages use log4net's Debug level whatever their LOG_LEVEL, so the level
                // does not appear in the line.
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
            if (ShouldLog(LOG_LEVEL.INFO)) {
                ToLog(msg, LOG_LEVEL.INFO);
            }
        }
    }
}
