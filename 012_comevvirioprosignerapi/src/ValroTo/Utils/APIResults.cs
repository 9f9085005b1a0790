/*
 * Result objects returned by the API each carry a return code, an inner code and an inner message.
 * GenericAPIResult fills these from either reply shape, JSON_MESSAGE_REPLY or MESSAGE_OUT, whose
 * fields have different names. Subclasses add payloads such as the signed file, the login token or
 * the service status, and the calling code sets these separately.
 */
using System;

namespace ValroTo.Utils
{
  public abstract class GenericAPIResult
  {
    public int innercode;
    public string innerErrorMessage;
    public API_RETURN_CODE returncode;

    protected GenericAPIResult()
    {
    }

    /// <summary>
    /// Only returncode is checked, so a success code with a nonzero innercode still counts as
    /// success.
    /// </summary>
    public bool IsSuccess()
    {
      return returncode == API_RETURN_CODE.SUCCESS;
    }

    public void InitFromAPIResult(JSON_MESSAGE_REPLY JSONReply)
    {
      returncode = JSONReply.ReturnCode;
      innerErrorMessage = JSONReply.InnerErrorMessage;
      innercode = JSONReply.InnerCode;
    }

    /// <summary>
    /// This overload maps MESSAGE_OUT's lower-case fields, innermsg among them, onto the same three
    /// result fields.
    /// </summary>
    public void InitFromAPIResult(MESSAGE_OUT msgOut)
    {
      returncode = msgOut.returncode;
      innerErrorMessage = msgOut.innermsg;
      innercode = msgOut.innercode;
    }

    public override string ToString()
    {
      // For example, GENERAL_ERROR with 608 and "timeout" prints "API_RESULT=>[Code:
      // GENERAL_ERROR, Inner Code: 608, Inner Message: timeout]".
      return "API_RESULT=>[Code: " + returncode + ", Inner Code: " + innercode + ", Inner Message: " +
             innerErrorMessage + "]";
    }
  }

  public class APIOpenSessionResult : GenericAPIResult
  {
    public void InitFromJSON(JSON_OPEN_SESSION_REPLY JSONReply)
    {
      InitFromAPIResult(JSONReply);
    }

    public override string ToString()
    {
      return base.ToString();
    }
  }

  public class APICloseSessionResult : GenericAPIResult
  {
    public void InitFromJSON(JSON_CLOSE_SESSION_REPLY JSONReply)
    {
      InitFromAPIResult(JSONReply);
    }

    public override string ToString()
    {
      return base.ToString();
    }
  }


  public class APILoginResult : GenericAPIResult
  {
    public string jwt_token;
    public bool useCompression;

    /// <summary>
    /// Only the three status fields are copied here; jwt_token and useCompression are assigned by
    /// the caller after this call.
    /// </summary>
    public void InitFromAPIResult(JSON_LOGIN_REPLY JSONReply)
    {
      base.InitFromAPIResult(JSONReply);
    }
  }

  public class APILogoutResult : GenericAPIResult
  {
    public void InitFromAPIResult(JSON_LOGIN_REPLY JSONReply)
    {
      base.InitFromAPIResult(JSONReply);
    }

    public override string ToString()
    {
      return base.ToString();
    }
  }


  public class APISignResult : GenericAPIResult
  {
    /// <summary>
    /// The signed bytes stay null until setFile is called, and setFile is internal, so only this
    /// assembly can attach them.
    /// </summary>
    private byte[] bufferout;
    public string mReturnToken;

    public string GetReturnToken()
    {
      return mReturnToken;
    }

    public byte[] GetFile()
    {
      return bufferout;
    }

    public override string ToString()
    {
      return base.ToString();
    }

    internal void setFile(byte[] vs)
    {
      bufferout = vs;
    }
  }

  public class APIEncryptResult : GenericAPIResult
  {
    /// <summary>
    /// The base initializer does not fill this field; it stays null unless the caller assigns it.
    /// </summary>
    public byte[] file;

    public void InitFromAPIResult(JSON_LOGIN_REPLY JSONReply)
    {
      base.InitFromAPIResult(JSONReply);
    }

    public override string ToString()
    {
      return base.ToString();
    }
  }

  public class APIDecryptResult : GenericAPIResult
  {
    public byte[] file;

    public void InitFromAPIResult(JSON_LOGIN_REPLY JSONReply)
    {
      base.InitFromAPIResult(JSONReply);
    }

    public override string ToString()
    {
      return base.ToString();
    }
  }

  public class APIStatusResult : GenericAPIResult
  {
    public string status;
    public string version;

    /// <summary>
    /// The reply is a MESSAGE_OUT, so the base overload copies the status fields first; status
    /// and version are then taken from the same reply.
    /// </summary>
    public void InitFromAPIResult(STATUS_REPLY JSONReply)
    {
      base.InitFromAPIResult(JSONReply);
      status = JSONReply.ServiceStatus;
      version = JSONReply.Version;
      innerErrorMessage = JSONReply.innermsg;
    }

    public override string ToString()
    {
      // The status and version are appended after the base text, so a failed status call prints
      // empty values for both.
      return base.ToString() + ", API Status: " + status + ", API Version:" + version;
    }
  }
}
