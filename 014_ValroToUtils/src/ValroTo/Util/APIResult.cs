/*
 * Carries a result code, description, value and config string, and converts them to and from one
 * "~"-separated string. getResultString writes the code as its integer followed by the three text
 * fields, and the string constructor splits and parses them back in that same order. The other
 * constructors and setters build results in memory, and IsSuccess compares the code with
 * RV_SUCCESS.
 */
using System;

using System.Web;

using ValroTo.Utils;
using ValroTo.Utils.ErrorCodes;


namespace ValroTo.Util
{
    public class APIResult
    {
        /// <summary>
        /// Field separator for the serialized form; a "~" inside any field adds a split and shifts
        /// the fields when the string is parsed back.
        /// </summary>
        private static string token = @"~";

        private static string SUCCESS_STRING = "Operation Success";

        /// <summary>
        /// One shared instance with an empty value, returned to every caller that reads this static
        /// field.
        /// </summary>
        public static APIResult SUCCESS_RESULT = new APIResult(SPECIFIC_CODES.RV_SUCCESS,SUCCESS_STRING,"");

        public SPECIFIC_CODES GetSpecificReturnCode()
        {
            return this.code;
        }

        SPECIFIC_CODES code;

        public APIResult(SPECIFIC_CODES code)
            : this(code, String.Empty, String.Empty)
        { }

        public APIResult(SPECIFIC_CODES code, string description)
            : this(code, description, String.Empty)
        { }

        string description = String.Empty;
        string value = String.Empty;
        string ConfigString = string.Empty;

        public APIResult(SPECIFIC_CODES code, string description, string value)
        {
            this.code = code;
            this.description = description;
            this.value = value;
        }

        /// <summary>
        /// Needs at least four fields: "5~Denied~abc~cfg" gives code 5, description "Denied", value
        /// "abc" and config "cfg". Fewer fields throw IndexOutOfRangeException, a non-numeric first
        /// field throws FormatException, and fields past the fourth are ignored.
        /// </summary>
        public APIResult(string resultString)
        {
            string[] fields = resultString.Split(token.ToCharArray());
            code        = (SPECIFIC_CODES)int.Parse(fields[0]);
            description = fields[1];
            value       = fields[2];
            ConfigString= fields[3];
        }

        public string getResultString()
        {
            // The leading "" makes the expression string concatenation, and the cast writes the
            // code as a number the string constructor can parse.
            return "" + (int)code + token + description + token + value + token + this.ConfigString;
        }


        public SPECIFIC_CODES GetResultCode()
        {
            return code;
        }

        public bool IsSuccess()
        {
            return code == SPECIFIC_CODES.RV_SUCCESS;
        }

        public string getDescription()
        {
            return description;
        }

        public string getValue()
        {
            return value;
        }

        public void setValue(string value)
        {
            this.value = value;
        }

        public void setConfigString(string configString)
        {
            this.ConfigString = configString;
        }

        public string getConfigString()
        {
            return this.ConfigString;
        }

        public override string ToString()
        {
            return "API Result: [Code="+Utils.Utils.getNullableString(""+code)
                +"],[Description="+Utils.Utils.getNullableString(description)
                +"],[Value="+Utils.Utils.getNullableString(value)
                +"],[Config="+ Utils.Utils.getNullableString(this.ConfigString) + "]";
        }

        /// <summary>
        /// Masks the value and leaves out the config string entirely.
        /// </summary>
        public string ToStringNoValue()
        {
            return "API Result: [Code=" + Utils.Utils.getNullableString("" + code)
                + "],[Description=" + Utils.Utils.getNullableString(description)
                + "],[Value=" + "*******" + "]";
        }
        /// <summary>
        /// The argument becomes the value, while the description stays the fixed success string.
        /// </summary>
        public static APIResult getSuccessResult(string description)
        {
            return new APIResult(SPECIFIC_CODES.RV_SUCCESS, APIResult.SUCCESS_STRING, description);
        }

    }
}
