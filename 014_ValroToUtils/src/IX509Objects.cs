/*
 * Get and set contract holding a BouncyCastle signing certificate and its chain as a list of
 * BouncyCastle certificates.
 */
using Org.BouncyCastle.X509;
using System.Collections.Generic;

namespace ValroTo.Utils
{
    
    public interface IX509Objects
    {
        X509Certificate GetSigningCertificate();
        void SetSigningCertificate(X509Certificate cert);
        List<X509Certificate> GetSigningCertificateChain();
        void SetSigningCertificateChain(List<X509Certificate> chain);
    }

}
