/*
 * A client front end builds a two-node cluster of web-service nodes from the given URLs and sends
 * login, status, signing, session and logout requests through it. The ClientSideCluster chosen in
 * the constructor is the only connection state, and every request method uses it. APILogin returns
 * an APILoginResult that carries jwt_token and is the object Sign takes; the session and logout
 * calls take a token string instead. Most calls turn transport failures into result objects with
 * an error code. Input checks in APILogin, an invalid operation mode, and server-mode signing
 * throw instead.
 */
using System;
using System.Configuration;
using com.evvirio.prosigner.api.cluster;
using com.evvirio.prosigner.api.digisign;
using com.evvirio.prosigner.api.utils;
using com.evvirio.prosigner.logger.common;
using ValroTo.Utils;

namespace com.evvirio.prosigner.api
{
  public class PSSignerAPI
  {
    /// <summary>
    /// Because LOCK is static, APILogin calls are serialized across every PSSignerAPI instance in
    /// the process, not only per instance.
    /// </summary>
    private static readonly object LOCK = new object();
    private bool mIsSecure = true;
    /// <summary>
    /// Set once by the constructor and then shared by every request method; whether it is
    /// load-balanced or active-standby decides how requests are spread over the two nodes.
    /// </summary>
    private AClientSideCluster ClientSideCluster;

    public PSSignerAPI(string primaryServerURL, string secondaryServerURL = null, int connectionTimeOut = 6000,
      SERVER_MODE mode = SERVER_MODE.ACTIVE_STANDBY, bool isSecure = true)
    {
      mIsSecure = isSecure;
      // The logger is initialized before the first log call, at the level that GetDefaultLevel
      // reads from configuration, and this runs again on each construction.
      LoggerManager.Init("psclient", null, GetDefaultLevel());
      LoggerManager.Instance().GetLogger().ToLog(
        "@PSSignerAPIV8.PSSignerAPI", LOG_LEVEL.DEBUG);

      // The constructor throws only when both URLs are empty; a single empty URL is accepted and
      // still wrapped in a WebServiceNode.
      if (string.IsNullOrEmpty(primaryServerURL) && string.IsNullOrEmpty(secondaryServerURL))
      {
        LoggerManager.Instance().GetLogger().ToLog(
          "Invalid web service URLs, BOTH URLs CANNOT be null or empty!");
        throw new Exception("Invalid web service URLs, BOTH URLs CANNOT be null or empty!");
      }

      primaryServerURL = ValroTo.Utils.Utils.normalizeURL(primaryServerURL);
      secondaryServerURL = ValroTo.Utils.Utils.normalizeURL(secondaryServerURL);

      IWebServiceNode primaryServerNode = new WebServiceNode(primaryServerURL);
      IWebServiceNode secondaryServerNode = new WebServiceNode(secondaryServerURL);

      // Any mode other than LOAD_BALANCE, including the ACTIVE_STANDBY default, builds an
      // active-standby cluster.
      if (mode == SERVER_MODE.LOAD_BALANCE)
        ClientSideCluster =
          new LoadBalancedCluster(primaryServerNode, secondaryServerNode, connectionTimeOut);
      else
        ClientSideCluster =
          new ActiveStandbyCluster(primaryServerNode, secondaryServerNode, connectionTimeOut);

      LoggerManager.Instance().GetLogger().ToLog(ClientSideCluster.ToString());
    }

    /// <summary>
    /// Reads appSettings "logLevel", upper-cases it and parses it as a LOG_LEVEL name, so "debug"
    /// gives DEBUG. A missing or empty setting keeps INFO, and a value that names no member makes
    /// Enum.Parse throw, which falls back to ERROR.
    /// </summary>
    private LOG_LEVEL GetDefaultLevel()
    {
      var level = LOG_LEVEL.INFO;
      try
      {
        var logLevel = ConfigurationManager.AppSettings["logLevel"];
        if (!string.IsNullOrEmpty(logLevel))
        {
          logLevel = logLevel.ToUpper();
          level = (LOG_LEVEL) Enum.Parse(typeof(LOG_LEVEL), logLevel);
        }
      }
      catch
      {
        level = LOG_LEVEL.ERROR;
      }

      return level;
    }

    public APISignResult Sign(APILoginResult loginRes, string cuid, int tidx, string pin, byte[] fileIn,
      OPERATION_MODE opMod = OPERATION_MODE.LOCAL_SIGN, string otp = null, int sigTypeID = 0,
      SigFormat sigFormat = null, String fileName = null)
    {
      // Both signing modes use this request data, which carries the user id, pin, optional otp,
      // signature type and token index.
      var wsData = new RemoteSigWSData
      {
        cryptoUserID = cuid,
        otp = otp,
        pin = pin,
        FileName = fileName,
        SigType = sigTypeID,
        tokenindex = tidx
      };

      // Server mode sends the whole file to the service, and the signed bytes come back in
      // sres.bufferout.
      if (opMod == OPERATION_MODE.SERVER_SIGN)
        try
        {
          var sres = new RemoteJSONFileSigner().SignV8(loginRes, fileIn, wsData, ClientSideCluster);
          var res = new APISignResult
          {
            returncode = sres.returncode,
            innercode = sres.innercode,
            innerErrorMessage = sres.innermsg
          };

          // On a non-success code the result keeps the service's codes but gets no file, so
          // GetFile returns null.
          if (sres.returncode == API_RETURN_CODE.SUCCESS)
            res.setFile(sres.bufferout);

          return res;
        }
        catch (APIException ae)
        {
          LoggerManager.Instance().GetLogger().ToLog("Exception was thrown," + ae);
          throw ae;
        }
        catch (Exception ex)
        {
          LoggerManager.Instance().GetLogger().ToLog("Exception was thrown, " + ex.Message);
          throw new APIException(CLIENT_SIDE_ERROR_CODES.UNKNOW_ERROR, "Fail to Sign file " + ex.Message);
        }
      else if (opMod == OPERATION_MODE.LOCAL_SIGN)
        try
        {
          var pdfSignerParams = new PDFSignatureParams();
          pdfSignerParams.SetFileBuffer(fileIn);
          // When sigFormat is null, none of the placement, image, reason or font setters run, and
          // the parameters carry only the file buffer.
          if (sigFormat != null)
          {
            pdfSignerParams.SetURX(sigFormat.xCordinate, true);
            pdfSignerParams.SetURY(sigFormat.yCordinate, true);
            pdfSignerParams.SetLLX(sigFormat.imageWidth, true);
            pdfSignerParams.SetLLY(sigFormat.imageHeight, true);
            pdfSignerParams.SetBase64Image(sigFormat.ImageBase64, true);
            pdfSignerParams.SetReason(sigFormat.Reason, true);
            pdfSignerParams.SetImageOnly(sigFormat.ImageOnly, true);
            pdfSignerParams.SetFontID(sigFormat.fontid, true);
          }

          var sres = LocalPDFSigner3.Instance(ClientSideCluster).Sign(loginRes,
            wsData, pdfSignerParams, null);
          // The result starts as success and is overwritten below if the local signer reports
          // anything other than SUCCESS.
          var res = new APISignResult
          {
            returncode = API_RETURN_CODE.SUCCESS,
            innercode = (int)API_RETURN_CODE.SUCCESS,
            innerErrorMessage = "SIG OK"
          };

          if (sres.actionRes == ACTION_RESULT.SUCCESS)
            res.setFile(sres.resultBuffer);
          else
          {
            // A local failure is reported as FILE_SIGNATURE_FAILD, with innercode set to the
            // numeric ACTION_RESULT and the message set to its name.
            res.returncode = API_RETURN_CODE.FILE_SIGNATURE_FAILD;
            res.innercode = (int)sres.actionRes;
            res.innerErrorMessage = sres.actionRes.ToString();
          }

          return res;
        }
        catch (APIException ae)
        {
          LoggerManager.Instance().GetLogger().ToLog("Exception was thrown," + ae);
          // Local failures always report GENERAL_ERROR with innercode 4; this branch hides
          // the APIException detail behind a fixed message.
          var res = new APISignResult
          {
            returncode = API_RETURN_CODE.GENERAL_ERROR,
            innercode = (int)API_RETURN_CODE.GENERAL_ERROR,
            innerErrorMessage = "Unable to sign file"
          };

          return res;
        }
        catch (Exception ex)
        {
          // Unlike the APIException branch, this one passes the exception message through to the
          // caller.
          LoggerManager.Instance().GetLogger().ToLog("Exception was thrown, " + ex.Message);
          var res = new APISignResult
          {
            returncode = API_RETURN_CODE.GENERAL_ERROR,
            innercode = (int)API_RETURN_CODE.GENERAL_ERROR,
            innerErrorMessage = ex.Message
          };

          return res;
        }
      else
      {
        // Any operation mode other than the two handled above throws a plain Exception.
        LoggerManager.Instance().GetLogger()
          .ToLog("API client initiated with invalid operation mode");
        throw new Exception("Invalid operating mode");
      }
    }

    /// <summary>
    /// Never throws for transport errors; they come back as GENERAL_ERROR with innercode
    /// 608 and the exception message.
    /// </summary>
    public APIStatusResult Status()
    {
      LoggerManager.Instance().GetLogger().ToLog("@");

      STATUS_REPLY sts;
      try
      {
        // The status request sends no body; the reply fills an APIStatusResult through its
        // STATUS_REPLY overload.
        sts = ClientSideCluster.SubmitAction<STATUS_REPLY>("prosignerapi/status", null);
      }
      catch (Exception ex)
      {
        LoggerManager.Instance().GetLogger().ToLog("Exception was thrown: " + ex.Message);
        sts = new STATUS_REPLY
        {
          returncode = API_RETURN_CODE.GENERAL_ERROR, innercode = 608, innermsg = ex.Message
        };
      }

      var stsres = new APIStatusResult();
      stsres.InitFromAPIResult(sts);
      return stsres;
    }

    public APILoginResult APILogin(string apiid, string apikey)
    {
      // The lock is held for the whole login, including the network round trip, so concurrent
      // logins on any instance wait for it.
      lock (LOCK)
      {
        LoggerManager.Instance().GetLogger().ToLog("@");
        // Missing credentials throw an APIException before any request is sent, unlike the
        // failures below, which are returned as results.
        if (string.IsNullOrEmpty(apiid))
        {
          LoggerManager.Instance().GetLogger().ToLog("APIID is null of empty, throwing exception...");
          throw new APIException(CLIENT_SIDE_ERROR_CODES.INPUT_VALIDATION_INVALID_API_ID,
            "API id can't be null");
        }

        if (string.IsNullOrEmpty(apikey))
        {
          LoggerManager.Instance().GetLogger().ToLog("APIKEY is null of empty, throwing exception...");
          throw new APIException(CLIENT_SIDE_ERROR_CODES.INPUT_VALIDATION_INVALID_API_KEY,
            "API key can't be null");
        }

        API_LOGIN_REPLY resp = null;

        try
        {
          var loginrequest = new API_LOGIN_REQUEST
          {
            apiid = apiid,
            apikey = apikey
          };

          resp = ClientSideCluster.SubmitAction<API_LOGIN_REPLY>("prosignerapi/login", loginrequest);

          // Only the success path copies jwt_token and useCompression; on the error path they keep
          // their defaults, null and false.
          if (resp.returncode == API_RETURN_CODE.SUCCESS)
          {
            var res = new APILoginResult();
            res.InitFromAPIResult(resp);
            res.jwt_token = resp.jwt_token;
            res.useCompression = resp.usecompression;
            return res;
          }

          // A non-success reply is rethrown so it joins the catch path; the caller then sees
          // GENERAL_ERROR with 608 and the original code's name as the message, not the
          // service's own code.
          throw new Exception(resp.returncode.ToString());
        }
        catch (Exception ex)
        {
          LoggerManager.Instance().GetLogger().ToLog(ex.Message);
          resp = new API_LOGIN_REPLY
          {
            returncode = API_RETURN_CODE.GENERAL_ERROR,
            innercode = 608,
            innermsg = ex.Message
          };

          var res = new APILoginResult();
          res.InitFromAPIResult(resp);
          return res;
        }
      }
    }

    /// <summary>
    /// Delegates to SubmitSession, so an empty token gets INVALID_TOKEN without contacting the
    /// cluster; the token is also sent inside the request body.
    /// </summary>
    public APIOpenSessionResult OpenSession(string token, string cuid, string pin, string sigType)
    {
      var res = new APIOpenSessionResult();
      res.InitFromJSON(SubmitSession<JSON_OPEN_SESSION_REPLY>("prosignerapi/opensession", token,
        new JSON_OPEN_SESSION_REQUEST { token = token, cuID = cuid }));
      return res;
    }

    public APICloseSessionResult CloseSession(string token, string cuid)
    {
      var res = new APICloseSessionResult();
      res.InitFromJSON(SubmitSession<JSON_CLOSE_SESSION_REPLY>("prosignerapi/closesession", token,
        new JSON_CLOSE_SESSION_REQUEST { token = token, cuid = cuid }));
      return res;
    }

    public APILogoutResult Logout(string token)
    {
      var res = new APILogoutResult();
      res.InitFromAPIResult(SubmitSession<JSON_LOGOUT_REPLY>("prosignerapi/logout", token,
        new JSON_API_LOGOUT_REQUEST { token = token }));
      return res;
    }

    /// <summary>
    /// Like Status, never throws: a missing token is refused here and a transport error comes back as
    /// GENERAL_ERROR with innercode 608.
    /// </summary>
    private T SubmitSession<T>(string url, string token, object request) where T : JSON_MESSAGE_REPLY, new()
    {
      LoggerManager.Instance().GetLogger().ToLog("@" + url);
      // An empty token yields INVALID_TOKEN for both the return code and, as its numeric value,
      // the inner code; nothing is sent to the cluster.
      if (string.IsNullOrEmpty(token))
        return new T
        {
          ReturnCode = API_RETURN_CODE.INVALID_TOKEN, InnerCode = (int)API_RETURN_CODE.INVALID_TOKEN,
          InnerErrorMessage = "Token can't be null"
        };

      try
      {
        return ClientSideCluster.SubmitAction<T>(url, request);
      }
      catch (Exception ex)
      {
        LoggerManager.Instance().GetLogger().ToLog("Exception was thrown: " + ex.Message);
        return new T { ReturnCode = API_RETURN_CODE.GENERAL_ERROR, InnerCode = 608, InnerErrorMessage = ex.Message };
      }
    }
  }
}
