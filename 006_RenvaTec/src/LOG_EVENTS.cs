namespace RenvaTec
{
    /// <summary>
    /// Enumeration of log events
    /// </summary>
    public enum LOG_EVENTS
    {
        /// <summary>
        /// General event
        /// </summary>
        GENERAL = 1,

        /// <summary>
        /// Old session removed
        /// </summary>
        OLD_SESSION_REMOVED,

        /// <summary>
        /// Device unit found
        /// </summary>
        UNIT_FOUND,

        /// <summary>
        /// Successfully signed
        /// </summary>
        SIGNED_SUCCESSFULLY,

        /// <summary>
        /// Session Opened
        /// </summary>
        OPEN_SESSION
    }
}
