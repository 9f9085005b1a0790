using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace RenvaTec
{
    /// <summary>
    /// This context container class for XML signing.
    /// </summary>
    public class XML_SIG_CONTEXT
    {
        /// <summary>
        /// Signing certificate
        /// </summary>
        public X509Certificate2 SignCertificate { get; set; }

        /// <summary>
        /// Specifies the canonicalization method to use.
        /// </summary>
        public string CanonicalizationMethod { get; set; } = "http://www.w3.org/2001/10/xml-exc-c14n#";

        /// <summary>
        /// This data object identifier is required when using Enveloped or Enveloping xml signatures and should be unique in the document.
        /// </summary>
        public string DataObjectId { get; set; } = null;

        /// <summary>
        /// The X509SubjectName node should be in the xml document.
        /// </summary>
        public bool SubjectNameInKeyData { get; set; } = true;

        /// <summary>
        /// Specifies if we should preserve all Xml Declaration and Xml file formatting such as spacing/newlines.
        /// </summary>
        public bool PreserveWhitespace { get; set; }

        /// <summary>
        /// The xml encoding should match the specified encoding in the <c>&lt;?xml?&gt;</c> tag.
        /// </summary>
        public Encoding XmlEncoding { get; set; }

        /// <summary>
        /// The actual xml to sign.
        /// </summary>
        public byte[] Xml { get; set; }

        /// <summary>
        /// This is the hash of the signed xml, which is used for smartid signing.
        /// </summary>
        public byte[] Hash { get; set; }

        /// <summary>
        /// Specify the extensions that you want to include in your signature.
        /// </summary>
        public XADES_SIG_LEVEL SigLevel { get; set; }

        /// <summary>
        /// The algorithm to use to sign.
        /// </summary>
        public CTDigestAlg DigestAlg { get; set; }

        /// <summary>
        /// Certificate data with optional chain and CRLs, kept separate from SignCertificate above.
        /// </summary>
        public CERT_DATA CertData { get; set; }

        /// <summary>
        /// Whether to include signing time (in UTC) into the SignedProperties element.
        /// </summary>
        public bool AddSigningTimeElement { get; set; }

        /// <summary>
        /// Detached, Enveloping or Enveloped; the last two also need a unique DataObjectId.
        /// </summary>
        public XmlSignatureType SignatureType { get; set; }

        /// <summary>
        /// Optional callback that turns bytes into a timestamp token; the value is null unless set.
        /// </summary>
        public Func<byte[], SignHashResult> TimestampDelegate { get; set; }

        /// <summary>
        /// Callback that signs Hash through a token or card.
        /// </summary>
        public Func<byte[], SignHashResult> SignHashDelegate { get; set; }
    }

    /// <summary>
    /// Where the signature sits relative to the signed XML; Detached is the default (0).
    /// </summary>
    public enum XmlSignatureType
    {
        /// <summary>
        /// The signature is kept apart from the content it covers.
        /// </summary>
        Detached,
        /// <summary>
        /// The signed content is placed inside the signature.
        /// </summary>
        Enveloping,
        /// <summary>
        /// The signature is placed inside the signed document.
        /// </summary>
        Enveloped
    }

    /// <summary>
    /// This class represents the verification results of an XML signature.
    /// </summary>
    public class XML_VERIFICATION_RESULT
    {
        /// <summary>
        /// Whether the xml signature is valid.
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// The type of XADES signature this represents.
        /// </summary>
        public XADES_SIG_LEVEL SigLevel { get; set; }

        /// <summary>
        /// A human readable reason for why it failed (if it did).
        /// </summary>
        public string VerificationText { get; set; }

        /// <summary>
        /// Certificate that produced the signature.
        /// </summary>
        public X509Certificate2 SigningCert { get; set; }
    }
}
