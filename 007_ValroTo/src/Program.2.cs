using ValroTo.Utils;
using System;
using System.IO;
using com.evvirio.prosigner.api;
using com.evvirio.prosigner.api.utils;
using System.Threading;
using iTextSharp.text;

namespace ValroTo
{
  /// <summary>
  /// External ValroTo signing utility. 
  /// Signs a given file locally, using user/pass against a given server,
  /// and saves the signed file on the same path.
  /// </summary>
  /// <param name="args.FilePath" > : Path to the Document to be signed</param>
  /// <param name="args.Reason" > : Reason to sign document</param>
  /// <param name="args.ContactInfo" > : User contact info</param>
  /// <param name="args.x" > : X - coordinate of the left bottom corner of the signature annotation</param>
  /// <param name="args.y" > : Y - coordinate of the left bottom corner of the signature annotation</param>
  /// <param name="args.width" > : Width of the signature annotation</param>
  /// <param name="args.height" > : Height of the signature annotation</param>
  /// <param name="args.ImageFilePath" > : Path to the signature image</param>
  /// <param name="args.locatiom" > : User signature location</param>
  /// <param name="args.ImageOnly" > : True if the annotation is the signature image without any text</param>
  /// <param name="args.sigPage" > : 1 if the annotation will appears on the first page, 0 on last page, -1 on all pages</param>
  /// <param name="args.Retry" > : Number of retries for the sign operation</param>
  /// <param name="args.SecondsInterval" > : Delay in milliseconds between every sign request</param>
  /// <param name="args.PrimURL" > : Primary signing server URL</param>
  /// <param name="args.SecURL" > : Secondary signing server URL</param>
  /// <param name="args.UserName" > : User name</param>
  /// <param name="args.password" > : ValroTo password</param>
  /// <param name="args.TimeStamp" > : True to sign with timestamp; otherwise false</param>
  /// <param name="args.OperationMode" > : Operation mode of the sign request</param>     
  static class Program
  {
    static int Main(string[] args)
    {
      // Indexes 16 and 17 must exist; a shorter argument list throws here, before any logging or
      // error code.
      string szPrimURL = args[16];
      string szSecURL = args[17];
      int nRet = 0;
      if (!(Sign(szPrimURL, szSecURL, args, out nRet)))
      {
        // The fallback swaps the two URLs, so the secondary becomes primary; its code replaces the
        // first attempt's code, and the outcome of this call is not checked.
        Sign(szSecURL, szPrimURL, args, out nRet);
      }
      return nRet;
    }

    private static bool Sign(string szPrimURL, string szSecURL, string[] args, out int nRet)
    {
      nRet = 0;
      string Filepath = args[0];
      // The reader is opened outside the try block, so a missing or unreadable file throws
      // straight out of Main instead of returning a code.
      iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(Filepath);
      double pageHeight = 842;

      string Reason = args[1];
      string ContactInfo = args[2];
      double x = (System.Convert.ToDouble(args[3]));
      double y = System.Convert.ToDouble(args[4]);
      double width = System.Convert.ToDouble(args[5]);
      double height = System.Convert.ToDouble(args[6]);
      // Argument 7 equal to "1" turns on scaling of the box coordinates to the page height.
      bool ScaleFactor = (args[7] == "1");
      int sigPage = Convert.ToInt32(args[8]);
      string sigpagestr = "";
      switch (sigPage)
      {
        case 1: sigpagestr = "first";
          break;
        case 0: sigpagestr = "last";
          break;
        case -1: sigpagestr = "all";
          break;
        // Any value other than 1, 0 or -1 is treated as first page.
        default: sigpagestr = "first";
          break;
      }
      string strReason = args[9];
      string strContactInfo = args[11];
      string ImageFilePath = args[12];
      string strLocation = args[10];
      bool ImageOnly = (args[13] == "1");
      int Retry = Convert.ToInt32(args[15]);
      int SecondsInterval = Convert.ToInt32(args[14]);
      int individual = 0;
      // Height comes from the last page only when signing the last page; the "all" case uses page
      // 1's size.
      if (sigPage == 0)
      {
        int lastPage = reader.NumberOfPages;
        Rectangle psize = reader.GetPageSize(lastPage);
        float width1 = psize.Width;
        pageHeight = psize.Height;
      }
      else
      {
        Rectangle psize = reader.GetPageSize(1);
        float width1 = psize.Width;
        pageHeight = psize.Height;
      }
      reader.Close();
      if (ScaleFactor == true)
      {
        /// default to A4 = 595 x 841
        double scaleFactor = pageHeight / 841;
        x = x * scaleFactor;
        y = y * scaleFactor;
        width = width * scaleFactor;
        height = height * scaleFactor;
      }
      SERVER_MODE mode = (SERVER_MODE)individual;
      PSSignerAPI psAPI = new PSSignerAPI(szPrimURL, szSecURL, 60000, mode, true);
      try
      {
        APIStatusResult Status = psAPI.Status();
        if (Status.IsSuccess())
        {
          Console.WriteLine("Service is UP , status: " + Status.status + ", Version: " + Status.version);
          Log.Write2Log("ValroTo Service is UP , status: " + Status.status + ", Version: " + Status.version);
        }
        else
        {
          Console.WriteLine(Status.innerErrorMessage);
          Log.Write2Log("ValroTo Service failed for file " + Filepath + " with error : " + Status.status + Status.innerErrorMessage);
          nRet = 2002;
          return false;
        }

        SigFormat FormatOptions = new SigFormat();
        FormatOptions.Contact = strContactInfo;
        FormatOptions.Reason = strReason;
        FormatOptions.sigpage = sigpagestr;
        FormatOptions.Location = strLocation;
        var imageBytes = System.IO.File.ReadAllBytes(ImageFilePath);
        FormatOptions.ImageBase64 = System.Convert.ToBase64String(imageBytes);
        FormatOptions.ImageOnly = ImageOnly;
        // Casting to int truncates toward zero, so 141.5 becomes 141.
        FormatOptions.xCordinate = (int)x;
        FormatOptions.yCordinate = (int)y;
        FormatOptions.imageHeight = (int)height;
        FormatOptions.imageWidth = (int)width;

        byte[] fileBytes = System.IO.File.ReadAllBytes(Filepath);
        string full_username = args[18];
        string password = args[19];
        // 1. Call Login
        APILoginResult loginResult = psAPI.APILogin(full_username, password);
        if (!loginResult.IsSuccess())
        {
          Console.WriteLine("API Login Failure ");
          Log.Write2Log("ValroTo API Login Failure");
          // Error codes: 2000 = login failed, 2001 = all retries used up, 2002 = service status
          // failed; the catch blocks return the exception's HResult.
          nRet = 2000;
          return false;
        }
        // 2. Prepare file bytes

        byte[] fileByte = null;
        fileByte = System.IO.File.ReadAllBytes(Filepath);
        bool success = false;
        // 3. Invoke the sign operation

        for (int retryNum = 0; retryNum < Retry; retryNum++)
        {
          APISignResult signResult = null;
          string szName = (new FileInfo(Filepath)).Name;
          // Argument 23 is used both as the operation mode and as the OPERATION_MODE value;
          // argument 22 is the timestamp flag.
          int individ = Convert.ToInt32(args[23]);

          int operationMode = Convert.ToInt32(args[23]);
          int timestamp = Convert.ToInt32(args[22]);
          signResult = psAPI.Sign(loginResult, Reason, operationMode, ContactInfo, fileByte, (OPERATION_MODE)individ, null, timestamp, FormatOptions, szName);
          if (signResult.IsSuccess())
          {
            // The source file is overwritten only after a successful result, so a failed attempt
            // leaves it unchanged.
            System.IO.File.WriteAllBytes(Filepath, signResult.GetFile());
            System.Console.WriteLine("File signed and saved to: " + Filepath);
            Log.Write2Log("File signed and saved to: " + Filepath);
            success = true;
            break;
          }
          // The wait is in milliseconds and also runs after the final failed attempt.
          Thread.Sleep(SecondsInterval);
        }

        if (!success)
        {
          System.Console.WriteLine("Unknown Error: Unable to sign file " + Filepath);
          Log.Write2Log("Unknown Error: Unable to sign file " + Filepath);
          nRet = 2001;
          return false;
        }
        return true;
      }
      /// Handle all possible errors
      catch (APIException ex)
      {
        Console.WriteLine(Message(ex));
        Log.Write2Log("Unable to sing file " + Filepath + " With Error: " + Message(ex));
        // The error code returned is the exception's HResult, whatever Message maps it to.
        nRet = ex.HResult;
        return false;
      }
      catch (Exception ex)
      {
        Console.WriteLine("Unknown Error: " + ex.Message);
        Log.Write2Log("Unable to sign file " + Filepath + " With Unknown Error: " + ex.Message);
        nRet = ex.HResult;
        return false;
      }
    }
    /// <summary>
    ///  Friendly error messages
    /// </summary>
    /// <param name="ex">API Exception, thrown by ProSigner API</param>
    /// <returns>Friendly error message</returns>
    private static String Message(APIException ex)
    {
      switch (ex.HResult)
      {
        case 608: return "Unable to connect to server";
        case 308: return "Wrong User ID";
        case 103: 
        case 110:
        case 306: return "Wrong Password";
        case 20:return "General Error";
      }
      // Codes with no mapping fall back to the full exception text.
      return ex.ToString();
    }
  }
}
