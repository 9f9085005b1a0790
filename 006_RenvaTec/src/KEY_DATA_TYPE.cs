namespace RenvaTec
{
    /// <summary>
    /// key data type 
    /// </summary>
    public enum KEY_DATA_TYPE
    {
        /// <summary>
        /// Private Key
        /// </summary>
        PRIVATE,
        /// <summary>
        /// Public Key
        /// </summary>
        PUBLIC,
        /// <summary>
        /// Certificate
        /// </summary>
        CERTIFICATE
    }

}
