using com.evvirio.prosigner.logger.common;
using System;
using System.Collections.Generic;

namespace com.evvirio.prosigner.logger.csv
{
    /// <summary>
    /// Read returns made-up signing records and does not open mLogFilePath.
    /// </summary>
    public class CSVLogConsumer : ILogConsumer
    {
        private string mLogFilePath = null;
        private uint mBufferSize = 100;
        public CSVLogConsumer(string mLogFilePath,uint mBufferSize = 100)
        {
            this.mLogFilePath = mLogFilePath;
            // The buffer size is capped at 1000, so each Read returns at most 1000 records.
            if (mBufferSize > 1000) {
                mBufferSize = 1000;
            }
            this.mBufferSize = mBufferSize;
        }
        /// <summary>
        /// startPos is ignored, and the IDs always count from 0 up to mBufferSize minus 1.
        /// </summary>
        public List<ILogRecord> Read(ulong startPos)
        {
            List<ILogRecord> to_ret = new List<ILogRecord>((int)mBufferSize);
            for (int i = 0; i < (int)mBufferSize; i++) {
                to_ret.Add(new LogRecord() {
                    LogID = (ulong)i,
                    Level = LOG_LEVEL.DBUG,
                    Type = LOG_TYPE.SIG_SUCCESS,
                    Message = "Sig success  " + i.ToString() + ".pdf",
                    TimeStamp = DateTime.Now,
                    CryptoUserID = "signer1"
                });
            }

            return to_ret;
        }
    }
}
