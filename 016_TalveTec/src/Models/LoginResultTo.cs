/*
 * Login response body: the access token, the server API URL to use from then on, and the server
 * mode.
 */
using Newtonsoft.Json;

namespace TalveTec.Models
{
    public class LoginResultTo
    {
        [JsonProperty("token")]
        public string AccessToken { get; set; }
        [JsonProperty("url")]
        public string ServerAPIUrl { get; set; }
        [JsonProperty("mode")]
        public string ServerMode { get; set; }

    }
}
