/*
 * Defines the JSON request and reply types exchanged with the signing API, along with a helper
 * that reads and writes them. Every reply derives from JSON_MESSAGE_REPLY, whose constructor fills
 * ServerID, so each new reply already names the server. The helper sets return codes, checks them
 * and copies the common fields between replies. ToJson and FromJson share one static
 * JavaScriptSerializer and raise its length limit before each call, so large base64 buffers fit.
 * JavaScriptSerializer writes public fields and properties alike, so both forms in these classes
 * appear in the JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Web.Script.Serialization;

/**
 * @class    @file JSONMessageProtocol.cs  
 * 
 *  JSON MESSAGE PROTOCOL TO ACHIEVE ALL THE INTERCHANGE MESSAGES BETWEEN THIRD PARTE API AND PROSIGNERAPI.
 * 
 *  */
namespace ValroTo.Utils
{
    /**
     * Helper to get always blank values. Because it is the key to initialize all related object.
     **/ 
    public class JSONHelper
    {
        /// <summary>
        /// Shared by ToJson and FromJson. Any other code that uses it directly also gets the raised
        /// length limit once either method has run.
        /// </summary>
        public static JavaScriptSerializer serializer = new JavaScriptSerializer();

        /// <summary>
        /// Set result to success. First value in the constructor..
        /// </summary>
        /// <param name="msg"></param>
        public static void SetSuccess(JSON_MESSAGE_REPLY msg)
        {
            msg.ReturnCode = API_RETURN_CODE.SUCCESS;
        }

        /// <summary>
        /// Sets the outbound message to success and stamps the server id. MESSAGE_OUT starts with
        /// an empty serverid, so skipping this call leaves it blank.
        /// </summary>
        public static void Initialize(MESSAGE_OUT msg)
        {

            msg.returncode = API_RETURN_CODE.SUCCESS;

            msg.serverid = Utils.GetServerID();
        }

        public static Boolean IsSuccess(MESSAGE_OUT msg)
        {
            return (msg.returncode == API_RETURN_CODE.SUCCESS);
        }

        /// <summary>
        /// Checks only the general code; InnerCode and InnerErrorMessage are ignored.
        /// </summary>
        public static Boolean IsSuccess(JSON_MESSAGE_REPLY msg)
        {
            return (msg.ReturnCode == API_RETURN_CODE.SUCCESS);
        }


        /// <summary>
        /// Copies only the four base fields; fields of derived reply types keep their values on the
        /// target. Nothing happens if either side is null.
        /// </summary>
        public static void CopyObjects(JSON_MESSAGE_REPLY from, JSON_MESSAGE_REPLY to)
        {
            if (from != null && to != null)
            {
                to.ReturnCode = from.ReturnCode;
                to.InnerCode = from.InnerCode;
                to.InnerErrorMessage = from.InnerErrorMessage;
                to.ServerID = from.ServerID;
            }

        }

        //METODO OBJECT : TO BE CONVERTED IN STRING, T : CONVERTED FROM STR
        public static String ToJson(Object obj)
        {
            // A null object yields an empty string rather than the JSON text "null".
            if (obj == null)
                return String.Empty;

            // The serializer's default limit is about two million characters; raising it lets
            // large base64 payloads through instead of failing.
            serializer.MaxJsonLength = Int32.MaxValue;
            return serializer.Serialize(obj);
        }

        public static T FromJson<T>(string json_string)
        {
            serializer.MaxJsonLength = Int32.MaxValue;
            return serializer.Deserialize<T>(json_string);
        }

    }//Class

    //BASE MESSAGE OBJECT FOR OUTPUT
    /// <summary>
    /// PRIVATE MESSAGE Base reply for outbound operations.
    /// </summary>
    public class JSON_MESSAGE_REPLY
    {

        /// <summary>
        /// ReturnCode is not set here, so a new reply holds the enum's default value until
        /// SetSuccess or another assignment sets it.
        /// </summary>
        public JSON_MESSAGE_REPLY() { ServerID = Utils.GetServerID();  }
        /// <summary>
        /// General return code
        /// </summary>
        public API_RETURN_CODE ReturnCode;
        /// <summary>
        /// Inner return code to know which err was generated.
        /// </summary>
        public int InnerCode;
        /// <summary>
        /// Some delatils of error if required. Empty in other cases..
        /// </summary>
        public String InnerErrorMessage;
        /// <summary>
        /// Who said achieve operation. Main ProSignerAPi controlle ir the node. Windows id given as string
        /// Format: APIC:<string id> or NODE:<string ID
        /// </summary>
        public String ServerID;

    }



/**
 * Opensession request must include the token CLIENT secret.
 **/
    public class JSON_OPEN_SESSION_REQUEST
    {
        //jwt bearer
        public String token { get; set; }
        //User to be validated. Use it to validate availability.
        public String cuID { get; set; }
    }

    /// <summary>
    /// Adds nothing to the base fields.
    /// </summary>
    public class JSON_OPEN_SESSION_REPLY:JSON_MESSAGE_REPLY
    {
        
    } 

    public class JSON_CLOSE_SESSION_REQUEST
    {
        public String token;

        public String cuid;

        public String ldapaccount { get; set; }
    }

    public class JSON_CLOSE_SESSION_REPLY:JSON_MESSAGE_REPLY
    {

    }

    /**
     * Return the general signature configuration.
     * */
    public class JSON_CLIENT_CONFIG_REQUEST
    {
        public String token;
        public String cuid;
        public String sigtypeid;
    }

    /// <summary>
    /// Mirrors CRYPTO_SIGN_CONFIG_REPLY but uses lower-case coordinate names and has no MaxSigCount
    /// or PolicyId, so the JSON names differ between the two.
    /// </summary>
    public class JSON_CLIENT_CONFIG_REPLY : JSON_MESSAGE_REPLY
    {
        public int x_cordinate { get; set; }
        public int y_cordinate { get; set; }
        public int width { get; set; }
        public int height { get; set; }
        public String ImageBase64 { get; set; }
        public String Reason { get; set; }
        public String Contact { get; set; }
        public String Location { get; set; }
        public int ImageOnly { get; set; }
        public String sigpage { get; set; }
        public int FontSize { get; set; }
        public String FontID { get; set; }
        public List<string> ChainB64Values;

    }

    /**
     * ClientApi can send a apiuid to identify, shuld be the same in this app.
     **/
    public class JSON_API_LOGIN_REQUEST
        {
            public String apiid;
            public String apikey;

            //check for CODED SESSION to secure messages. It must be the same generated in DeCryptDOmain.
            public String iv;

        }

    /// <summary>
    /// Private class to share msg between apiclient and pro.
    /// </summary>
    public class JSON_API_SECURE_MESSAGE
    {
        //PROTOTYPE object to test secure session between ProAPic=>ProAPIs
        public String base64EncryptedSerializedObject;
    }

    public class JSON_LOGIN_REPLY : JSON_MESSAGE_REPLY
    {
        
        public String token;

    }


    public class JSON_API_LOGOUT_REQUEST
    {
        public String token;
    }

    public class JSON_LOGOUT_REPLY: JSON_MESSAGE_REPLY
    {

    }

/**
 * SIGN INBOUND
 * **/
    public class JSON_SIGN_REQUEST
    {
        public String token;
        public String fileName;
        public String cuid;
        public String pin;
        public Boolean useCompression;
        public String sigtype;
        /// <summary>
        /// Document content as a string, whereas SIGN_REQUEST carries the file as a byte array.
        /// </summary>
        public String buffer;
        public String callbackURL;
        public String ldappassword;
        public String otp;
        /// <summary>
        /// Both stay 0 when the JSON leaves them out, because the deserializer only sets members
        /// present in the text.
        /// </summary>
        public int additional = 0; 
        public int tokenindex = 0;

        /// <summary>
        /// [default = 0 : [PIN, 1: LDAP, 2: HODU, 3: KMS, 4:PSS ]
        /// </summary>
        public AUTHENTICATION_TYPE authtype { get; set; }
    }

    public class JSON_SIGN_REPLY:JSON_MESSAGE_REPLY
    {

        public String buffer;

    }

/**
 * SIGN FAST INBOUND
 * **/
    public class JSON_FAST_SIGN_REQUEST
    {
        public String token;
        public String fileName;
        public String cuID;
        public String pin;
        /// <summary>
        /// Carries a digest to sign instead of the whole document; the matching reply type returns
        /// the signature as text.
        /// </summary>
        public String digest;
        public int additional = 0; //It can be used to store the TokenIndex, for multiple cert in P12 ***ATTENTION***

    }

    public class JSON_FAST_SIGN_REPLY:JSON_MESSAGE_REPLY
    {
        public String signature;

    }

    /***
     * 
     * STATUS MESSAGE
     */

    public class JSON_STATUS_REPLY : JSON_MESSAGE_REPLY
    {

        public String ServiceStatus;
        public String Version;

    }

    

    public class JSON_SIGN_ASYNC_REPLY : JSON_MESSAGE_REPLY
    {
        /// <summary>
        /// Returns only an id and no signed buffer.
        /// </summary>
        public String docID;
    }

    public class JSON_GET_OTP_REQUEST
    {
        public String token;
        public String cuID;
    }

    public class JSON_GET_OTP_REPLY : JSON_MESSAGE_REPLY
    {

    }

    
}
