/*
 * Fits a token into the shared SignatureFactory. The base constructor picks the algorithm from
 * certData.SignCert and SignData, and the base calculator hands the gathered bytes to Sign. Any
 * SignRaw result other than SUCCESS becomes an exception.
 */
using System.Security.Cryptography;
using RenvaTec;

namespace CyveZa.Classes
{
    /// <summary>
    /// Hashes the bytes to sign and signs the hash on the PKCS#11 token through CSign.SignRaw.
    /// </summary>
    public class Pkcs11SignatureFactory : SignatureFactory
    {
        private readonly CRED_DATA _credData;
        private readonly CERT_DATA _certData;

        public Pkcs11SignatureFactory(CRED_DATA credData, CERT_DATA certData, SIGN_DATA signData) : base(certData.SignCert, signData)
        {
            _credData = credData;
            _certData = certData;
        }

        protected override byte[] Sign(byte[] data)
        {
            // The token receives only the digest, never the full data.
            var (result, signature) = new CSign().SignRaw(_credData, _certData, SignData, data.ComputeHash(SignData.DigestAlg));
            if (result != CTResult.SUCCESS)
                throw new CryptographicException("Token signing failed: " + result);
            return signature;
        }
    }
}
