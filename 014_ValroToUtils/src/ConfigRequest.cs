/*
 * Request body holding a bearer token and a user id; toJson uses JavaScriptSerializer to write
 * both public properties into one JSON object.
 */
using System;


using System.Security.Claims;
using System.Web.Script.Serialization;

/**
 *  /v3/config REQUEST  
 *  */
namespace ValroTo.Utils
{
/**
 * Opensession request must include the token CLIENT secret.
 **/
    public class ConfigRequest
    {
        //jwt bearer
        public String token { get; set; }
        //User to be validated. Use it to validate availability.
        public String cuID { get; set; }

        public String toJson()
        {

            return new JavaScriptSerializer().Serialize(this);
        }
    }

    

}
