namespace RenvaTec
{
    /// <summary>
    /// PKCS11 Asymmetric Private Key user template attributes
    /// </summary>
    public class PRV_USER_TEMPLATE
    {
        /// <summary>
        /// PKCS11 Asymmetric public key label
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// DER encoding of the key subject 
        /// </summary>
        public byte[] Subject { get; set; }

        /// <summary>
        /// Key identifier for key 
        /// </summary>
        public byte[] Id { get; set; }

        /// <summary>
        /// CK_TRUE if key supports decryption 
        /// </summary>
        public bool? Decrypt { get; set; }

        /// <summary>
        /// CK_TRUE if key supports signatures where the signature is an 
        /// appendix to the data (RSA)
        /// </summary>
        public bool? SignRecover { get; set; }

        /// <summary>
        /// CK_TRUE if key is extractable 
        /// </summary>
        public bool? Extractable { get; set; }

        /// <summary>
        /// CK_TRUE if key supports key unwrapping (key can unwrap other 
        /// keys) 
        /// </summary>
        public bool? UnWrap { get; set; }

        /// <summary>
        /// CK_TRUE if key was generated locally (i.e. on the token) 
        /// </summary>
        public bool? Local { get; set; }

        /// <summary>
        /// CK_TRUE if key is never extractable 
        /// </summary>
        public bool? NeverExtractable { get; set; }

        /// <summary>
        /// CK_TRUE if key is always sensitive 
        /// </summary>
        public bool? AlwaysSensitive { get; set; }

        /// <summary>
        /// CK_TRUE if key can be modified
        /// </summary>
        public bool? Modifiable { get; set; }

        /// <summary>
        /// CK_TRUE if key is sensitive 
        /// </summary>
        public bool? Sensitive { get; set; }

        /// <summary>
        /// CK_TRUE if object stored on token 
        /// </summary>
        public bool? Token { get; set; }

        /// <summary>
        /// CK_TRUE if object is private 
        /// </summary>
        public bool? Private { get; set; }

        /// <summary>
        /// CK_TRUE if key supports signatures where the signature 
        /// is an appendix to the data (RSA, ECDSA)
        /// </summary>
        public bool? Sign { get; set; }

        /// <summary>
        /// CK_TRUE if key supports key derivation (key can derive another key) 
        /// </summary>
        public bool? Derive { get; set; }
    }
}
