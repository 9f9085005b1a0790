/*
 * Defines shared integer codes for file types, signing parameters, signature policies, results,
 * authentication, key kinds and fonts. A member without an explicit value takes the previous
 * member's value plus one, so numbers follow declaration order only until an explicit assignment
 * restarts them.
 */
namespace ValroTo.Utils
{
    public enum FILE_TYPES
    {
        PDF,
        MS_DOCX,
        MS_XLSX,
        MS_PPTX,
        TIFF,
        XML_SHAAR_OLAMY,
        UNKNOWN
    }

    public enum SIGN_PARAMS_ID
    {
        LLX,
        LLY,
        ULX,
        ULY,
        IMAGE_ONLY,
        IMAGE_OBJECT,
        SIG_REASON,
        FLAGS
    }

    /// <summary>
    /// Feature values 1, 2, 4 and 8 are distinct bits, so features can be combined with bitwise OR;
    /// VISUAL_MARKUP_ONLY is 0, the empty set.
    /// </summary>
    public enum SIG_POLICY_FEATURE_IDENTIFIER
    {
        VISUAL_MARKUP_ONLY,
        DIGITAL_SIGNATURE,
        EMBED_CHAIN,
        EMBED_CRL = 4,
        EMBED_TIMESTAMP = 8
    }

    /// <summary>
    /// Each level value equals the OR of feature values: 3 is 1+2, 9 is 1+8, 13 is 1+4+8 and 15 is
    /// 1+2+4+8.
    /// </summary>
    public enum SIG_POLICY_IDENTIFIER
    {
        VISUAL_MARK_ONLY,
        PADES_B_LEVEL,
        PADES_B_LEVEL_PLUS_CHAIN = 3,
        PADES_T_LEVEL = 9,
        PADES_LT_LEVEL = 13,
        PADES_LTA_LEVEL = 15
    }

    public enum ACTION_RESULT
    {
        FAIL = -1,
        SUCCESS = 0,
        UNSUPPORTED_FILE_TYPE,
        GENERAL_ERROR,
        SIGNATURE_ERROR,
        UNABLE_TO_SIGN_CLOSED_TOKEN,
        PRIVATE_KEY_NOT_FOUND,
        HSM_UNABLE_TO_LOAD_PROVIDER,
        HSM_UNABLE_TO_CLOSE_PROVIDER = 6,
        UNABLE_TO_LOAD_CERT,
        UNABLE_TO_BUILD_CHAIN,
        /// <summary>
        /// The explicit 10 skips 9, and the members after it continue from 11.
        /// </summary>
        UNABLE_TO_BUILD_TOKEN_CTX = 10,
        UNABLE_TO_BUILD_TOKEN,
        UNABLE_TO_BUILD_X509_OBJECTS,
        HSM_DEVICE_NOT_AVAILABLE,
        UNABLE_TO_LOCATE_SLOT_FOR_USER,
        UNABLE_TO_LOGIN_TOKEN,
        HSM_TOKEN_IS_CLOSED,
        INVALID_CERTIFICATE,
        UNABLE_TO_OPEN_SESSION,
        TOKEN_CRED_NOT_FOUND,
        UNABLE_TO_STORE_TOKEN_CRED,
        HSM_TOKEN_NO_KEYS,
        INVALID_TOKEN_CTX,
        UNABLE_TO_MOVE_FILE,
        UNABLE_TO_OPEN_CRL_URL,
        CRL_INVALID_URL,
        CRL_EXPIRED,
        HSM_KEY_IS_CLOSED,
        HSM_SIGNATURE_FAILURE,
        UNSUPPORTED_KEY_TYPE,
        HSM_LOGIN_ERROR_WRONG_PIN,
        TOKEN_CRED_NOT_VALID,
        SIGNATURE_CONFIG_FAILURE,
        OPERATION_NOT_SUPPORTED,
        BC_SIGNATURE_ERROR,
        SIG_FAILURE_MAX_SIG_REACHED
    }

    /// <summary>
    /// Declaration order differs from numeric order: the four login-failure members run from 222 to
    /// 225, then UNKNOWN_ERROR restarts at 3, OTP_INVALID_CODE is 177 and INVALID_HSM_TOKEN returns
    /// to 18.
    /// </summary>
    public enum API_RETURN_CODE
    {
        SUCCESS = 0,
        WRONG_USER_PIN,
        API_LOGIN_FAILURE,
        API_LOGIN_FAILURE_INVALID_KEY=222,
        API_LOGIN_FAILURE_USER_MISMATCH,
        API_LOGIN_FAILURE_USER_DISABLE,
        API_LOGIN_FAILURE_USER_LOCKED,
        UNKNOWN_ERROR = 3,
        GENERAL_ERROR,
        CLIENT_CONFIG_ERROR,
        SERVER_NOT_AVAILABLE,
        INVALID_FILE_FORMAT,
        INVALID_CRYPTO_USER,
        FILE_SIGNATURE_FAILD,
        INVALID_TOKEN,
        API_LOGOUT_ERROR,
        HSM_DEVICE_ERROR,
        INVALID_REQUEST_PARAMETER,
        WRONG_SSO_ACCOUNT,
        WRONG_SSO_PASSWORD,
        WRONG_SSO_CREDENTIALS,
        OTP_IS_NOT_ENABLED_FOR_USER,
        OTP_INVALID_CODE = 177,
        INVALID_HSM_TOKEN = 18,
        API_LOGIN_FAILURE_MAX_RETRIES_EXCEEDED,
        NODE_BAD_CONFIGURATION = 60,
        /// <summary>
        /// These run from 70 to 73, so inserting a member above shifts ACCOUNT_SIGNATURE_EXCEEDED.
        /// </summary>
        UNKNOWN_FILE_FORMAT = 70,
        UNSUPPORTED_FILE_FORMAT,
        API_COMPRESSION_ERROR,
        ACCOUNT_SIGNATURE_EXCEEDED
    }

    public enum API_AGENT_RETURN_CODE
    {
        /// <summary>
        /// GENERAL_ERROR is -1, so UNKOWN_AGENT_ID and NOT_AUTHORIZED are 1 and 2.
        /// </summary>
        GENERAL_ERROR = -1,
        SUCCESS = 0,
        UNKOWN_AGENT_ID,
        NOT_AUTHORIZED
    }

    public enum AUTHENTICATION_TYPE
    {
        USER_LOCAL,
        USER_LDAP,
        USER_ASYNC
    }

    public enum KEY_TYPE
    {
        RSA,
        ECC
    }

    public enum FONT_ID
    {
        HELVETICA,
        HELVETICA_BOLD,
        TIMES_ROMAN,
        TIMES_ROMAN_BOLD,
        COURIER,
        COURIER_BOLD
    }
}
