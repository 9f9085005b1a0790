using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace RenvaTec
{
    /// <summary>
    /// Interface to deal with package signing, basically the FDO package
    /// </summary>
    public interface IPackageSign
    {
        /// <summary>
        /// Method to sign the FDO package.
        /// </summary>
        byte[] Sign(byte[] document, X509Certificate2 cert, RSA rsa, CTDigestAlg digestAlg);

        /// <summary>
        /// Verifies the signed FDO package.
        /// </summary>
        List<VerificationResult> VerifySignature(byte[] document);
    }
}
