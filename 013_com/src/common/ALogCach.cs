using System;
using System.Collections.Generic;

namespace com.evvirio.prosigner.logger.common
{
    /// <summary>
    /// Cache of loggers keyed by their ID.
    /// </summary>
    interface ILogCach
    {
        ILogger GetLogger(string id);
        ICollection<ILogger> GetAllLoggers();
        bool SetLogger(ILogger logger);
    }

    public abstract class ALogCach : ILogCach
    {
        /* This is our log cach. it will store the loggers with their id as identifier.
         * we can call log cach and pass the logger id to get/set our log object
         */
        protected IDictionary<string, ILogger> mCach = new Dictionary<string, ILogger>();
        public ICollection<ILogger> GetAllLoggers() {
            return mCach.Values;
        }
        /// <summary>
        /// Throws both for a null ID and for an unknown one, so callers use the exception to detect
        /// a miss.
        /// </summary>
        public ILogger GetLogger(string id)
        {
            if (id == null) {
                throw new Exception("Invalid Logger ID");
            }
            ILogger logger = null;
            try
            {
                // A missing key throws KeyNotFoundException, and that case is turned into null.
                logger = mCach[id];
            }
            catch
            {
                logger = null;
            }
            if (logger == null) {
                throw new Exception("Logger not found");
            }
            return logger;
        }
        /// <summary>
        /// Replaces any logger already stored under the same ID and returns true on success.
        /// </summary>
        public bool SetLogger(ILogger logger) {
            if (logger == null || logger.GetID() == null) {
                throw new Exception("Unable to set logger, Invalid Logger(null)");
            }
            try {
                // The indexer assignment would replace the entry anyway, so the Remove only makes
                // the replace explicit.
                mCach.Remove(logger.GetID());
                mCach[logger.GetID()] = logger;
            } catch(Exception e) {
                throw new Exception("Unable to set logger: " + e.Message);
            }
            return true;
        }
    }
}
