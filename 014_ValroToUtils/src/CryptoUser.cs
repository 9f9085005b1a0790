/*
 * Holds one user's authentication type and credential strings as plain settable properties,
 * without validation.
 */
namespace ValroTo.Utils
{
    public class CryptoUser
    {
        public AUTHENTICATION_TYPE AuthenticationType { get; set; }
        public string CUID { get; set; }
        public string PIN { get; set; }
        public string LdapPWD { get; set; }
        public string OTP { get; set; }

        public CryptoUser()
        {

        }
    }
}
