using log4net;
using System;
using System.IO;
using System.Reflection;

namespace com.evvirio.prosigner.api.utils
{
    /// <summary>
    /// Logs through log4net using configuration from log4net.config in the working directory.
    /// </summary>
    public class APILogger : ILogger
    {
        private readonly ILog smLogger;
        private static APILogger smInstance;
        public static APILogger Instance()
        {
            if (smInstance == null)
            {
                // Runs once on first use; the check is not locked, so concurrent first calls may
                // configure twice. A host with no entry assembly (a test runner) configures this library's.
                log4net.Config.XmlConfigurator.Configure(log4net.LogManager.GetRepository(Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()), new FileInfo("log4net.config"));
                smInstance = new APILogger();
                smInstance.Info("New log4net instance started");
            }
            return smInstance;
        }

        private APILogger()
        {
            smLogger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType); ;
        }

        public void Debug(string message)
        {
            smLogger?.Debug(message);
        }

        public void Info(string message)
        {
            smLogger?.Info(message);
        }

        public void Error(string message, Exception ex = null)
        {
            smLogger?.Error(message, ex);
        }
    }
}
