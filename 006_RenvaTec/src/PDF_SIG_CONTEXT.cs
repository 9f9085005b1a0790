using System;
using System.Security.Cryptography.X509Certificates;

namespace RenvaTec
{
    /// <summary>
    /// Enumerates the various ways in which formfields can be created/manipulated.
    /// </summary>
    public enum PDF_FIELD_USE
    {
        /// <summary>Create new field with a name that is automatically generated (?)</summary>
        CREATE_NEW_FIELD_DEFAULT_NAME,
        /// <summary>Create a new field with the specified name</summary>
        CREATE_NEW_FIELD_WITH_NAME,
        /// <summary>Use the field with the specified name</summary>
        USE_EXISTING_FIELD
    };

    /// <summary>
    /// An enum that declares encryption type ways.
    /// </summary>
    public enum EncryptionTypes
    {
        /// <summary>No encryption</summary>
        None = default,
        /// <summary>Certificate based encryption <see cref="PDF_SIG_CONTEXT.EncryptionCertificates"/></summary>
        Certificate,
        /// <summary><see cref="PDF_SIG_CONTEXT.UserPassword"/></summary>
        UserPassword,
        /// <summary><see cref="PDF_SIG_CONTEXT.OwnerPassword"/></summary>
        OwnerPassword,
        /// <summary>Both passwords.</summary>
        BothPasswords
    }

    /// <summary>
    /// Carries PDF signing options in and results out: Hash holds the digest to sign, PDF holds the
    /// signed document.
    /// </summary>
    public class PDF_SIG_CONTEXT
    {
        /// <summary>
        /// ETSI.CAdES.detached
        /// </summary>
        public const string SIG_FILTER_ETSI_CADES = "ETSI.CAdES.detached";
        /// <summary>
        /// adbe.pkcs7.detached
        /// </summary>
        public const string SIG_FILTER_ADOBE_DETACHED_PKCS7 = "adbe.pkcs7.detached";

        /// <summary>
        /// Initialize signature sizes to some default value. This will be adjusted when we actually sign it if there is a larger signature.
        /// </summary>
        public PDF_SIG_CONTEXT()
        {
            // A reserved size of 30000 bytes for the embedded signature; the comment above says it
            // is adjusted when the real signature is larger.
            EstimatedSignatureSize = 30000;
        }

        /// <summary>
        /// Different ways to use/create a formfield.
        /// </summary>
        public PDF_FIELD_USE FieldGeneration { get; set; }

        /// <summary>
        /// Name of the current signature; only used with <see cref="PDF_FIELD_USE.CREATE_NEW_FIELD_WITH_NAME"/> or <see cref="PDF_FIELD_USE.USE_EXISTING_FIELD"/>.
        /// </summary>
        public string[] FieldNames { get; set; } = Array.Empty<string>();

        /// <summary>
        /// Set to True to encrypt the pdf.
        /// </summary>
        public bool Encrypt { get; set; } = false;

        /// <summary>
        /// For signatures that are not the first in the doc, this needs to be set to True to preserve the previous versions of the pdf/signatures.
        /// </summary>
        public bool AppendMode { get; set; } = true;

        /// <summary>
        /// Sub Filter of the PDF Signature mechanism that the Adobe PDF Reader should use.
        /// </summary>
        public string PDFSigSubFilter { get; set; } = SIG_FILTER_ETSI_CADES;

        /// <summary>
        /// This contains the message digest of the signed byte range.
        /// </summary>
        public byte[] Hash { get; set; }

        /// <summary>
        /// This contains the signed verion of the PDF.
        /// </summary>
        public byte[] PDF { get; set; }

        /// <summary>
        /// An integer denoting the estimated size of the signature.
        /// </summary>
        public int EstimatedSignatureSize { get; set; }

        /// <summary>
        /// Encryption Algorithm used for encryption.
        /// </summary>
        public EncryptionTypes EncryptionType { get; set; }

        /// <summary>
        /// Encryption cerificates (for public key encryption)
        /// </summary>
        public X509Certificate2[] EncryptionCertificates { get; set; }

        /// <summary>
        /// Password for opening the PDF; meant to be used when EncryptionType is UserPassword or
        /// BothPasswords.
        /// </summary>
        public string UserPassword { get; set; }


        /// <summary>
        /// Password granting owner permissions; meant to be used when EncryptionType is
        /// OwnerPassword or BothPasswords.
        /// </summary>
        public string OwnerPassword { get; set; }
    }
}
