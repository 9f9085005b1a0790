/*
 * Sends SNMP traps that carry a text message, using settings from a dictionary held by a single
 * lazily created instance. getInstance stores the dictionary only when it creates the instance.
 * SendTrap reads the version, source and target addresses and port from that dictionary. It wraps
 * the message in one variable binding under the generic-event OID and sends a version 1 trap when
 * Version is 1. Errors such as a missing key or an unparsable number are written to the default
 * logger rather than thrown.
 */
using com.evvirio.prosigner.logger.common;
using System;
using System.Collections.Generic;
using SnmpSharpNet;

namespace ValroTo.Logger.snmp
{
    public class SNMPUtil
    {
        /// <summary>
        /// Each OID extends the one before it, so OID_PROSIGNER_GENERIC_EVENT is BASE_OID +
        /// ".55918.1.1".
        /// </summary>
        private static string BASE_OID = "1.3.6.1.4.1";
        public static string OID_VALROTO_ORGANIZATION = BASE_OID + ".55918";
        public static string OID_PROSIGNER = OID_VALROTO_ORGANIZATION + ".1";
        public static string OID_PROSIGNER_GENERIC_EVENT =  OID_PROSIGNER + ".1";
        private static SNMPUtil instance = null;
        public Dictionary<string, object> Data { get; set; }
        /// <summary>
        /// Only the first call's Data is kept; later calls return the existing instance and ignore
        /// their argument.
        /// </summary>
        public static SNMPUtil getInstance(Dictionary<string, object> Data)
        {
            if (instance == null) {
                instance = new SNMPUtil();
                instance.Init(Data); 
            }
            return instance;
        }
        private void Init(Dictionary<string, object> Data)
        {
            this.Data = Data;
        }
    
        public void SendTrap(string message)
        {
            try
            {
                // Values go through ToString, so the dictionary may hold numbers or strings; keys
                // must match exactly, including "TagetPort".
                int version = int.Parse(Data["Version"].ToString());
                string sourceIp = Data["SourceIP"].ToString();
                string targetServerIp = Data["TargetIP"].ToString();
                int targetPort = int.Parse(Data["TagetPort"].ToString());
                String community = "public";

                TrapAgent trap = new TrapAgent();
                VbCollection coll = new VbCollection();
                coll.Add(new Oid(OID_PROSIGNER_GENERIC_EVENT), new OctetString(message));

                switch (version)
                {
                    case 1:
                        trap.SendV1Trap(
                        new IpAddress(targetServerIp),        // agent receiving the trap
                        targetPort,     // port to send to
                        community,      // community string
                        new Oid(OID_VALROTO_ORGANIZATION + ".0"),       // enterprise oid
                        new IpAddress(sourceIp),   // sender address
                        6,              // generic trap: enterprise specific
                        0,              // specific trap
                        13432,          // time-stamp
                        coll
                    );
                        break;
                    case 2:
                        break;
                    case 3:
                        break;
                }
            }
            catch (Exception e) {
                // LoggerManager.Instance throws if Init has not run, and that exception escapes
                // this catch.
                LoggerManager.Instance().GetLogger().ToLog("Unable to Send Trap Message " + e.Message);
            }
        }

        private void SendV1Trap(string message) {

        }
    }
    
}
