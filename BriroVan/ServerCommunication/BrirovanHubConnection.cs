/*
 * Extends the SignalR client HubConnection so that hub proxies are created through
 * BrirovanCreateHubProxy, because the hidden CreateHubProxy throws; the integration-detail lookup
 * is wrapped in an overridable method.
 */
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Http;
using System;
using System.Net;

namespace BriroVan.ServerCommunication
{
    public class BrirovanHubConnection : HubConnection
    {
        public BrirovanHubConnection(string host) : base(host, String.Empty)
        {
        }

        public BrirovanHubConnection(string host, string queryString) : base(host, queryString)
        {

        }


        /// <summary>
        /// Hides the base method only for callers that hold a BrirovanHubConnection reference;
        /// through a HubConnection reference, the base CreateHubProxy still runs.
        /// </summary>
        public new virtual IHubProxy CreateHubProxy(string hubName)
        {
            throw new Exception("DEV EXCEPTION: DO NOT USE THIS METHOD");
        }

        public virtual IHubProxy BrirovanCreateHubProxy(string hubName)
        {
            return base.CreateHubProxy(hubName);
        }

        public void OnReconnecting()
        {

        }

        public HeartbeatMonitor Monitor { get; set; }

        public virtual string FooTest(string hubName)
        {
            return hubName;
        }

        /// <summary>
        /// Passes the result of the messaging object's own lookup straight back.
        /// </summary>
        public virtual bool GetIntegrationDetailsFromConnection(SignalRIntegrationMessaging integrationMessaging, string host, CookieCollection cookieCollection)
        {
            return integrationMessaging.GetIntegrationDetails(host, cookieCollection);
        }
    }
}
