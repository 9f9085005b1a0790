/*
 * Exception that carries a client-side error code. The code is also copied into HResult, and the
 * description becomes the exception Message.
 */
using System;
using System.Linq;
using System.Text;

namespace com.evvirio.prosigner.api.utils
{
    public class APIException : Exception
    {
        public CLIENT_SIDE_ERROR_CODES errorCode { get; set; }
        public string errorCodeDescription { get; set; } = string.Empty;

        public APIException(CLIENT_SIDE_ERROR_CODES errorCode, string errorCodeDescription) : base(errorCodeDescription)
        {
            this.errorCode = errorCode;
            HResult = (int)errorCode;
            this.errorCodeDescription = errorCodeDescription;
        }

        /// <summary>
        /// Example: code X and description d give "API Exception =&gt; {[API Error Code
        /// =&gt;X],[Error Description =&gt;d]}" plus a newline. Without a description, the text
        /// ends after the code bracket.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("API Exception => {[API Error Code =>");
            sb.Append(errorCode.ToString()+"]");
            if (!String.IsNullOrEmpty(errorCodeDescription))
            {
                sb.Append(",[Error Description =>"+errorCodeDescription+"]}");
            }
            sb.AppendLine();
            return sb.ToString();
        }
    }
}
