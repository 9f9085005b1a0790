namespace RenvaTec
{
    /// <summary>
    /// PKCS11 Asymmetric Public Key user template attributes
    /// </summary>
    public class PUB_USER_TEMPLATE
    {
        /// <summary>
        /// PKCS11 Asymmetric public key label
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// PKCS11 Asymmetric key type algorithm, default KeyType RSA
        /// </summary>
        public KeyType KeyType { get; set; } = KeyType.RSA;

        /// <summary>
        /// Key size default 2048
        /// </summary>
        public KeySize KeySize { get; set; } = KeySize.KEY_RSA_2048;

        /// <summary>
        /// CK_TRUE if key supports encryption (RSA)
        /// </summary>
        public bool? Encrypt { get; set; }

        /// <summary>
        /// CK_TRUE if key supports key wrapping (key can wrap other keys)
        /// </summary>
        public bool? Wrap { get; set; }

        /// <summary>
        /// CK_TRUE if key supports verification where the signature is an 
        /// appendix to the data (RSA) 
        /// </summary>
        public bool? VerifyRecover { get; set; }

        /// <summary>
        /// CK_TRUE if key was generated locally (i.e. on the token) 
        /// </summary>
        public bool? Local { get; set; }

        /// <summary>
        /// DER encoding of the key subject 
        /// </summary>
        public byte[] Subject { get; set; }

        /// <summary>
        /// Key identifier for key 
        /// </summary>
        public byte[] Id { get; set; }

        /// <summary>
        /// CK_TRUE if object stored on token 
        /// </summary>
        public bool? Token { get; set; }

        /// <summary>
        /// CK_TRUE if object is private 
        /// </summary>
        public bool? Private { get; set; }

        /// <summary>
        /// CK_TRUE if key supports verification (asymmetric key)
        /// </summary>
        public bool? Verify { get; set; }

        /// <summary>
        /// CK_TRUE if key supports key derivation (key can derive another key) 
        /// </summary>
        public bool? Derive { get; set; }
        
        /// <summary>
        /// CK_TRUE if key can be modified
        /// </summary>
        public bool? Modifiable { get; set; }
        
    }
}
