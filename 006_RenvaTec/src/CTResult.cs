namespace RenvaTec
{
    /// <summary>
    /// Signing Result enumeration
    /// </summary>
    public enum CTResult
    {

        /// <summary>
        /// Succeeded
        /// </summary>
        SUCCESS = 0,

        /// <summary>
        /// Slot does not exist
        /// </summary>
        SLOT_DOES_NOT_EXIST,

        /// <summary>
        /// Private key not found
        /// </summary>
        PRIVATE_KEY_NOT_FOUND,

        /// <summary>
        /// Input Error
        /// </summary>
        INPUT_ERROR,

        /// <summary>
        /// Passed algorithm mode not found
        /// </summary>
        ALGORITHM_NOT_SUPPORTED,

        /// <summary>
        /// user login failed
        /// </summary>
        LOGIN_FAILED,

        /// <summary>
        /// invalid - token pin is locked cannot perform any operation
        /// </summary>
        PIN_LOCKED,

        /// <summary>
        /// General erorr...
        /// </summary>
        GENERAL_ERROR,

        /// <summary>
        /// failed to open module with C_OpenSession function.
        /// </summary>
        FAILED_TO_OPEN_SESSION,

        /// <summary>
        /// failed while performing any token operation
        /// </summary>
        TOKEN_ERROR,

        /// <summary>
        /// not able to load module i.e. token shared library(dll) not found/not accessible
        /// </summary>
        CANNOT_LOAD_MODULE,

        /// <summary>
        /// failed to sign the data contents
        /// </summary>
        SIGN_ERROR,

        /// <summary>
        /// The members from here on take implicit values that follow in order from SIGN_ERROR, so
        /// inserting or reordering a member renumbers every later value.
        /// </summary>
        PDF_ERROR,

        /// <summary>
        /// The signature did not verify.
        /// </summary>
        SIG_VERIFICATION_ERROR,

        /// <summary>
        /// The certificate or its chain did not verify.
        /// </summary>
        CERT_VERIFICATION_ERROR,

        /// <summary>
        /// The XML input could not be parsed.
        /// </summary>
        FAILED_TO_PARSE_XML,

        KEY_GENERATION_ERROR,

        CSR_SIGN_ERROR,

        /// <summary>
        /// A timestamp could not be obtained from the external server.
        /// </summary>
        TSA_EXTERNAL_ACQUIRE_ERROR,

        TSA_REQUEST_VALIDATION_FAILURE,

        /// <summary>
        /// The one-time PIN entered was incorrect.
        /// </summary>
        OTP_PIN_INCORRECT,

        OTP_TIMEOUT,

        TRANSACTION_TIMEOUT,

        TRANSACTION_USER_CANCELED,

        /// <summary>
        /// No signer was found for the request.
        /// </summary>
        SIGNER_NOT_FOUND,

        SIGNER_CREDENTIALS_NOT_AVAILABLE,

        ACCESS_DENIED,

        FAILED_TO_LOAD_DRIVER,

        PIN_BLOCKED,

        ALGORITHM_NOT_ALLOWED,

        /// <summary>
        /// The signing certificate has expired.
        /// </summary>
        CERTIFICATE_IS_EXPIRED,

        INVALID_SESSION,

        SLOT_ALREADY_EXISTS,

        KEY_UNWRAP_ERROR,

        KEY_WRAP_ERROR,

        DECRYPT_ERROR
    }


    
}
