/*
 * Holds a specific result code with a description, a value and a configuration string, and
 * converts them to and from one text line whose four parts are joined by "~". The string
 * constructor splits such a line back into the four fields in the same order that getResultString
 * writes them, so both sides must agree on that layout. Static helpers give a ready success
 * result, or one whose value is the caller's text.
 */
using System;

namespace ValroTo.Utils
{
    public class APIResult
    {
        private ErrorCodes.SPECIFIC_CODES code;
        public ErrorCodes.SPECIFIC_CODES GetSpecificReturnCode() { return code; }
        /// <summary>
        /// Field separator of the text form. A "~" inside any field shifts every field after it
        /// when the line is split.
        /// </summary>
        private static String token ="~";
        private static String SUCCESS_STRING ="Operation Success";
        /// <summary>
        /// One shared instance: calling setValue or setConfigString on it changes it for every
        /// caller that uses it.
        /// </summary>
        public static APIResult SUCCESS_RESULT = new APIResult(ErrorCodes.SPECIFIC_CODES.RV_SUCCESS, "Operation Success", "");

        public APIResult(ErrorCodes.SPECIFIC_CODES code) : this(code, String.Empty, String.Empty) { }

        public APIResult(ErrorCodes.SPECIFIC_CODES code, String description)
            : this(code, description, String.Empty)
        { }

        private String description = String.Empty;
        private String value = String.Empty;
        private String ConfigString = String.Empty;

        public APIResult(ErrorCodes.SPECIFIC_CODES code, String description, String value)
        {
            this.code = code;
            this.description = description;
            this.value = value;
        }

        /// <summary>
        /// Needs at least four "~"-separated parts with a number first. For example, "3~ok~abc~"
        /// yields code 3, description "ok", value "abc" and an empty config. Fewer parts throw on
        /// the array index, and a non-numeric first part throws in int.Parse.
        /// </summary>
        public APIResult(String resultString)
        {
            String[] sa_result = resultString.Split(token.ToCharArray());
            this.code = (ErrorCodes.SPECIFIC_CODES)(int.Parse(sa_result[0]));
            this.description = sa_result[1];
            this.value = sa_result[2];
            this.ConfigString = sa_result[3];
        }

        //Use only when you want to return the string of th APIKeyResult
        public String getResultString()
        {
                // The code is written as its integer value, not its name, so the string
                // constructor can read it back with int.Parse.
                return 
                    ((int)code).ToString() +
                    token +
                    description +
                    token +
                    value +
                    token + 
                    ConfigString;
        }

        public ErrorCodes.SPECIFIC_CODES GetResultCode()
        {
            return this.code;
        }

        public Boolean IsSuccess()
        {
            return (this.code == ErrorCodes.SPECIFIC_CODES.RV_SUCCESS);
        }

        public String getDescription()
        {
            return description;
        }

        public String getValue()
        {
            return value;
        }

        public void setValue(String value)
        {
            this.value = value;
        }

        public void setConfigString(String configString)
        {
            this.ConfigString = configString;
        }

        public String getConfigString()
        {
            return this.ConfigString;
        }

        public override string ToString()
        {
            return
                "API Result: " +
                "[Code=" + Utils.getNullableString(code.ToString()) + "]," +
                "[Description=" + Utils.getNullableString(description) + "]," +
                "[Value=" + Utils.getNullableString(value) + "]," +
                "[Config=" + Utils.getNullableString(ConfigString) + "]";
        }

        /// <summary>
        /// Masks the value with asterisks and leaves out the config string, for output where the
        /// value must not appear.
        /// </summary>
        public string ToStringNoValue()
        {
            return
                "API Result: " +
                "[Code=" + Utils.getNullableString(code.ToString()) + "]," +
                "[Description=" + Utils.getNullableString(description) + "]," +
                "[Value=" + "*******" + "]";
        }

        /// <summary>
        /// The argument becomes the value, not the description; the description is always
        /// "Operation Success".
        /// </summary>
        public static APIResult getSuccessResult(String description)
        {
            return
                new APIResult(ErrorCodes.SPECIFIC_CODES.RV_SUCCESS, SUCCESS_STRING, description);
        }
    }
}
