/*
 * Defines the register-agent exchange: the request sends an address and host name, and the reply
 * adds an agent return code and agent id to the common reply fields.
 */
namespace ValroTo.Utils
{
/**
 * Added new functionalities
 * */
/***
        * Register Agent Request and Reply, as status request is required by ProSignerCom.Agent
        **/

    //Indepenent structure to keep agent config and customize it
    public class JSON_REGISTER_AGENT_REQUEST
    {
        public string ip;
        public string hostName;
    }

    public class JSON_REGISTER_AGENT_REPLY : JSON_MESSAGE_REPLY
    {
        public API_AGENT_RETURN_CODE AgentReturnCode;
        public string agentId;
    }

}
