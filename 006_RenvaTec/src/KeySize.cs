using System.Runtime.Serialization;

namespace RenvaTec
{
    /// <summary>
    /// Signing supported cryptographic key sizes
    /// </summary>
    [DataContract]
    public enum KeySize : uint
    {
        /// <summary>
        /// 1024 bits/128 bytes
        /// </summary>
        [EnumMember]
        KEY_RSA_1024 = 1024,

        /// <summary>
        /// 2048 bits/256 bytes
        /// </summary>
        [EnumMember]
        KEY_RSA_2048 = 2048,

        /// <summary>
        /// 3072 bits/384 bytes
        /// </summary>
        [EnumMember]
        KEY_RSA_3072 = 3072,

        /// <summary>
        /// 4086 bits/512 bytes
        /// </summary>
        [EnumMember]
        KEY_RSA_4096 = 4096,

        /// <summary>
        /// K-233
        /// </summary>
        [EnumMember]
        KEY_ECC_224 = 224,

        /// <summary>
        /// P-256
        /// </summary>
        [EnumMember]
        KEY_ECC_256 = 256,

        /// <summary>
        /// P-384
        /// </summary>
        [EnumMember]
        KEY_ECC_384 = 384
    }
}
