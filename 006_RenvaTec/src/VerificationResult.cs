using System;
using System.Security.Cryptography.X509Certificates;

namespace RenvaTec
{

    /// <summary>
    /// verification result data
    /// </summary>
    public class VerificationResult
    {
        /// <summary>
        /// name of the signature field
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// Returns whether the signed document has been modified or not
        /// </summary>
        public bool IsUnmodified { get; set; }

        /// <summary>
        /// Raw encoded bytes of the signing certificate, so callers must load it into a certificate
        /// object themselves before inspecting it.
        /// </summary>
        public byte[] SignCertificate { get; set; }

        /// <summary>
        /// signing certificate chain
        /// </summary>
        public X509Chain SignCertificateChain { get; set; }

        /// <summary>
        /// returns whether the signing certificate is revoked or not.
        /// </summary>
        public bool PdfRevocationArchivalRevoked { get; set; }

        /// <summary>
        /// name of the digest algorithm.
        /// </summary>
        public string DigestAlgorithm { get; set; }

        /// <summary>
        /// Kept separate from DigestAlgorithm; both are plain strings with no enforced format.
        /// </summary>
        public string HashAlgorithm { get; set; }

        /// <summary>
        /// Name of the signature algorithm as a plain string.
        /// </summary>
        public string SignatureAlgorithm { get; set; }

        /// <summary>
        /// Signing time as reported by the signature; its DateTimeKind is not fixed here.
        /// </summary>
        public DateTime SignDate { get; set; }

        /// <summary>
        /// ISign.VerifyCMS_Complete treats a signature as valid only when this and IsUnmodified are
        /// both true.
        /// </summary>
        public bool SignatureCoversWholeDocument { get; set; }
    }
}
