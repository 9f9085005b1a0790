/*
 * Server endpoint: its URL and whether its last request succeeded.
 */
namespace com.evvirio.prosigner.api.cluster
{
    public interface IWebServiceNode
    {
        string GetURL();
        bool IsLastRequestOK();
        void SetLastRequestStatus(bool isSuccess);
    }
}
