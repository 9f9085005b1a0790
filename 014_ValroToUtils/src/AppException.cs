/*
 * Exception that carries an ACTION_RESULT and uses its text as the message, so callers can catch
 * it and read the code.
 */
using System;

namespace ValroTo.Utils
{
    public class AppException : Exception
    {

        public AppException(ACTION_RESULT result) : base(result.ToString()) {
            ActionResult = result;
        }

        public ACTION_RESULT ActionResult { get; set; }
    }
}
