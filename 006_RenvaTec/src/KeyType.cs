using System.Runtime.Serialization;

namespace RenvaTec
{
    /// <summary>
    /// Signing supported asymmetric cryptographic algorithms
    /// </summary>
    [DataContract]
    public enum KeyType : uint
    {
        /// <summary>
        /// Most widely supported asymmetric cryptographic algorithm 
        /// </summary>
        [EnumMember]
        RSA = 0x00000001,

        /// <summary>
        /// <a href="https://en.wikipedia.org/wiki/Elliptic-curve_cryptography">Elliptic Curve Cryptography</a> 
        /// </summary>
        [EnumMember]
        ECC = 0x00000002
    }
}
