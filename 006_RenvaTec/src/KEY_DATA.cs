using System;

namespace RenvaTec
{
    /// <summary>
    /// Object to create a key data
    /// </summary>
    public class KEY_DATA
    {
        #region SOFT CENTRAL DATA RELATED PARAMETERS
        /// <summary>
        /// PKCS11 Asymmetric private key label
        /// </summary>
        public string PrvKeyLabel { get; set; }

        /// <summary>
        /// PKCS11 Asymmetric public key label
        /// </summary>
        public string PubKeyLabel { get; set; }

        /// <summary>
        /// [data for soft certificate] - Encoded modulus byte array
        /// </summary>
        public byte[] Modulus { get; set; }

        /// <summary>
        /// [data for soft certificate] - Encoded exponent byte array
        /// </summary>
        public byte[] Exponent { get; set; }

        /// <summary>
        /// [data for soft certificate] - Encoded cert byte array
        /// </summary>
        public byte[] Certificate { get; set; }

        /// <summary>
        /// Base64 encoded data for soft certificate
        /// </summary>
        public string SoftCardData { get; set; }

        /// <summary>
        /// Base64 encoded SHA256 hash of the softCert using SoftCardData
        /// </summary>
        public string SoftCardHash { get; set; }
        #endregion

        #region KEYWARE CENTRAL DATA RELATED PARAMETERS
        /// <summary>
        /// Base64 encoded data for symmetric key
        /// </summary>
        public string KeyData { get; set; }

        /// <summary>
        /// Base64 encoded SHA256 hash of the symmetric key using KeyData
        /// </summary>
        public string KeyHash { get; set; }
        #endregion

        /// <summary>
        /// Partition/Keystore label which is mentioned in C_GenerateRandom/C_InitToken
        /// </summary>
        public string PartitionLabel { get; set; }
    }
}
