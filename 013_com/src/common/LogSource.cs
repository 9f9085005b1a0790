/*
 * Fixed logger IDs; LoggerManager.GetLogger() uses DEFAULT_LOG_FILE_NAME when no default ID has
 * been set.
 */
namespace com.evvirio.prosigner.logger.common
{
    public class LogSource
    {
        public const string DEFAULT_LOG_FILE_NAME = "ps-default";
        public const string ADMIN_LOG_FILE_NAME = "ps-admin";
        public const string API_LOG_FILE_NAME = "ps-api";
        public const string SYNC_LOG_FILE_NAME = "ps-sync";
        public const string FE_LOG_FILE_NAME = "ps-frontend";
    }
}
