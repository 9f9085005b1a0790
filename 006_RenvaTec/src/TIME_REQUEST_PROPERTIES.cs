using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace RenvaTec
{
    /// <summary>
    /// Timestamp RFC 3161 timestamps
    /// </summary>
    public class TIME_REQUEST_PROPERTIES
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TIME_REQUEST_PROPERTIES()
        {
            // These defaults are fixed values shared by every instance, so callers that need a
            // distinct policy or a unique serial per timestamp must overwrite them.
            TSAPolicyID = "1.1.1.1.1";
            // The same seven bytes are assigned to every new instance; the serial is only unique
            // if the caller replaces it.
            SerialNum = new byte[7] { 0x2F, 0x2C, 0x81, 0x47, 0x97, 0x51, 0x0A };
            // The list order is SHA-256, SHA-384, SHA-512, which is the reverse of the precedence
            // order given in the property comment below.
            AllowedDigestAlgs = new List<Oid>() { new Oid("2.16.840.1.101.3.4.2.1"), new Oid("2.16.840.1.101.3.4.2.2"), new Oid("2.16.840.1.101.3.4.2.3") };
            // The time is taken once, at construction, so an instance that is reused keeps that
            // moment and does not refresh it.
            AccurateTime = DateTime.Now.ToUniversalTime();
        }

        /// <summary>
        /// Timestamp policy, default: 1.1.1.1.1
        /// </summary>
        public string TSAPolicyID { get; set; }

        /// <summary>
        /// Unique Serial number in bytes, example: new byte[7] { 0x2F, 0x2C, 0x81, 0x47, 0x97, 0x51, 0x0A };
        /// </summary>
        public byte[] SerialNum { get; set; }

        /// <summary>
        /// List of Allowed Hash Algorthim OIDs
        /// Default: High Precedence DigestAlgorithm: 2.16.840.1.101.3.4.2.3 (SHA512); 2.16.840.1.101.3.4.2.2 (SHA384); 2.16.840.1.101.3.4.2.1 (SHA256)
        /// </summary>
        public List<Oid> AllowedDigestAlgs { get; set; }

        /// <summary>
        /// Accurate Time in DateTime, default: DateTime.Now.ToUniversalTime()
        /// NOTE: This realtime should be fetched from secured microsecond accurst Network Time Protocol trusted resources
        /// </summary>
        public DateTime AccurateTime { get; set; }
    }
}
