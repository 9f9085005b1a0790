using System;

namespace RenvaTec.Exceptions
{
    /// <summary>
    /// Exception that carries a CTResult so a failure can be returned as a status code.
    /// </summary>
    public class SignException : Exception
    {
        /// <summary>
        /// Only the result is stored; the exception message stays at the base default.
        /// </summary>
        public SignException(CTResult result) => Result = result;

        /// <summary>
        /// Result that has no associated win32 error code.
        /// </summary>
        public CTResult Result { get; }
    }
}
