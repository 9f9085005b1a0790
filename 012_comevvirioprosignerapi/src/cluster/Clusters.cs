/*
 * Posts JSON requests to a two-node service and retries once on another node when the first
 * attempt fails. GetNextNode picks the node for each attempt, so a failed call asks for a node
 * twice. On a failed first attempt, the node is logged and marked as failed before the retry.
 * LoadBalancedCluster alternates between node1 and node2 on each GetNextNode call. As a result,
 * the retry normally goes to the node that was not just tried. Every post uses the timeout given
 * to the constructor, in seconds.
 */
using com.evvirio.prosigner.logger.common;
using com.evvirio.prosigner.api.utils;
using ValroTo.Utils;
using System;
using System.Web;
using System.Web.Script;
using System.Web.Script.Serialization;
using Newtonsoft.Json;

namespace com.evvirio.prosigner.api.cluster
{
    public abstract class AClientSideCluster
    {

        protected IWebServiceNode node1;
        protected IWebServiceNode node2;
        /// <summary>
        /// Called once per attempt, so a submit that fails and retries advances the subclass's node
        /// choice twice.
        /// </summary>
        public abstract IWebServiceNode GetNextNode();
        public int GetTimeOut()
        {
            return timeoutInSeconds;
        }
        /// <summary>
        /// The constructor always overwrites this initializer with its own argument.
        /// </summary>
        protected int timeoutInSeconds = 5;
        public AClientSideCluster(IWebServiceNode n1, IWebServiceNode n2, int timeoutInSeconds)
        {
            node1 = n1;
            node2 = n2;
            this.timeoutInSeconds = timeoutInSeconds;

        }

        public override string ToString()
        {
            return string.Format("Cluster: Node1: {0} Node2: {1}", node1, node2);
        }

        /// <summary>
        /// Serializes msgIn with JSONHelper, posts it with the JWT, and blocks on the task's
        /// Result. The reply is parsed with Json.NET into T. Any exception from the first attempt
        /// triggers exactly one retry, whether it comes from the network, the timeout or parsing.
        /// Because of the blocking wait, async failures arrive wrapped in an AggregateException,
        /// and that is the message logged.
        /// </summary>
        public T SubmitActionJWT<T>(string url, MESSAGE_IN msgIn, String jwtToken)
        {
            IWebServiceNode node = GetNextNode();
            string url_ = node.GetURL() + url;
            try
            {
                string responseString = WebServicesUtils.PostTimedOutRequestJWTAsync(url_, JSONHelper.ToJson(msgIn), jwtToken, timeoutInSeconds).Result;
                // The node is marked good once the post returns, before parsing. If parsing then
                // throws, the catch block marks the same node as failed.
                node.SetLastRequestStatus(true);
                return JsonConvert.DeserializeObject<T>(responseString);
            }
            catch (Exception x)
            {
                try
                {


                    LoggerManager.Instance().GetLogger().ToLog("Failed to access URL: " + url_);
                    LoggerManager.Instance().GetLogger().ToLog(x.Message);
                    node.SetLastRequestStatus(false);

                    // The second GetNextNode call. With LoadBalancedCluster, this returns the
                    // other node.
                    node = GetNextNode();
                    url_ = node.GetURL() + url;

                    // If this retry fails too, the second node's status is left unchanged. The
                    // thrown Exception carries only a fixed message, so both causes survive only
                    // in the log.
                    string responseString = WebServicesUtils.PostTimedOutRequestJWTAsync(url_, JSONHelper.ToJson(msgIn), jwtToken, timeoutInSeconds).Result;
                    node.SetLastRequestStatus(true);
                    return JsonConvert.DeserializeObject<T>(responseString);
                }
                catch (Exception x1)
                {
                    LoggerManager.Instance().GetLogger().ToLog("Faild to access URL: " + url_);
                    LoggerManager.Instance().GetLogger().ToLog(x1.Message);

                    throw new Exception("Unable to connect to any of cluster members, please check your configuration and/or network connectivity");
                }


            }



        }

        /// <summary>
        /// Same one-retry flow as SubmitActionJWT, but with a synchronous post that has no token
        /// and an explicit application/json content type.
        /// </summary>
        public T SubmitAction<T>(string url, object msgIn)
        {
            IWebServiceNode node = GetNextNode();
            string url_ = node.GetURL() + url;
            string str = string.Empty;
            try
            {
                str = WebServicesUtils.PostTimedOutRequest(url_, JSONHelper.ToJson(msgIn),timeoutInSeconds, "application/json");
                node.SetLastRequestStatus(true);
                return JsonConvert.DeserializeObject<T>(str);
            }
            catch (Exception x)
            {
                try
                {


                    LoggerManager.Instance().GetLogger().ToLog("Faild to access URL: " + url_);
                    LoggerManager.Instance().GetLogger().ToLog(x.Message);
                    node.SetLastRequestStatus(false);
                     
                    node = GetNextNode();
                    url_ = node.GetURL() + url;

                    str = WebServicesUtils.PostTimedOutRequest(url_, JSONHelper.ToJson(msgIn), timeoutInSeconds, "application/json");

                    // The retry path parses with JavaScriptSerializer instead of JsonConvert and
                    // does not record the node's success.
                    return new JavaScriptSerializer().Deserialize<T>(str);
                }
                catch (Exception x1)
                {
                    LoggerManager.Instance().GetLogger().ToLog("Faild to access URL: " + url_);
                    LoggerManager.Instance().GetLogger().ToLog(x1.Message);

                    throw new Exception("Unable to connect to any of cluster members, please check your configuration and/or network connectivity");
                }


            }

        }
    }

 

    class LoadBalancedCluster : AClientSideCluster
    {
        public LoadBalancedCluster(IWebServiceNode first, IWebServiceNode second, int timeOut) : base(first, second, timeOut)
        {

        }
        /// <summary>
        /// Starts true, so the first call returns node1. Each call flips the flag: calls 1, 2 and 3
        /// return node1, node2 and node1.
        /// </summary>
        private bool roundrubinflag = true;
        public override IWebServiceNode GetNextNode()
        {
            if (roundrubinflag)
            {
                roundrubinflag = !roundrubinflag;
                return node1;
            }
            else
            {
                roundrubinflag = !roundrubinflag;
                return node2;
            }
        }
    }
}
