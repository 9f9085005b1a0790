/*
 * Carries the inputs of one PKCS#7 signing call as settable properties: signer certificate, chain,
 * CRLs, hash or content, signing data, key label, a timestamp-signing delegate with its data, and
 * signed CMS bytes.
 */
using System.Collections.Generic;

using Org.BouncyCastle.X509;

namespace CyveZa
{
    public class PKCS7SignInput
    {
        public X509Certificate SigningCertificate { get; set; }
        public List<X509Certificate> CertificateChainList { get; set; }
        public List<X509Crl> CrlsList { get; set; }
        public byte[] Hash { get; set; }
        public byte[] Content { get; set; }
        public RenvaTec.SIGN_DATA SignData { get; set; }
        public string KeyLabel { get; set; }
        public System.Func<byte[], RenvaTec.SignHashResult> TimeSignMethod { get; set; }
        public CyveZa.TIME_SIGN_DATA TimeSignData { get; set; }
        public byte[] SignedCms { get; set; }
    }
}
