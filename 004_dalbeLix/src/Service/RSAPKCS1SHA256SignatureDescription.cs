/*
 * Gives SignedXml the types for RSA PKCS#1 v1.5 signatures over SHA-256. The four names tell it
 * which key, digest, formatter and deformatter types to use, and the two overrides return objects
 * already set to SHA-256.
 */
using System.Security.Cryptography;

namespace dalbeLix.Service
{
    // rsa-sha256 for SignedXml: RSA PKCS#1 v1.5 over SHA-256.
    public class RSAPKCS1SHA256SignatureDescription : SignatureDescription
    {
        public RSAPKCS1SHA256SignatureDescription()
        {
            KeyAlgorithm = typeof(RSA).FullName;
            DigestAlgorithm = typeof(SHA256Managed).FullName;
            FormatterAlgorithm = typeof(RSAPKCS1SignatureFormatter).FullName;
            DeformatterAlgorithm = typeof(RSAPKCS1SignatureDeformatter).FullName;
        }

        public override AsymmetricSignatureFormatter CreateFormatter(AsymmetricAlgorithm key)
        {
            RSAPKCS1SignatureFormatter formatter = new RSAPKCS1SignatureFormatter(key);
            // Without a hash algorithm the formatter cannot build the DigestInfo and
            // CreateSignature fails; SHA256 matches the digest named above.
            formatter.SetHashAlgorithm("SHA256");
            return formatter;
        }

        public override AsymmetricSignatureDeformatter CreateDeformatter(AsymmetricAlgorithm key)
        {
            RSAPKCS1SignatureDeformatter deformatter = new RSAPKCS1SignatureDeformatter(key);
            // Verification must use the same hash as signing, or valid signatures will not check.
            deformatter.SetHashAlgorithm("SHA256");
            return deformatter;
        }
    }
}
