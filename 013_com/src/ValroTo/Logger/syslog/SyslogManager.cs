/*
 * Test sets up logging in code on the root of log4net's default repository. It attaches a
 * size-rolling file appender writing sample_log4net.txt in the temp folder and an in-memory
 * appender, sets the root level to Info, and logs one Info line through the logger "test". Each
 * call adds another pair of appenders, so a repeated call writes later messages more than once.
 */
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace ValroTo.Logger.syslog
{
    public class SyslogManager
    {
        public void Test()
        {

            Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository();

            PatternLayout patternLayout = new PatternLayout();
            patternLayout.ConversionPattern = "%date [%thread] %-5level %logger - %message%newline";
            // Properties take effect only after ActivateOptions, so it must follow the settings
            // and come before the object is used.
            patternLayout.ActivateOptions();

            RollingFileAppender roller = new RollingFileAppender();
            roller.AppendToFile = false;
            roller.File = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sample_log4net.txt");
            roller.Layout = patternLayout;
            roller.MaxSizeRollBackups = 5;
            roller.MaximumFileSize = "1GB";
            roller.RollingStyle = RollingFileAppender.RollingMode.Size;
            roller.StaticLogFileName = true;
            roller.ActivateOptions();
            hierarchy.Root.AddAppender(roller);

            MemoryAppender memory = new MemoryAppender();
            memory.ActivateOptions();
            hierarchy.Root.AddAppender(memory);

            hierarchy.Root.Level = log4net.Core.Level.Info;
            // Marks the repository as configured so that its loggers emit events.
            hierarchy.Configured = true;

            log4net.ILog log = log4net.LogManager.GetLogger("test");
            log.Info("SSS");
        }
    }
}
