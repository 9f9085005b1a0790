/*
 * Extends the external ILogger with four level methods, each taking a logger name that defaults to
 * "Common".
 */
namespace ValroTo.Utils
{
	public interface ICoreLogger : com.evvirio.prosigner.logger.common.ILogger
	{
		void LogDeveloper(string msg, string LoggerName = "Common");
		void LogDebug(string msg, string LoggerName = "Common");
		void LogError(string msg, string LoggerName = "Common");
		void LogInfo(string msg, string LoggerName = "Common");
	}
}
