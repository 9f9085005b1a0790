using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace RenvaTec
{
    /// <summary>
    /// Signing Functions
    /// </summary>
    public interface ISign
    {

        /// <summary>
        /// Do CMS Signing for a content and return the signature
        /// </summary>
        /// <param name="credData">Signing Credentials</param>
        /// <param name="certData">The Certificate Data information required to create a proper signature</param>
        /// <param name="signData">Signing Data information required to sign the digest</param>
        /// <param name="timeSignMethod">If this function is not null then a timestamp request will be made and the token will be inserted into the signature.</param>
        /// <param name="hash">This is the hash to sign...when the object is a document and not a simple hash then this function isn't called and you have to call <see cref="SignDirect"/> to do the entire process yourself and we'll automatically fix the embedded hash values for you.</param>
        /// <param name="content">Content to sign</param>
        /// <returns>Base64 string of the signed content</returns>
        (CTResult, byte[]) SignCMS(CRED_DATA credData, CERT_DATA certData, SIGN_DATA signData, Func<byte[], SignHashResult> timeSignMethod, byte[] hash, byte[] content);

        /// <summary>
        /// Sign raw bytes
        /// </summary>
        /// <param name="credData">Signing Credentials</param>
        /// <param name="certData">The Certificate Data information required to create a proper signature</param>
        /// <param name="signData">Signing Data information required to sign the digest</param>
        /// <param name="inputBytes">Content bytes to sign</param>
        /// <param name="encoding">Output Encoded or not</param>
        /// <returns>Resulted signature, if encoding option is enabled PreAmble and TrailerPostAmble will be appended to resulted signature</returns>
        (CTResult, byte[]) SignRaw(CRED_DATA credData, CERT_DATA certData, SIGN_DATA signData, byte[] inputBytes, bool encoding = true);

        /// <summary>
        /// Verify CMS Signature and Digest
        /// </summary>
        /// <param name="verifySigOnly">If this flag is set to true then this function will only perform the signature's CMS verification.</param>
        /// <returns>CTResult</returns>
        CTResult VerifyCMS_Digest(byte[] sig, byte[] digest, bool verifySigOnly);

        /// <summary>
        /// Verify CMS Signature and Content
        /// </summary>
        /// <param name="verifySigOnly">If this flag is set to true then this function will only perform the signature's CMS verification.</param>
        /// <returns>CTResult</returns>
        CTResult VerifyCMS_Content(byte[] sig, byte[] content, bool verifySigOnly);

        /// <summary>
        /// Verifies the CMS Signature (PCKS#7/CAdES) of the given object and returns a complete <see cref="VerificationResult"/>.<br/>
        /// For signing/verifying PDFs see <see cref="IPDFSign.ValidatePDF(byte[])"/>
        /// </summary>
        /// <param name="sig">The signature</param>
        /// <param name="content">The content that should have been signed.</param>
        /// <returns>If the returned list contains atleast one Verification result with <see cref="VerificationResult.IsUnmodified"/> set <see langword="true"/> and <see cref="VerificationResult.SignatureCoversWholeDocument"/> set to <see langword="true"/>, then it is a valid unmodified signature. Remember to also perform validation on the certificate itself (see <see cref="VerificationResult.SignCertificate"/> and <see cref="VerificationResult.SignCertificateChain"/>)</returns>
        (CTResult, List<VerificationResult>) VerifyCMS_Complete(byte[] sig, byte[] content);

        /// <summary>
        /// To Clear PKCS11 Session Cache
        /// </summary>
        /// <param name="credData">Signing Credentials</param>
        /// <returns>True if succeeded else False</returns>
        CTResult ClearSession(CRED_DATA credData);

        /// <summary>
        /// To change token pincode for login with new pincode
        /// </summary>
        /// <param name="credData">Signing Credentials</param>
        /// <param name="newPincode">New Pincode to set</param>
        CTResult ChangeSlotPincode(CRED_DATA credData, string newPincode);

        /// <summary>
        /// Dummy login into slot with supplied pincode
        /// </summary>
        /// <param name="credData">Signing Credentials</param>
        CTResult VerifyPincode(CRED_DATA credData);

        /// <summary>
        /// Acquire Timestamp token generation, communicating with external TSA servers.
        /// </summary>
        /// <param name="tsaUrl">Timestamp server url endpoint</param>
        /// <param name="tsImprint">Timestamp imprint byte array, hash of signed document</param>
        /// <returns>CTResult and RFC3161 TimeStampToken byte array on Success</returns>
        (CTResult, byte[]) SignTimeUrl(string tsaUrl, byte[] tsImprint);

        /// <summary>
        /// Decrypt given RSA 2048 bit (256 bytes) encrypted data, create new session(if any) 
        /// </summary>
        /// <param name="modulus">RSA 2048 bit modulus byte array</param>
        /// <param name="data">RSA 2048 bit encrypted data byte array</param>
        /// <param name="credData">Signing Credentials</param>
        (CTResult, byte[]) Decrypt(CRED_DATA credData, byte[] modulus, byte[] data);

        /// <summary>
        /// Is the given certificate revoked or not
        /// </summary>
        bool IsCertificateRevoked(X509Certificate2 xCert);
    }
}
