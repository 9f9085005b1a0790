/*
 * Puts the millisecond timeout given at construction on every request this WebClient creates.
 */
using System;
using System.Net;

namespace ValroTo.Utils
{
    /// <summary>
    /// WebClient whose requests give up after timeout milliseconds.
    /// </summary>
    public class TimedOutWebClient : WebClient
    {
        private int timeout;

        public TimedOutWebClient(int timeout)
        {
            this.timeout = timeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            // Timeout.Infinite (-1) turns the limit off; any other negative makes the request
            // setup throw.
            request.Timeout = timeout;
            return request;
        }
    }
}
