namespace CyveZa.Classes
{
    /// <summary>
    /// Options set with CSign.SetGlobalOption, with the type of value each takes.
    /// </summary>
    public enum GLOBAL_OPTIONS
    {
        /// <summary>bool</summary>
        IS_SESSION_CACHE_ENABLED,
        /// <summary>bool</summary>
        ENABLE_PIN_BLOCK_POLICY,
        /// <summary>int</summary>
        MAX_CONSECUTIVE_ERR_LOGIN_NUMBER,
        /// <summary>int</summary>
        ERR_LOGIN_BLOCK_TIMESPAN_MINUTES,
        /// <summary>int, milliseconds</summary>
        TIME_SPAN_CLEAR_SESSION,
        /// <summary>Action&lt;string&gt;, called with the certId of a blocked signer</summary>
        BLOCK_SIGNER_EVENT
    }
}
