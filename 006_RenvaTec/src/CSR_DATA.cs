using System;

namespace RenvaTec
{
    /// <summary>
    /// Certificate Signing Request (CSR) Data
    /// </summary>
    public class CSR_DATA
    {
        /// <summary>
        /// Encoded Distinguished Name (DN) byte array
        /// </summary>
        public byte[] EncodedDN { get; set; }

        /// <summary>
        /// Enable Key Usage Extension flag
        /// </summary>
        public bool EnableKUExtension { get; set; } = false;

        /// <summary>
        /// Key Usage Flags (X509KeyUsageFlags) bit value e.g 0xb0 KeyEncipherment | DataEncipherment
        /// </summary>
        public int KUValue { get; set; }

        /// <summary>
        /// Enable Extended Key Usage Extension flag
        /// </summary>
        public bool EnableEKUExtension { get; set; } = false;

        /// <summary>
        /// Extended Key Usage Oids collection e.g BadIntegrityTimeStampOid
        /// <see cref="System.Security.Cryptography.Oid">_Security_Cryptography_Oid</see>
        /// </summary>
        public string[] EKUValue { get; set; }

        /// <summary>
        ///  Enable Subject Alternate Name (SAN) Extention flag
        /// </summary>
        public bool EnableSANExtension { get; set; }

        /// <summary>
        /// OtherName for Subject Alternate Name Extention
        /// </summary>
        public string SANOtherName { get; set; }

        /// <summary>
        /// RFC822Name for Subject Alternate Name Extention
        /// </summary>
        public string SANRfc822 { get; set; }

        /// <summary>
        /// Encoded DirectoryAddress for Subject Alternate Name Extention
        /// </summary>
        public byte[] SANDirectoryAddress { get; set; }
    }
}
