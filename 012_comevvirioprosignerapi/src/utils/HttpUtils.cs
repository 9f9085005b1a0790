/*
 * Small HTTP helpers built on WebClient. Get returns the response body as text, and Post sends an
 * empty form and decodes the reply. Both wrap any failure in an APIException with
 * ERROR_READING_FROM_URL, the URL and the original message. GetJSSerializer returns a JSON
 * serializer without the default length limit.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Script.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Collections.Specialized;

namespace com.evvirio.prosigner.api.utils
{
    public class HttpUtils
    {
        static HttpClient client = new HttpClient();

        public static string Get(string url)
        {
            try
            {
                using (WebClient client = new WebClient())
                using (var streamReader = new System.IO.StreamReader(client.OpenRead(url)))
                {
                    return streamReader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                // Connection, HTTP status and read errors all end up as this single error code.
                throw new APIException(CLIENT_SIDE_ERROR_CODES.ERROR_READING_FROM_URL, "Unable to perform Get to url " + url + " " + ex.Message);
            }
    }

    public static string Post(string url)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    NameValueCollection postData = new NameValueCollection();
                    // Sends an empty form-encoded body, so only the URL carries request data.
                    byte[] responseb = client.UploadValues(url, "Post", postData);

                    // The reply is decoded with the platform's default encoding, not the charset
                    // in the response headers.
                    return Encoding.Default.GetString(responseb);
                }
            }
            catch (Exception ex)
            {
                throw new APIException(CLIENT_SIDE_ERROR_CODES.ERROR_READING_FROM_URL, "Unable to perform Get to url " + url+" "+ ex.Message);
            }
        }

        public static JavaScriptSerializer GetJSSerializer()
        {
            // Raising MaxJsonLength to int.MaxValue lets large payloads deserialize without a
            // length error.
            return new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
        }
    }
}
