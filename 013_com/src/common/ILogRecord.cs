/*
 * Shape of one log entry read back: ID, text, type, level, time and CryptoUserID.
 */
using System;

namespace com.evvirio.prosigner.logger.common
{
    public interface ILogRecord{
        ulong LogID { get; set; }
        string Message { get; set; }
        LOG_TYPE Type { get; set; }
        LOG_LEVEL Level { get; set; }
        DateTime TimeStamp { get; set; }
        string CryptoUserID { get; set; }
    }
}
