using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace RenvaTec
{
    /// <summary>
    /// Certificate inputs
    /// </summary>
    public class CERT_DATA
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CERT_DATA()
        {
            // Starts as an empty array so callers can enumerate the chain without a null check;
            // callers can still set the property to null later.
            CertChain = Array.Empty<X509Certificate2>();
        }

        /// <summary>
        /// REQUIRED NOT NULL: Signing certificate
        /// </summary>
        public X509Certificate2 SignCert { get; set; }

        /// <summary>
        /// Set TRUE to build and include certificate chain in PKCS9 signature and during validation
        /// </summary>
        public bool BuildChain { get; set; }

        /// <summary>
        /// Intermediate CA + CA certificate chain for verifying the signing certificate, can include root CA certificate
        /// </summary>
        public X509Certificate2[] CertChain { get; set; }

        /// <summary>
        /// Set TRUE to build and include CRL in PKCS9 signature and during validation
        /// </summary>
        public bool BuildCRL { get; set; }

        /// <summary>
        /// List of CRLs, use this if BuildCRL flag is FALSE
        /// </summary>
        public List<byte[]> Crls { get; set; }
    }
}
