/*
 * Holds the fixed route strings for the web service: single method names, and relative paths built
 * by joining a controller name and a method name with "/". All of them are const, so the joined
 * paths are computed at compile time, and changing a method name changes every path built from it.
 * Not every method name has a joined path here.
 */
using System;

namespace ValroTo.Utils
{
    public sealed class API_WS_URLS
    {
        /// <summary>
        /// Plain version strings; none of the paths below include them.
        /// </summary>
        public const String CONTROLLER_VERSION = "v9/";
        public const String TORDALOR_VERSION = "V4-7";
        public const String ControllerName = "prosignerapi";

        //API methods
        public const String HELLO = "hello";
        public const String STATUS = "status";
        public const String LOGIN = "login";
        public const String LOGOUT = "logout";
        public const String SIGN = "sign";
        public const String SIGN_FILE = "signfile";
        public const String SIGN_HASH = "signhash";
        public const String GET_CONFIG = "config";
        public const String ENCRYPT = "encrypt";
        public const String DECRYPT = "decrypt";

        //API URI
        const String delimeter = "/";
        /// <summary>
        /// For example, ControllerName "prosignerapi" and STATUS "status" give
        /// "prosignerapi/status", with no leading slash.
        /// </summary>
        public const String PROSIGNER_API_STATUS = ControllerName + delimeter + STATUS;
        public const String PROSIGNER_API_LOGIN = ControllerName + delimeter + LOGIN;
        public const String PROSIGNER_API_SIGN_FILE = ControllerName + delimeter + SIGN_FILE;
        public const String PROSIGNER_API_SIGN_HASH = ControllerName + delimeter + SIGN_HASH;
        public const String PROSIGNER_API_GET_CONFIG = ControllerName + delimeter + GET_CONFIG;
        public const String PROSIGNER_API_ENCRYPT = ControllerName + delimeter + ENCRYPT;
        public const String PROSIGNER_API_DECRYPT = ControllerName + delimeter + DECRYPT;


        //NODE methods
        public const String PUSH_CONFIG = "pushconfig";
        public const String PULL_LOGS = "pulllogs";

        //NODE URI
        public const String NodeControllerName = "node";
        /// <summary>
        /// Shares STATUS with the API paths, so this one is "node/status".
        /// </summary>
        public const String PROSIGNER_NODE_STATUS = NodeControllerName + delimeter + STATUS;
        public const String PROSIGNER_NODE_PUSH_CONFIG = NodeControllerName + delimeter + PUSH_CONFIG;
        public const String PROSIGNER_NODE_PULL_LOGS = NodeControllerName + delimeter + PULL_LOGS;

        //Sign API URI
        public const String PS_API_LOGIN = "api/sign/login";
        public const String PS_API_CONFIG = "api/sign/config";
        public const String PS_API_FAST_SIGN = "api/sign/fastsign";
        public const String PS_API_STATUS = "api/sign/status";

    }
}
