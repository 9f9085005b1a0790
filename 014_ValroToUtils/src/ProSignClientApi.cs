/*
 * Wraps SignatureSettings in messages for reading and saving signature settings. Each wrapper
 * starts with a new default settings object, so the member is never null after construction.
 */
using com.valroto.utils.models;
using System.Security.Claims;

namespace ValroTo.Utils
{
    #region SignatureSettings

    public class GET_SIGSETTINS_OUT : MESSAGE_IN
    {
        public SignatureSettings sigSettings = new SignatureSettings();
    }

    public class SET_SIGSETTINS_IN 
    {
        public SignatureSettings SignatureSettings = new SignatureSettings();
    }

    public class SET_SIGSETTINS_OUT : MESSAGE_OUT
    {
    }
    #endregion
}
