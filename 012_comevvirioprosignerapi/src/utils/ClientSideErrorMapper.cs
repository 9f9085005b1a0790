/*
 * Converts ValroTo.Utils API_RETURN_CODE values into CLIENT_SIDE_ERROR_CODES for reporting to
 * clients. Most codes map to a same-named client code, with the exceptions noted below.
 */
namespace com.evvirio.prosigner.api.utils
{
    public class ClientSideErrorMapper
    { 
        public static CLIENT_SIDE_ERROR_CODES Get(ValroTo.Utils.API_RETURN_CODE code)
        {
            switch(code)
            {
                case ValroTo.Utils.API_RETURN_CODE.SUCCESS: return CLIENT_SIDE_ERROR_CODES.SUCCESS;
                case ValroTo.Utils.API_RETURN_CODE.WRONG_USER_PIN: return CLIENT_SIDE_ERROR_CODES.WRONG_USER_PIN;
                case ValroTo.Utils.API_RETURN_CODE.API_LOGIN_FAILURE: return CLIENT_SIDE_ERROR_CODES.API_LOGIN_FAILURE;
                // GENERAL_ERROR has no same-named client code and is reported the same way as an
                // unlisted code.
                case ValroTo.Utils.API_RETURN_CODE.GENERAL_ERROR: return CLIENT_SIDE_ERROR_CODES.UNKNOW_ERROR;
                case ValroTo.Utils.API_RETURN_CODE.CLIENT_CONFIG_ERROR: return CLIENT_SIDE_ERROR_CODES.UNABLE_TO_RETREIVE_CLIENT_CONFIGURATION;
                case ValroTo.Utils.API_RETURN_CODE.SERVER_NOT_AVAILABLE: return CLIENT_SIDE_ERROR_CODES.SERVER_NOT_AVAILABLE;
                // Any invalid request parameter is reported to the client as an invalid input
                // file.
                case ValroTo.Utils.API_RETURN_CODE.INVALID_REQUEST_PARAMETER:    return CLIENT_SIDE_ERROR_CODES.INPUT_VALIDATION_INVALID_FILE;
                case ValroTo.Utils.API_RETURN_CODE.INVALID_CRYPTO_USER:     return CLIENT_SIDE_ERROR_CODES.INVALID_CRYPTO_USER;
                case ValroTo.Utils.API_RETURN_CODE.FILE_SIGNATURE_FAILD:      return CLIENT_SIDE_ERROR_CODES.UNABLE_TO_SIGN_FILE;
                case ValroTo.Utils.API_RETURN_CODE.API_LOGOUT_ERROR:         return CLIENT_SIDE_ERROR_CODES.API_LOGOUT_ERROR;
                case ValroTo.Utils.API_RETURN_CODE.HSM_DEVICE_ERROR:     return CLIENT_SIDE_ERROR_CODES.HSM_DEVICE_ERROR;
                // Any code not listed above, including new ones, becomes UNKNOW_ERROR.
                default: return CLIENT_SIDE_ERROR_CODES.UNKNOW_ERROR;
            };
        }
    }
}
