/*
 * Declares the message IDs that callers put in front of log text, a record type, and a plain
 * record class that implements ILogRecord. Records are built by CSVLogConsumer when it reads log
 * lines back.
 */
using System;

namespace com.evvirio.prosigner.logger.common
{
    /// <summary>
    /// ToLog(msgID, msg, level) writes the member name rather than the number, for example
    /// "SIGN_SUCCESS=&gt;text", so renaming a member changes the log text and what readers match
    /// on.
    /// </summary>
    public enum LOG_MESSAGE_ID
    {
        GENERAL = 0,
        TOKEN_CONTEXT = 1,
        INTERNAL_CA = 2,
        HSM_TOKEN = 3,
        SESSION = 4,
        API_LOGIN = 5,
        API_LOGOUT = 6,
        CRYPTO_USER_LOGIN = 7,
        EXCEPTION = 8,
        GET_CLIENT_CONFIG = 9,
        LOGOUT = 10,
        LOGIN = 11,
        API_LOGIN_FAILURE = 12,
        STATUS = 13,
        FAST_SIGN = 14,
        SESSION_TABLE = 15,
        SIGN_JSON = 16,
        SIGNATURE_FAILD = 17,
        SIGN_SUCCESS = 18,
        SIGN_UPLOAD = 19,
        HSM_DEVICE = 20,
        CONFIG = 21,
        MAILER = 22,
        SIGN = 23,
        SAM_AUTH = 24,
        SYNC_REQUEST = 25,
        INVALID_SYNC_REQUEST = 26,
        SYNC_INFO = 27,
        PARAM_CHECK = 28,
        API_LOGIN_WITH_TOKEN = 29,
        SIGNER_CORE_LIB = 30,
        FATAL_ERROR = 31,
        ALARAM = 32,
        SIGN_ASYNC_SUCCESS = 33,
        SIGN_ASYNC_FAILD = 34,
        READ_SERVICE = 35,
    }
    /// <summary>
    /// CSVLogConsumer sets SIG_SUCCESS for a line whose message starts with "SIGN_SUCCESS=&gt;",
    /// and OTHER for every other line.
    /// </summary>
    public enum LOG_TYPE
    {
        SIG_SUCCESS = 0,
        OTHER = 1
    }

    public class LogRecord: ILogRecord
    {
        public ulong LogID { get; set; }
        public string Message { get; set; }
        public LOG_TYPE Type { get; set; }
        public LOG_LEVEL Level { get; set; }
        public DateTime TimeStamp { get; set; }
        public string CryptoUserID { get; set; }
        public override string ToString()
        {
            // TimeStamp is formatted with the current culture's default DateTime format.
            return String.Format("LogID:{0},Message:{1},Type:{2},Level:{3},TimeStamp:{4},CryptoUserID:{5}",LogID,Message,Type,Level,TimeStamp,CryptoUserID);
        }

    }
}
