using System.Net;
using System.Text;
using System.Threading.Tasks;
using ValroTo.Utils;

namespace com.evvirio.prosigner.api.utils
{
    /// <summary>
    /// POSTs a JSON body to a node and returns the reply's text; the timeout is in milliseconds.
    /// </summary>
    public static class WebServicesUtils
    {
        public static string PostTimedOutRequest(string url, string json, int timeout, string contentType)
        {
            return Post(url, json, timeout, contentType, null);
        }

        /// <summary>
        /// Sends the JWT as a Bearer token.
        /// </summary>
        public static Task<string> PostTimedOutRequestJWTAsync(string url, string json, string jwt, int timeout)
        {
            return Task.Run(() => Post(url, json, timeout, "application/json", "Bearer " + jwt));
        }

        private static string Post(string url, string json, int timeout, string contentType, string authorization)
        {
            using (TimedOutWebClient client = new TimedOutWebClient(timeout))
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = contentType;
                if (authorization != null)
                    client.Headers[HttpRequestHeader.Authorization] = authorization;
                return client.UploadString(url, json);
            }
        }
    }
}
