using System;

namespace com.evvirio.prosigner.api.utils
{
    public interface ILogger
    {
        void Debug(string message);

        void Info(string message);

        /// <summary>
        /// The exception is optional and defaults to null.
        /// </summary>
        void Error(string message, System.Exception ex = null);
    }
}
