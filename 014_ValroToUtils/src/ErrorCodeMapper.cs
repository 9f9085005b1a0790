/*
 * Looks up readable messages for generic and specific error codes, and maps a few specific codes
 * to API return codes. One shared instance is created lazily by getInstance, which fills a
 * Hashtable from enum value to message through init before storing it. All lookups read that
 * table; the overloads without a language pass defaultLang to the ones that take one. A code with
 * no entry falls back to its enum name as text. ToAPICode is static and does not touch the table,
 * so it needs no instance.
 */
using System.Linq;
using System.Web;

namespace ValroTo.Utils
{
    public class ErrorCodeMapper
    {

        public enum LANGUAGE { EN_en, IL_he };

        /// <summary>
        /// Keys are boxed enum values, so a GENERIC_CODE member and a SPECIFIC_CODES member never
        /// match each other, even with equal numeric values. The table stays null until init runs,
        /// and only getInstance calls init, so lookups need an instance obtained from getInstance.
        /// </summary>
        System.Collections.Hashtable data = null;

        /// <summary>
        /// Language that the single-argument getErrorCode overloads pass on.
        /// </summary>
        static LANGUAGE defaultLang = LANGUAGE.EN_en;

        /// <summary>
        /// Shared mapper, null until the first getInstance call completes.
        /// </summary>
        private static volatile ErrorCodeMapper instance = null;

       

        /// <summary>
        /// Builds the mapper on first use and returns the same object afterwards. If init throws,
        /// instance stays null and the next call starts over with a fresh mapper.
        /// </summary>
        public static ErrorCodeMapper getInstance()
        {
            if (instance == null)
            {
                ErrorCodeMapper mapper = new ErrorCodeMapper();
                // The table is filled before the instance is shared, so no caller sees it empty
                // or partly filled.
                mapper.init();
                instance = mapper;
            }

            return instance;
        }
        /// <summary>
        /// Fills the code-to-message table. Hashtable.Add throws ArgumentException for a key
        /// already present, so each code can be added only once. A repeated code makes getInstance
        /// fail.
        /// </summary>
        private void init()
        {
            data = new System.Collections.Hashtable();
            // Only the GENERIC_CODE success value gets a message. SPECIFIC_CODES.RV_SUCCESS has no
            // entry, so getErrorCode returns the text RV_SUCCESS for it.
            data.Add((ErrorCodes.GENERIC_CODE.RV_SUCCESS), "Operation Success");
            data.Add((ErrorCodes.GENERIC_CODE.INPUT_VALIDATION_CODE), "Input Validation Error");
            data.Add((ErrorCodes.GENERIC_CODE.USER_AUTHENTICATION_CODE), "User Authentication Error");
            data.Add((ErrorCodes.GENERIC_CODE.API_AUTHENTICATION_CODE), "API Authentication Error");
            data.Add((ErrorCodes.GENERIC_CODE.HSM_ERROR_CODE), "HSM Error");
            data.Add((ErrorCodes.GENERIC_CODE.API_BUSINESS_LOGIC_ERROR), "Controllers BL Error");
            data.Add((ErrorCodes.GENERIC_CODE.INVALID_CONFIGURATION), "Invalid configuration, please contact system administrator");
            data.Add((ErrorCodes.GENERIC_CODE.CRYPTO), "Invalid cryptographic operation");
            data.Add((ErrorCodes.GENERIC_CODE.CLIENT_SIDE_ERROR), "Error in client side, please contact system administrator");



            // Specific codes start here; they are keyed by SPECIFIC_CODES members and read through
            // the SPECIFIC_CODES overloads.
            data.Add((ErrorCodes.SPECIFIC_CODES.GENERAL_VALIDATION_ERROR), "Validation Error, please input values");
            data.Add((ErrorCodes.SPECIFIC_CODES.GENERAL_ERROR), "General Error Occured");
            data.Add((ErrorCodes.SPECIFIC_CODES.GENERAL_REPORT_UNABLE_TO_EXECUTE), "Unable to execute report");
            data.Add((ErrorCodes.SPECIFIC_CODES.GENERAL_MULTIPLE_VALIDATION_ERROR), "Multiple validation errors, please check input values");














            // Cluster codes cover a general module error and a synchronisation in progress; the
            // second message asks the caller to retry later.
            data.Add((ErrorCodes.SPECIFIC_CODES.CLUSTER_ERROR), "There was an error in the cluster module, please check configuration or contact your system administrator");

            data.Add((ErrorCodes.SPECIFIC_CODES.CLUSTER_MODE_UNDERGOING_SYC_PLEASE_TRY_LATER), "There is a syncronization process taking place now, please try again later");


          


            // User ID, PIN and restore PIN limits each come as a too-short and too-long pair; the
            // messages do not state the actual limits.
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_USER_ID_LENGTH_TOO_SHORT), "Input Validation-User ID length is too short");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_USER_ID_LENGTH_TOO_LONG), "Input Validation-User ID length is too long");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_USER_PIN_LENGTH_TOO_SHORT), "Input Validation-User PIN is too short ;)");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_USER_PIN_LENGTH_TOO_LONG), "Input Validation-User PIN is too long ;)");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_USER_RESTORE_PIN_LENGTH_TOO_SHORT), "Input Validation-User restore PIN is too short");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_USER_RESTORE_PIN_LENGTH_TOO_LONG), "Input Validation-User restore PIN is too long");


            // One code per missing character class: lower case, upper case, digit and special
            // character.
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_NO_COMPLEXITY_NO_ONE_LOWER_CASE), "Input Validation- required at least one lower case charecter ");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_NO_COMPLEXITY_NO_ONE_UPPER_CASE), "Input Validation- required at least one upper case charecter");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_NO_COMPLEXITY_NO_NUMERIC), "Input Validation- required at least one numeric charecter");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_NO_COMPLEXITY_NO_SPECIAL_CHAR), "Input Validation- required at least one special charecter");



            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_PARAM_IS_NULL_OR_EMPTY), "Input Validation Error - Parameter is null or empty");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_INVALID_GUID), "Input Validation Error - Invalid Global Unique ID");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_INVALID_PIN_LENGTH), "Input Validation Error - Invalid PIN length");
            // This member is separate from INPUT_VALIDATION_USER_ID_LENGTH_TOO_LONG above, and
            // each has its own entry and wording.
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_USER_ID_TOO_LONG), "Input Validation Error - User ID too long");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_INVALID_APPID_PASSWORD_LENGTH), "Input Validation Error - Invalid Application ID password length");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_INVALID_EMAIL), "Input Validation Error - Malformed email address");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_PASSWORD_NOT_MATCH), "Input Validation Error - Password dosn't match");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_INVALID_API_ID_LENGTH), "Input Validation Error - Invalid API ID length");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_CONFIRM_VALUE_CHECK_FAILURE), "Input Validation Error - Confirm value check faild");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_BAD_PARAM_FORMAT), "Input Validation Error - Invalid parameter format");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_INVALID_SIGTYPE), "Input Validation Error - Invalid signature type / format");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_INVALID_TOKEN), "Input Validation Error - Invalid token");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_INVALID_USER_ID), "Input Validation Error - Invalid user ID");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_INVALID_FULL_NAME), "Input Validation Error - Invalid full name");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_INVALID_API_ID), "Input Validation Error - Invalid API ID");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_INVALID_USER_PIN), "Input Validation Error - Invalid User PIN");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_INVALID_USER_RESTORE_PIN), "Input Validation Error - Invalid restore PIN");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_INVALID_DIGEST), "Input Validation Error - Invalid Digest value");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_INPUT_CONTAINS_SPECIAL_CHARECTER_POUND_SIGN), "Input Validation Error - Input contains pound(#) character");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_PASSWORD_NOT_VALID), "Input Validation Error - Password is not valid");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_PARAM_LENGTH_IS_TOO_SHORT), "Input Validation Error - Parameter length is too short");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_PARAM_LENGTH_IS_TOO_LONG), "Input Validation Error - Parameter length is too long");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_INPUT_CANNOT_CONTAIN_SPECIAL_CHARS), "Input Validation Error -  cannot contain special characters");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_INVALID_CA_FRIENDLY_NAME), "Input Validation Error - Invalid CA friendly name");
            data.Add((ErrorCodes.SPECIFIC_CODES.INPUT_VALIDATION_INVALID_CA_SUBJECT), "Input Validation Error - Invalid CA subject");

            // Wrong user name or password for end users; the wrong-PIN case follows further down.
            data.Add((ErrorCodes.SPECIFIC_CODES.USER_AUTHENTICATION_WRONG_USER_NAME_OR_PASSWORD), "Wrong user name or password");

            data.Add((ErrorCodes.SPECIFIC_CODES.API_AUTHENTICATION_INVALID_TOKEN), "Invalid authentication token");
            // The trailing space in this message, as in a few others, is returned unchanged by
            // getErrorCode.
            data.Add((ErrorCodes.SPECIFIC_CODES.API_AUTHENTICATION_INVALID_APPID_LOGIN), "Invalid application (API) Login " );
            // This success code still goes through the same lookup. ToAPICode does not list it, so
            // there it maps to UNKNOWN_ERROR.
            data.Add((ErrorCodes.SPECIFIC_CODES.API_AUTHENTICATION_SUCCESS), "API authentication success");

            // A user that already exists has two members with slightly different text: this one
            // and USER_NAME_ALREADY_EXIST below.
            data.Add((ErrorCodes.SPECIFIC_CODES.API_CREATE_USER_USER_ALLREADY_EXIST), "User name allready exists");
            data.Add((ErrorCodes.SPECIFIC_CODES.API_AUTHENTICATION_TOKEN_TIMEOUT), "API authentication token timeout");
            data.Add((ErrorCodes.SPECIFIC_CODES.USER_AUTHENTICATION_WRONG_PIN), "Wrong user PIN");
            data.Add((ErrorCodes.SPECIFIC_CODES.API_CREATE_USER_MISSING_PARAMS), "Unable to create user, missing parameter");
            data.Add((ErrorCodes.SPECIFIC_CODES.API_AUTHENTICATION_INVALID_CRYPTOUSER_CREDENTIALS), "Invalid Crypto User credentials");

            // Of the HSM codes in this block, only HSM_IS_DOWN is translated by ToAPICode; the
            // others map to UNKNOWN_ERROR there.
            data.Add((ErrorCodes.SPECIFIC_CODES.HSM_UNABLE_TO_CREATE_USER), "HSM Error - Unable to create user");

            data.Add((ErrorCodes.SPECIFIC_CODES.HSM_UNABLE_TO_GENERATE_KEYS), "HSM Unable to generate keys, please contact system administrator");
            data.Add((ErrorCodes.SPECIFIC_CODES.HSM_NO_MORE_USERS_SPACE), "HSM unable to create new users. ");
            data.Add((ErrorCodes.SPECIFIC_CODES.HSM_KEYS_NOT_FOUND), "HSM kesy not found");
            data.Add((ErrorCodes.SPECIFIC_CODES.HSM_MORE_THEN_SINGLE_KEY), "HSM found more then one key for this user.");


            data.Add((ErrorCodes.SPECIFIC_CODES.HSM_IS_DOWN), "HSM is not available, contact system administrator");
            data.Add((ErrorCodes.SPECIFIC_CODES.USER_NAME_ALREADY_EXIST), "User name already exist");
            data.Add((ErrorCodes.SPECIFIC_CODES.API_CREATE_USER_USER_NOT_FOUND), "Unable to create user, user not found");
            data.Add((ErrorCodes.SPECIFIC_CODES.API_UNABLE_TO_DELETE_USER), "Unable to delete user");
            data.Add((ErrorCodes.SPECIFIC_CODES.API_UNABLE_TO_CREATE_USER), "Unable to create user");
            data.Add((ErrorCodes.SPECIFIC_CODES.API_UNABLE_TO_DELETE_ENTITY), "Unable to delete entity from the database");
            data.Add((ErrorCodes.SPECIFIC_CODES.API_UNABLE_TO_RESTORE_PIN), "Unable to restore PIN");
            data.Add((ErrorCodes.SPECIFIC_CODES.API_UNABLE_TO_RESTORE_PIN_WRONG_PASSWORD), "Restore password is incorrect, unable to restore PIN ");
            data.Add((ErrorCodes.SPECIFIC_CODES.API_UNABLE_TO_UPDATE_ENTITY), "Unable to update entity from the database");
            data.Add((ErrorCodes.SPECIFIC_CODES.API_UNABLE_TO_CONNECT_TO_SERVER), "Unabel to connect to server");
            data.Add((ErrorCodes.SPECIFIC_CODES.MISSING_CONIGURATION_VALUE), "Missing configuration value");
            data.Add((ErrorCodes.SPECIFIC_CODES.USER_SLOT_NOT_ASSIGNED), "User not certified");
            data.Add((ErrorCodes.SPECIFIC_CODES.HSM_UNABLE_ASSIGN_SLOT_CHECK_HSM), "Unable to assign slot, check HSM is active and slots are available");
            data.Add((ErrorCodes.SPECIFIC_CODES.USER_NOT_FOUND), "User not found");
            data.Add((ErrorCodes.SPECIFIC_CODES.CA_UNABLE_TO_DELETE_ICA_CERT), "Unable to delete internal CA certificate");
            data.Add((ErrorCodes.SPECIFIC_CODES.MISSING_CONIGURATION_WRONG_LOG_SETTINGS), "Missing configuration, wrong log setting");




            // License codes cover a missing, unreadable or expired license and the two user-count
            // limits.
            data.Add((ErrorCodes.SPECIFIC_CODES.INVALID_LICENSE_MISSING_LICENSE), "Invalid license - Missing license file");
            data.Add((ErrorCodes.SPECIFIC_CODES.INVALID_LICENSE_UNABLE_TO_PARSE_LICENSE), "Invalid license - unable to parse license file");
            data.Add((ErrorCodes.SPECIFIC_CODES.INVALID_LICENSE_LICENSE_EXPIRED), "Invalid license - licenst expires, contact your system administrator");
            data.Add((ErrorCodes.SPECIFIC_CODES.INVALID_LICENSE_MAX_API_USER_REACHED), "Invalid license - maximum API users number exceeded");
            data.Add((ErrorCodes.SPECIFIC_CODES.INVALID_LICENSE_MAX_CRYPTO_USERS_REACHED), "Invalid license - maximum cryptographic users number exceeded");
            data.Add((ErrorCodes.SPECIFIC_CODES.MISSING_CONIGURATION_NO_VALUE_FOR_ATTR), "Missing configuration - no value for attribute");
            data.Add((ErrorCodes.SPECIFIC_CODES.MISSING_CONIGURATION_UPDATE_FOR_NON_EXISTING_RECORD), "Missing configuration - you try to update non existing record");


            data.Add((ErrorCodes.SPECIFIC_CODES.SIGNING_METHOD_NOT_EXIST), "Missing configuration - method does not exist");
            data.Add((ErrorCodes.SPECIFIC_CODES.CRYPTO_MISSING_CNG_CERTIFICATION), "Missing configuration - missing CNG certification");
            data.Add((ErrorCodes.SPECIFIC_CODES.CRYPTO_UNABLE_TO_FIND_CERTIFICATE), "Unable to find certificate");

            data.Add((ErrorCodes.SPECIFIC_CODES.CRYPTO_UNABLE_TO_BUILD_CERT_CHAIN), "Unable to build certificate chain");
            data.Add((ErrorCodes.SPECIFIC_CODES.CRYPTO_UNABLE_TO_CREATE_CERT), "unable to generate certificate");

            data.Add((ErrorCodes.SPECIFIC_CODES.CLIENT_SIDE_API_SIGNATURE_FAILURE), "Signature failure");

            // Last entry. A SPECIFIC_CODES member with no Add line in this method is reported by
            // its enum name.
            data.Add((ErrorCodes.SPECIFIC_CODES.PASSWORD_MANAGER_IS_LOCKED), "Password Manager is locked, un lock it and try again");
        }

        /// <summary>
        /// Forwards with defaultLang; for example, GENERIC_CODE.HSM_ERROR_CODE returns "HSM Error".
        /// </summary>
        public string getErrorCode(ErrorCodes.GENERIC_CODE errorCode)
        {
           return getErrorCode(defaultLang, errorCode);
        }

        public string getErrorCode(LANGUAGE lang, ErrorCodes.GENERIC_CODE errorCode)
        {
            // Indexing a Hashtable with a missing key gives null rather than throwing, which
            // selects the fallback below.
            string val = (string)data[errorCode];
            if (val != null)
            {
                return val;                
            }
            else
            {
                // Concatenating with an empty string calls the enum's ToString. That gives the
                // member name, or the number when the value is not a defined member.
                return errorCode + "" ;
            }
        }



        public string getErrorCode(ErrorCodes.SPECIFIC_CODES specificCode)
        {
            // Same forwarding as above, for specific codes.
            return getErrorCode(defaultLang, specificCode);
        }

     

        public string getErrorCode(LANGUAGE lang, ErrorCodes.SPECIFIC_CODES errorCode)
        {
            // Example: SPECIFIC_CODES.HSM_UNABLE_TO_LOGIN_TOKEN has no table entry, so this
            // returns the text HSM_UNABLE_TO_LOGIN_TOKEN.
            string val = (string)data[errorCode];
            if (val != null)
            {
                return val;
            }
            else
            {
                return errorCode + "";
            }
        }

        /// <summary>
        /// Collapses specific codes into the smaller API_RETURN_CODE set without consulting the
        /// message table. Two pairs share a result. HSM_IS_DOWN and
        /// HSM_UNABLE_TO_OPEN_TOKEN_CONTEXT both give HSM_DEVICE_ERROR.
        /// USER_AUTHENTICATION_WRONG_PIN and HSM_UNABLE_TO_LOGIN_TOKEN both give WRONG_USER_PIN.
        /// </summary>
        public static API_RETURN_CODE ToAPICode(ErrorCodes.SPECIFIC_CODES specificErrCode)
        {
            switch (specificErrCode)
            {
                case ErrorCodes.SPECIFIC_CODES.RV_SUCCESS:
                    {
                        return API_RETURN_CODE.SUCCESS;
                    }
                case ErrorCodes.SPECIFIC_CODES.HSM_IS_DOWN:
                    {
                        return API_RETURN_CODE.HSM_DEVICE_ERROR;
                    }

                case ErrorCodes.SPECIFIC_CODES.USER_AUTHENTICATION_WRONG_PIN:
                    {
                        return API_RETURN_CODE.WRONG_USER_PIN;
                    }
                case ErrorCodes.SPECIFIC_CODES.API_AUTHENTICATION_INVALID_CRYPTOUSER_CREDENTIALS:
                    {
                        return API_RETURN_CODE.INVALID_CRYPTO_USER;
                    }

                // A failed HSM token login is reported to API callers as a wrong user PIN.
                case ErrorCodes.SPECIFIC_CODES.HSM_UNABLE_TO_LOGIN_TOKEN:
                    {
                        return API_RETURN_CODE.WRONG_USER_PIN;
                    }
                case ErrorCodes.SPECIFIC_CODES.HSM_UNABLE_TO_OPEN_TOKEN_CONTEXT:
                    {
                        return API_RETURN_CODE.HSM_DEVICE_ERROR;
                    }

                case ErrorCodes.SPECIFIC_CODES.API_AUTHENTICATION_INVALID_APPID_LOGIN:
                    {
                        return API_RETURN_CODE.API_LOGIN_FAILURE;
                    }
                // This code has no message in the table, so getErrorCode would return its name,
                // yet here it has its own API code.
                case ErrorCodes.SPECIFIC_CODES.OTP_IS_NOT_ENABLED_FOR_USER:
                    {
                        return API_RETURN_CODE.OTP_IS_NOT_ENABLED_FOR_USER;
                    }
                // Every code not listed above becomes UNKNOWN_ERROR, including ones with messages
                // such as HSM_KEYS_NOT_FOUND or USER_NOT_FOUND.
                default:
                    {
                        return API_RETURN_CODE.UNKNOWN_ERROR;
                    }
            }

        }
    }

}
