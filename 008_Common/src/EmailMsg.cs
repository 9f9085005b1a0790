namespace Common
{
    /// <summary>
    /// Message passed to SendEmail.exe as XML. EmailType picks which group of fields is filled: "0"
    /// uses the license fields, "1" uses the pickup-file fields.
    /// </summary>
    public class EmailMsg
    {
        public string EmailType;	// 0: license 1: send pickup file
        /*
        Send pickup file
        */
        public string Subject;
        public string FilePath;
        public bool IsBodyText;
        public string Body;
        public string HTML;
        public string Attach;
        public bool IsSignature;    // Whether read signature from Outlook
        /*
        Send license request
        */
        public string LicenseEmail;
        public string Name;
        public string Company;
        public bool IsSMTP;
        public string ProdName;
        public bool IsModal;
    }
}
