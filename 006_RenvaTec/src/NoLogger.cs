using Microsoft.Extensions.Logging;
using System;

namespace RenvaTec
{
    /// <summary>
    /// Implementation
    /// </summary>
    public class NoLogger : ILogger
    {
        /// <summary>
        /// Begin Scope
        /// </summary>
        public IDisposable BeginScope<TState>(TState state) => null;

        /// <summary>
        /// Is Enabled
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => false;

        /// <summary>
        /// Log Message
        /// </summary>
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {

        }
    }
}
