/*
 * Holds a fixed URL and a success flag that callers set after each request, so a cluster can read
 * the flag when choosing between nodes.
 */
namespace com.evvirio.prosigner.api.cluster
{
    public class WebServiceNode : IWebServiceNode
    {
        /// <summary>
        /// Starts false, so a new node reads as failed until someone sets a status.
        /// </summary>
        bool lastRequestOK;
        string url = string.Empty;
        
        public WebServiceNode(string url)
        {
            this.url = url;
        }
        
        public string GetURL()
        {
            return url;
        }

        public bool IsLastRequestOK()
        {
            return lastRequestOK;
        }

        public void SetLastRequestStatus(bool isSuccess)
        {
            lastRequestOK = isSuccess;
        }

        override public string ToString()
        {
            return "WebServiceNode: " + url;
        }
    }
}
