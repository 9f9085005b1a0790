using System.Security.Cryptography.X509Certificates;

namespace dalbeLix.Common
{
    class nKey
    {
        // A certificate from a .p12 file, used for XML signing in place of the store's when isUserP12 is set.
        internal static bool isUserP12 = false;
        internal static X509Certificate2 certP12;
    }
}
