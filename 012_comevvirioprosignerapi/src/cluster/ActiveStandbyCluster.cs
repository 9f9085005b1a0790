using com.evvirio.prosigner.api.utils;

namespace com.evvirio.prosigner.api.cluster
{
    class ActiveStandbyCluster : AClientSideCluster
    {
        public ActiveStandbyCluster(IWebServiceNode primary, IWebServiceNode secondary, int timeout) : base(primary, secondary, timeout)
        {
            // The first request goes to the primary.
            primary.SetLastRequestStatus(true);
        }

        /// <summary>
        /// Picks the primary while its last request succeeded or after the standby's failed,
        /// otherwise the standby; the caller must update the flags. Picking the primary makes the
        /// standby the fallback again, should the primary fail.
        /// </summary>
        public override IWebServiceNode GetNextNode()
        {
            if (node1.IsLastRequestOK() || !node2.IsLastRequestOK())
            {
                node2.SetLastRequestStatus(true);
                return node1;
            }
            else
            {
                return node2;
            }
            
        }
    }
}
