using com.evvirio.prosigner.logger.common;
using System;
using System.Collections.Generic;
using System.IO;

namespace com.evvirio.prosigner.logger.csv
{
    /// <summary>
    /// Reads back the lines that CSVLogLogger writes to mLogFilePath ("timestamp, message").
    /// </summary>
    public class CSVLogConsumer : ILogConsumer
    {
        private string mLogFilePath = null;
        private uint mBufferSize = 100;
        public CSVLogConsumer(string logFilePath,uint bufferSize = 100)
        {
            this.mLogFilePath = logFilePath;
            // The buffer size is capped at 1000, so each Read returns at most 1000 records.
            if (bufferSize > 1000) {
                bufferSize = 1000;
            }
            this.mBufferSize = bufferSize;
        }
        /// <summary>
        /// startPos is the number of the first line to read, and each record's LogID is its line
        /// number, so the next Read starts after the last LogID.
        /// </summary>
        public List<ILogRecord> Read(ulong startPos)
        {
            List<ILogRecord> to_ret = new List<ILogRecord>((int)mBufferSize);
            // The logger's MinimalLock keeps the file open only while writing, so it is read shared.
            using (StreamReader reader = new StreamReader(new FileStream(mLogFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
            {
                string line;
                for (ulong i = 0; to_ret.Count < (int)mBufferSize && (line = reader.ReadLine()) != null; i++) {
                    if (i < startPos) {
                        continue;
                    }
                    int sep = line.IndexOf(", ");
                    string message = sep < 0 ? line : line.Substring(sep + 2);
                    to_ret.Add(new LogRecord() {
                        LogID = i,
                        Type = message.StartsWith(LOG_MESSAGE_ID.SIGN_SUCCESS + "=>") ? LOG_TYPE.SIG_SUCCESS : LOG_TYPE.OTHER,
                        Message = message
                    });
                }
            }

            return to_ret;
        }
    }
}
