namespace RenvaTec
{
    /// <summary>
    /// Different levels of XADES xml signatures that can be applied.
    /// </summary>
    public enum XADES_SIG_LEVEL
    {
        /// <summary>
        /// XMLDsig Signature (default)
        /// </summary>
        XMLDsig,

        /// <summary>
        /// Electronic Signature Policy; XAdES EPES with reference to policy and including the digest of the referenced policy
        /// </summary>
        XAdES_EPES,

        /// <summary>
        /// XAdES with Timestamp, used in asynchronous signing; referring to saved OCSP or CRL on server
        /// </summary>
        XAdES_T,

        /// <summary>
        /// XAdES with Complete Certificate and OCSP (contains all end to end OCSP responses from end signer cert to root ca)
        /// </summary>
        XAdES_C,

        /// <summary>
        /// XAdES with Extension to store time values of certificates and revocation status
        /// </summary>
        XAdES_X,

        /// <summary>
        /// XAdES with Extension + OCSP and/or CRL; for long term validity (public cache server references), can be used for courts
        /// </summary>
        XAdES_X_L,

        /// <summary>
        /// XAdES with Reference to a Timestamp to prevent backdating, also removed the elements 'SigningTime' and 'SigningCertificate' from XAdES-C.
        /// </summary>
        XAdES_A
    }
}
