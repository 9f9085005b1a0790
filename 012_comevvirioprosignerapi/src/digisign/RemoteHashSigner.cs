/*
 * Posts two server actions through a cluster with the caller's JWT. One sends an already prepared
 * digest to "prosignerapi/signhash" for signing. The other fetches signing settings from
 * "prosignerapi/config". Both log and rethrow an APIException unchanged. Any other exception
 * becomes an APIException with UNKNOW_ERROR and the original message. This includes the cluster's
 * failure after both nodes are tried.
 */
using Org.BouncyCastle.Math;
using com.evvirio.prosigner.api.utils;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.Utilities.IO.Pem;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Math.EC.Rfc8032;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Ocsp;
using ValroTo.Utils;
using Xfinium.Pdf.DigitalSignatures;
using com.evvirio.prosigner.api.cluster;

namespace com.evvirio.prosigner.api.digisign
{
    public class RemoteHashSigner
    {
        /// <summary>
        /// Sends a prepared digest, not a file, to "signhash". With no login it returns an
        /// INVALID_TOKEN reply instead of throwing.
        /// </summary>
        public static ValroTo.Utils.CRYPTO_SIGN_REPLY Sign(APILoginResult loginRes, byte[] fileBuffer, RemoteSigWSData wsData, AClientSideCluster cluster)
        {

            com.evvirio.prosigner.api.utils.APILogger.Instance().Debug("Enter@RemoteHashSigner.Sign");
            if (loginRes == null)
            {
                ValroTo.Utils.CRYPTO_SIGN_REPLY ret = new ValroTo.Utils.CRYPTO_SIGN_REPLY();
                ret.returncode = API_RETURN_CODE.INVALID_TOKEN;
                ret.innermsg = "Invalid JWT authentication token";
                return ret;
            }

            // bufferin carries the caller's bytes, which LocalPDFSigner3 fills with a DER
            // DigestInfo. Unlike the file request, no sigtype is set.
            ValroTo.Utils.CRYPTO_SIGN_REQUEST request = new ValroTo.Utils.CRYPTO_SIGN_REQUEST()
            {
                cuid = wsData.cryptoUserID,
                pin = wsData.pin,
                otp = wsData.otp,
                tidx = wsData.tokenindex,
                bufferin = fileBuffer,
                filename = wsData.FileName,
            };

            try
            {
                // The reply is returned even when its returncode is not SUCCESS; the caller must
                // check it.
                return cluster.SubmitActionJWT<ValroTo.Utils.CRYPTO_SIGN_REPLY>("prosignerapi/signhash", request, loginRes.jwt_token);
            }
            catch (APIException e)
            {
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

        /// <summary>
        /// There is no null check on loginRes here. A null login throws NullReferenceException
        /// inside the try, so it surfaces as an APIException with UNKNOW_ERROR.
        /// </summary>
        public static ValroTo.Utils.CRYPTO_SIGN_CONFIG_REPLY GetSigConfig(APILoginResult loginRes, string cuid, int _tidx, AClientSideCluster cluster)
        {
            com.evvirio.prosigner.api.utils.APILogger.Instance().Debug("Enter@RemoteHashSigner.GetSigConfig");

            ValroTo.Utils.CRYPTO_SIGN_CONFIG_REQUEST request = new ValroTo.Utils.CRYPTO_SIGN_CONFIG_REQUEST()
            {
                cuid = cuid,
                tidx = _tidx,
            };

            try
            {
                // The returned config is not checked; LocalPDFSigner3.Sign tests its returncode.
                return cluster.SubmitActionJWT<ValroTo.Utils.CRYPTO_SIGN_CONFIG_REPLY>("prosignerapi/config", request, loginRes.jwt_token);
            }
            catch (APIException e)
            {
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
