using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using RenvaTec;

namespace CyveZa.Classes
{
    /// <summary>
    /// Signs with the private key that belongs to the certificate itself (its key store: CNG on Windows).
    /// ECDSA signatures come out DER encoded, as in CMS.
    /// </summary>
    public class CngSignatureFactory : SignatureFactory
    {
        private readonly X509Certificate2 _certificate;

        public CngSignatureFactory(X509Certificate2 certificate, SIGN_DATA signData) : base(certificate, signData)
        {
            _certificate = certificate;
        }

        protected override byte[] Sign(byte[] data)
        {
            var hashAlg = new HashAlgorithmName(SignData.DigestAlg.ToString());
            using (var rsa = _certificate.GetRSAPrivateKey())
            {
                if (rsa != null)
                    return rsa.SignData(data, hashAlg, SignData.RsaSigMode == RsaSigMode.PSS ? RSASignaturePadding.Pss : RSASignaturePadding.Pkcs1);
            }
            using (var ecdsa = _certificate.GetECDsaPrivateKey())
                return CryptoUtils.EncodeEccSignature(ecdsa.SignData(data, hashAlg));
        }
    }
}
