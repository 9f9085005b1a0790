/*
 * Defines the message classes of the session-based protocol and of node management. MESSAGE gives
 * every message a sessionid; MESSAGE_IN marks inbound requests, and MESSAGE_OUT adds the outbound
 * result fields, starting as success with empty texts. Crypto requests share cuid, pin, token, otp
 * and tokenindex through CRYPTO_OP_REQUEST, while some later requests declare similar fields
 * themselves under other names. Node replies reuse MESSAGE_OUT, and the pull-logs reply carries
 * log records together with a count.
 */
using System;
using System.Collections.Generic;
using com.evvirio.prosigner.logger.common;

namespace ValroTo.Utils
{
    /************
     * NodeUtil: POST {"jsonConfig":"{....}""
     * */
    public class NODE_REQUEST
    {
        /// <summary>
        /// Holds the configuration as JSON text inside a string, so the configuration must be
        /// decoded in a second step after the outer body.
        /// </summary>
        public String jsonConfig;

    }

    /// <summary>
    /// Each message must store the session id.
    /// </summary>
    public class MESSAGE
    {

        public String sessionid;
    }

    /// <summary>
    /// Inbound message must validate the session id
    /// </summary>

    public class MESSAGE_IN : MESSAGE
    {
    }

    /// <summary>
    /// Outbound message mus store always the ReturnCode.
    /// </summary>
    public class MESSAGE_OUT : MESSAGE
    {
        /// <summary>
        /// These defaults make a newly built reply read as success until code sets an error.
        /// JSONHelper.Initialize sets the same code and also fills serverid.
        /// </summary>
        public API_RETURN_CODE returncode = API_RETURN_CODE.SUCCESS;

        public int innercode = 0;

        public String innermsg = "";

        public String serverid = "";
    }

    /// <summary>
    /// Hello request. Apiuid sending to server.
    /// </summary>

    public class HELLO_REQUEST : MESSAGE_IN
    {
        public String apiuid;

    }

    /// <summary>
    /// The server response with administratd challenge.
    /// </summary>

    public class HELLO_REPLY : MESSAGE_OUT
    {
        public String challenge;
        public string iv; //v3.0
    }

    /// <summary>
    /// Status request. Include any other parameter if needed.
    /// </summary>
    public class STATUS_REQUEST
    {

    }

    /// <summary>
    /// Status reply. Include any other parameter if needed.
    /// </summary>

    public class STATUS_REPLY : MESSAGE_OUT
    {
        public String ServiceStatus;
        public String Version;

    }

    /// <summary>
    /// Reply for cryptogram operations: has a token for accessing to file.
    /// </summary>
    public class CRYPTO_OP_REPLY : MESSAGE_OUT
    {
        public String token;

    }

    /// <summary>
    /// Login request.
    /// </summary>

    public class LOGIN_REQUEST : MESSAGE_IN
    {

        public String response;
    }

    public class LOGIN_REPLY : MESSAGE_OUT
    {

    }

    public class LOGOUT_REQUEST : MESSAGE_IN
    {

    }

    public class LOGOUT_REPLY : MESSAGE_OUT
    {

    }
    public class CRYPTO_OP_REQUEST : MESSAGE_IN
    {
        public String cuid;
        public String pin;
        public String token;
        public String otp;
        public int tokenindex;

    }

    /// <summary>
    /// Adds the file and its options to the shared crypto fields from CRYPTO_OP_REQUEST.
    /// </summary>
    public class SIGN_REQUEST : CRYPTO_OP_REQUEST
    {
        public byte[] file;
        public String filename;
        public int sigtype;
        public bool usecompression;

    }

    public class ENCRYPT_REQUEST : CRYPTO_OP_REQUEST
    {

        public byte[] file;
        public String filename;
    }

    /// <summary>
    /// Unlike ENCRYPT_REQUEST, this type does not derive from CRYPTO_OP_REQUEST: it carries the
    /// file as a string rather than bytes and has no otp field.
    /// </summary>
    public class DECRYPT_REQUEST : MESSAGE_IN
    {
        public String token;
        public String cuid;
        public String file;
        public String filename;
        public String pin;
        public int tokenindex;

    }

    /// <summary>
    /// Inherits token from CRYPTO_OP_REPLY alongside the result fields and the file.
    /// </summary>
    public class SIGN_REPLY : CRYPTO_OP_REPLY
    {

        public byte[] file;
    }

    public class ENCRYPT_REPLY : MESSAGE_OUT
    {

        public byte[] file;
    }

    public class DECRYPT_REPLY : MESSAGE_OUT
    {

        public byte[] file;
    }

    //***************V3
    public class API_LOGIN_REQUEST : MESSAGE_IN
    {
        public String apiid;
        public String apikey;
    }

    public class API_LOGIN_REPLY : MESSAGE_OUT
    {
        public String jwt_token;
        public bool usecompression; //v3.0
    }

    /****
     * Embed buffer to be signed instead of sending file.
     * */
    public class CRYPTO_SIGN_REQUEST : MESSAGE_IN
    {
        public String cuid;
        public String pin;
        public int tidx;
        /// <summary>
        /// Bytes to sign travel here in place of a file, and the token index is named tidx instead
        /// of tokenindex.
        /// </summary>
        public byte[] bufferin;
        public String otp;
        public int sigtype;
        public String filename;
    }

    public class CRYPTO_FAST_SIGN_HASH_REQUEST : MESSAGE_IN
    {
        public byte[] bufferin;
        public String filename;
        public String otp; //Operational token.
    }

    /// <summary>
    /// Sends the buffer as base64 text and picks the certificate by serial number, with no cuid or
    /// pin. BC_CRYPTO_SIGN_REPLY below likewise returns bufferout as a string.
    /// </summary>
    public class BC_SIGN_REQUEST : MESSAGE_IN
    {
        public String b64bufferin;
        public String serialNumber;
        public String filename;
    }

    public class CRYPTO_SIGN_CONFIG_REQUEST : MESSAGE_IN
    {
        public String cuid;
        public int tidx;
    }

    public class CRYPTO_SIGN_REPLY : MESSAGE_OUT
    {
        public byte[] bufferout;
        
        
    }

    public class BC_CRYPTO_SIGN_REPLY : MESSAGE_OUT
    {
        public String bufferout;
    }

    public class CRYPTO_SIGN_CONFIG_REPLY : MESSAGE_OUT
    {
        public int XCordinate { get; set; }
        public int YCordinate { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public String ImageBase64 { get; set; }
        public String Reason { get; set; }
        public String Contact { get; set; }
        public String Location { get; set; }
        public int ImageOnly { get; set; }
        /// <summary>
        /// Defaults to 1 rather than 0 when not set.
        /// </summary>
        public int MaxSigCount { get; set; } = 1;
        public String Sigpage { get; set; }

        public int FontSize { get; set; }
        public String FontID { get; set; }

        //V3
        public int PolicyId { get; set; }

        public List<string> ChainB64Values;
    }


    /// <summary>
    /// Repeats the signature settings of CRYPTO_SIGN_CONFIG_REPLY and adds jwt_token, so both sets
    /// of values come back in a single reply.
    /// </summary>
    public class CRYPTO_FAST_LOGIN_REPLY : MESSAGE_OUT
    {
        public String jwt_token { get; set; }
        public int XCordinate { get; set; }
        public int YCordinate { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public String ImageBase64 { get; set; }
        public String Reason { get; set; }
        public String Contact { get; set; }
        public String Location { get; set; }
        public int ImageOnly { get; set; }
        public int MaxSigCount { get; set; } = 1;
        public String Sigpage { get; set; }
        public int FontSize { get; set; }
        public String FontID { get; set; }

        //V3
        public int PolicyId { get; set; }

        public List<string> ChainB64Values;
    }

    /// <summary>
    /// Combines the API credentials of API_LOGIN_REQUEST with a user id, password and token index.
    /// </summary>
    public class CRYPTO_FAST_LOGIN_REQUEST : MESSAGE_IN
    {
        public String apiid;
        public String apikey;
        public String cuid;
        public String password;
        public int tidx;
    }

    // NODE REPLIES
    public class NODE_STATUS_REPLY : MESSAGE_OUT
    {

    }

    public class NODE_PUSHCONFIG_REPLY : MESSAGE_OUT
    {

    }

    public class NODE_PULL_LOGS_REPLY : MESSAGE_OUT
    {

        /// <summary>
        /// Starts as an empty list, so a reply with no records serializes as an empty array rather
        /// than null.
        /// </summary>
        public List<LogRecord> logEntries = new List<LogRecord>();
        public int totalLogsRemains;

    }
}
