/*
 * Interface for signing a file buffer remotely from config, service data, a server cluster and a
 * token index.
 */
using ValroTo.Utils;
using com.evvirio.prosigner.api.utils;

namespace com.evvirio.prosigner.api.digisign
{
    interface IRemotePDFSigner
    {
        byte[] sign(byte[] fileBuffer, JSON_CLIENT_CONFIG_REPLY sigInfo, RemoteSigWSData wsData, cluster.AClientSideCluster cluster, int tokenindex);
    }
}
