using com.evvirio.prosigner.api.utils;

namespace com.evvirio.prosigner.api.cluster
{
    class ActiveStandbyCluster : AClientSideCluster
    {
        public ActiveStandbyCluster(IWebServiceNode primary, IWebServiceNode secondary, int timeout) : base(primary, secondary, timeout)
        {
            // A new node's flag defaults to false, so without this the first request would go to
            // the standby.
            primary.SetLastRequestStatus(true);
        }

        /// <summary>
        /// Picks the primary while its last request succeeded, otherwise the standby; the caller
        /// must update the flags.
        /// </summary>
        public override IWebServiceNode GetNextNode()
        {
            if (node1.IsLastRequestOK())
            {
                return node1;
            }
            else
            {
                return node2;
            }
            
        }
    }
}
