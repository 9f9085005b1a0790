using System;

namespace RenvaTec
{
    /// <summary>
    /// RSA Signature Mode
    /// </summary>
    public enum RsaSigMode
    {
        /// <summary>
        /// No Version specified
        /// </summary>
        NONE,

        /// <summary>
        /// RSASSA-PKCS1-v1.5 as detailed in RFC 2437 (http://www.ietf.org/rfc/rfc2437.txt
        /// </summary>
        PKCS1,

        /// <summary>
        /// PSS version added in 2002 and detailed in PKCS#1 version 2 (RFC 2437)
        /// </summary>
        PSS
    }

    /// <summary>
    /// Signing supported digest algorithms
    /// </summary>
    public enum CTDigestAlg
    {
        /// <summary>
        /// SHA1
        /// </summary>
        SHA1,

        /// <summary>
        /// SHA256
        /// </summary>
        SHA256,

        /// <summary>
        /// SHA384
        /// </summary>
        SHA384,

        /// <summary>
        /// SHA512
        /// </summary>
        SHA512
    }

    /// <summary>
    /// Sign data parameters
    /// </summary>
    public class SIGN_DATA
    {
        /// <summary>
        /// Digest Algorithm for data message hashing
        /// </summary>
        public CTDigestAlg DigestAlg { get; set; }

        /// <summary>
        /// RSA Signature Mode
        /// </summary>
        public RsaSigMode RsaSigMode { get; set; }
    }
}
