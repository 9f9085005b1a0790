/*
 * Logging contract with debug, info and error levels, where an error may carry an exception.
 */
using System;

namespace com.evvirio.prosigner.api.utils
{
    public interface ILogger
    {
        void Debug(string message);
        void Info(string message);
        void Error(string message, Exception ex = null);
    }
}
