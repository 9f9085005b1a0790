/*
 * Sends a whole file to "prosignerapi/signfile" through a cluster and returns the server's reply.
 * RemoteSigWSData carries the user, credentials, file name, signature type and token index for
 * remote calls. SignV8 gzip-compresses the file before posting when the login asks for
 * compression, and decompresses the returned buffer on success. A non-success reply becomes an
 * APIException, with its code mapped by ClientSideErrorMapper.
 */
using com.evvirio.prosigner.api.cluster;
using com.evvirio.prosigner.api.utils;
using com.evvirio.prosigner.logger.common;
using Newtonsoft.Json;
using ValroTo.Utils;
using System;
using System.Runtime.Remoting.Channels;
using System.Timers;
using static com.evvirio.prosigner.api.cluster.AClientSideCluster;

namespace com.evvirio.prosigner.api.digisign
{
    public class RemoteSigWSData
    {

        public string sessionID { get; set; }
        public string cryptoUserID { get; set; }
        public string pin { get; set; }

        public string FileName { get; set; }
        public int SigType { get; set; }
        public int tokenindex { get; set; }
        internal string ldappassword { get; set; }
        internal string otp { get; set; }
        /**
     	* Enable/Disable built in GZIP compression algorithm for data transferring.
     	*/
        public bool useCompression { get; set; } = true;

        /// <summary>
        /// Replaces null pin, FileName, sessionID and cryptoUserID with empty strings. otp and
        /// ldappassword are left as they are.
        /// </summary>
        internal void Normelize()
        {
            if (pin == null) pin = string.Empty;
            if (FileName == null) FileName = string.Empty;

            if (sessionID == null) sessionID = string.Empty;
            if (cryptoUserID == null) cryptoUserID = string.Empty;

        }
    }

    public class RemoteJSONFileSigner
    {
        public RemoteJSONFileSigner()
        {
        }
        public CRYPTO_SIGN_REPLY SignV8(APILoginResult loginRes, byte[] fileBuffer, RemoteSigWSData wsData, AClientSideCluster cluster)
        {
            LoggerManager.Instance().GetLogger().ToLog("@RemoteJSONFileSigner.SignV8");

            // This runs outside the try, so a null loginRes throws NullReferenceException without
            // being wrapped into an APIException.
            if (loginRes.useCompression)
            {
                fileBuffer = GZipCompressor.Compress(fileBuffer);
            }

            CRYPTO_SIGN_REQUEST request = new CRYPTO_SIGN_REQUEST()
            {
                cuid = wsData.cryptoUserID,
                pin = wsData.pin,
                otp = wsData.otp,
                tidx = wsData.tokenindex,
                bufferin = fileBuffer,
                filename = wsData.FileName,
                sigtype = wsData.SigType
            };

            try{
                // bufferin already holds the compressed bytes when compression is on.
                CRYPTO_SIGN_REPLY response = cluster.SubmitActionJWT<CRYPTO_SIGN_REPLY>("prosignerapi/signfile", request, loginRes.jwt_token);
                if ((response!=null) && (response.returncode == API_RETURN_CODE.SUCCESS))
                {
                    if (loginRes.useCompression)
                    {
                        // The returned buffer is decompressed only on a SUCCESS reply; error
                        // replies are never decompressed.
                        response.bufferout = GZipCompressor.Decompress(response.bufferout);
                    }
                    return response;
                }else if(response != null)
                {
                    // The error code is mapped to a client code, and the server's innermsg becomes
                    // the message. A null reply falls through to UNABLE_TO_PARSE_SERVER_RESULT.
                    throw new APIException(ClientSideErrorMapper.Get(response.returncode), response.innermsg);
                }
                throw new APIException(CLIENT_SIDE_ERROR_CODES.UNABLE_TO_PARSE_SERVER_RESULT, "Client was unable to parse server file result");
            }
            catch (APIException e)
            {
                // Catches the APIExceptions thrown just above as well as any from the cluster, and
                // rethrows them unchanged. Other exceptions become UNKNOW_ERROR.
                APILogger.Instance().Error(e.Message, null);
                Console.WriteLine(e.Message.ToString());
                throw e;
            }
            catch (Exception e)
            {
                APILogger.Instance().Error(e.Message, null);
                Console.WriteLine(e.Message.ToString());
                throw new APIException(CLIENT_SIDE_ERROR_CODES.UNKNOW_ERROR, e.Message);
            }
            
        }
    }

}
