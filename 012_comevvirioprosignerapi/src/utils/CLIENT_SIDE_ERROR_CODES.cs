/*
 * Client-side error codes with implicit values from 0 in declaration order, so SUCCESS is 0 and
 * the default, and inserting or reordering members shifts every later number.
 */
namespace com.evvirio.prosigner.api.utils
{
    public enum CLIENT_SIDE_ERROR_CODES
    {
        SUCCESS,
        UNKNOW_ERROR,
        INPUT_VALIDATION_INVALID_API_ID,
        INPUT_VALIDATION_INVALID_API_KEY,
        INPUT_VALIDATION_INVALID_TOKEN,
        INPUT_VALIDATION_INVALID_FILE,
        UNABLE_TO_RETREIVE_CLIENT_CONFIGURATION,
        CLUSTER_ERROR_BOTH_SERVERS_ARE_DOWN,
        UNABLE_TO_PARSE_SERVER_RESULT,
        ERROR_READING_FROM_URL,
        API_LOGOUT_ERROR,
        UNABLE_TO_SIGN_FILE,
        INVALID_CRYPTO_USER,
        SERVER_NOT_AVAILABLE,
        API_LOGIN_FAILURE,
        WRONG_USER_PIN,
        HSM_DEVICE_ERROR
    }
}
