/*
 * Defines the agent report and configure messages. A report request names the agent and carries a
 * numeric report type with text data. A configure request names only the agent, and its reply
 * returns an agent return code with a map of configuration names to values. Both replies inherit
 * the common reply fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValroTo.Utils
{
/**
 * Added new functionalities
 * */
/***
        * Report status from any agent: it include new process/restart new process/stop a process
        * on demand.
        * */

    public class JSON_REPORT_AGENT_REQUEST
    {
        public String agentId;
        public int reportType;
        public String reportData;
    }

    public class JSON_REPORT_AGENT_REPLY : JSON_MESSAGE_REPLY
    {
        public API_AGENT_RETURN_CODE AgentReturnCode;
    }



/***
        * Connfigure agente: "stop", "ms"..
        * */
    public class JSON_CONFIGURE_AGENT_REQUEST
    {
        public String agentId;
    }

    public class JSON_CONFIGURE_AGENT_REPLY : JSON_MESSAGE_REPLY
    {
        public API_AGENT_RETURN_CODE AgentReturnCode;
        public Dictionary<String, String> configurations;
    }

}
