// STAND-IN: not the product's web server. The ASP.NET SignalR 2 server is not served here, so this
// speaks the protocol (2.1, long polling only) as Microsoft.AspNet.SignalR.Client 2.4.2 uses it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json.Linq;

namespace BriroVan.StandIn
{
    /// <summary>
    /// One client connection: the groups it joined and the hub messages waiting for its next poll.
    /// </summary>
    internal class SignalRConnection
    {
        public readonly string Id = Guid.NewGuid().ToString();
        public readonly HashSet<string> Groups = new HashSet<string>();
        public readonly List<JToken> Queue = new List<JToken>();
        public TaskCompletionSource<bool> Waiting;
        public int MessageId;
        public bool Ended;
    }

    /// <summary>
    /// The transport requests under {Host}signalr/ and the routing of hub messages to groups.
    /// </summary>
    internal class SignalRServer
    {
        private const string HubName = "IntegrationHub";
        private static readonly TimeSpan PollHold = TimeSpan.FromSeconds(20);
        private readonly Dictionary<string, SignalRConnection> _connections = new Dictionary<string, SignalRConnection>();
        private readonly ServerState _state;
        private readonly IntegrationHub _hub;

        public SignalRServer(ServerState state)
        {
            _state = state;
            _hub = new IntegrationHub(state, this);
        }

        /// <summary>Sends a hub message to every connection in the group; returns how many.</summary>
        public int SendToGroup(string group, string method, params object[] args)
        {
            var message = new JObject { ["H"] = HubName, ["M"] = method, ["A"] = JArray.FromObject(args) };
            int reached = 0;
            lock (_connections)
            {
                foreach (SignalRConnection connection in _connections.Values.Where(c => c.Groups.Contains(group)))
                {
                    connection.Queue.Add(message.DeepClone());
                    connection.Waiting?.TrySetResult(true);
                    reached++;
                }
            }
            return reached;
        }

        /// <summary>
        /// Ends the group's connections, as a server does when it drops them: their next poll
        /// answers an error, which closes the client's connection. Returns how many.
        /// </summary>
        public int Disconnect(string group)
        {
            lock (_connections)
            {
                SignalRConnection[] ending = _connections.Values.Where(c => c.Groups.Contains(group)).ToArray();
                foreach (SignalRConnection connection in ending)
                {
                    connection.Ended = true;
                    connection.Groups.Clear();
                    connection.Waiting?.TrySetResult(true);
                }
                return ending.Length;
            }
        }

        /// <summary>The ids of the connections that neither their client stopped nor the server ended.</summary>
        public JArray OpenConnections()
        {
            lock (_connections)
            {
                return new JArray(_connections.Values.Where(c => !c.Ended).Select(c => c.Id));
            }
        }

        public void Join(SignalRConnection connection, IEnumerable<string> groups, bool join = true)
        {
            lock (_connections)
            {
                foreach (string group in groups)
                {
                    if (join)
                    {
                        connection.Groups.Add(group);
                    }
                    else
                    {
                        connection.Groups.Remove(group);
                    }
                }
            }
        }

        /// <summary>Answers one transport request; action is the last path segment.</summary>
        public async Task<JToken> Handle(HttpListenerContext context, string action, string basePath)
        {
            HttpListenerRequest request = context.Request;
            string transport = request.QueryString["transport"];
            SignalRConnection connection = null;
            lock (_connections)
            {
                _connections.TryGetValue(request.QueryString["connectionToken"] ?? "", out connection);
            }
            switch (action.ToLowerInvariant())
            {
                case "negotiate":
                    connection = new SignalRConnection();
                    lock (_connections)
                    {
                        _connections[connection.Id] = connection;
                    }
                    return new JObject
                    {
                        ["Url"] = basePath, ["ConnectionToken"] = connection.Id, ["ConnectionId"] = connection.Id,
                        ["KeepAliveTimeout"] = null, ["DisconnectTimeout"] = 30.0, ["ConnectionTimeout"] = 110.0,
                        ["TryWebSockets"] = false, ["ProtocolVersion"] = "2.1", ["TransportConnectTimeout"] = 5.0, ["LongPollDelay"] = 0.0,
                    };
                case "ping":
                    return new JObject { ["Response"] = "pong" };
            }
            // Only long polling is served: the client falls back to it when the others fail.
            if (connection == null || transport != "longPolling")
            {
                context.Response.StatusCode = 404;
                return null;
            }
            switch (action.ToLowerInvariant())
            {
                case "connect":
                    return new JObject { ["C"] = "s-" + connection.MessageId, ["S"] = 1, ["M"] = new JArray() };
                case "start":
                    return new JObject { ["Response"] = "started" };
                case "poll":
                case "reconnect":
                    return await Poll(connection);
                case "send":
                    return Send(connection, HttpUtility.ParseQueryString(Program.ReadBody(request))["data"]);
                case "abort":
                    lock (_connections)
                    {
                        _connections.Remove(connection.Id);
                        connection.Waiting?.TrySetResult(true);
                    }
                    return null;
            }
            context.Response.StatusCode = 404;
            return null;
        }

        private async Task<JToken> Poll(SignalRConnection connection)
        {
            Task waiting;
            lock (_connections)
            {
                // The poll's reply goes on elsewhere: run where it is woken, under this lock, it would
                // take the state lock for the request log, against a control request holding it.
                connection.Waiting = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                if (connection.Queue.Count > 0 || connection.Ended)
                {
                    connection.Waiting.TrySetResult(true);
                }
                waiting = connection.Waiting.Task;
            }
            await Task.WhenAny(waiting, Task.Delay(PollHold));
            lock (_connections)
            {
                if (connection.Ended)
                {
                    _connections.Remove(connection.Id);
                    return new JObject { ["E"] = "The server ended this connection" };
                }
                var messages = new JArray(connection.Queue);
                connection.Queue.Clear();
                connection.Waiting = null;
                return new JObject { ["C"] = "s-" + ++connection.MessageId, ["M"] = messages };
            }
        }

        /// <summary>A hub invocation from the client: logged, run, and always answered.</summary>
        private JToken Send(SignalRConnection connection, string data)
        {
            JObject invocation = JObject.Parse(data);
            var args = (JArray)invocation["A"] ?? new JArray();
            string method = (string)invocation["M"];
            var reply = new JObject { ["I"] = invocation["I"] };
            lock (_state.Lock)
            {
                _state.Invocations.Add(new JObject { ["Method"] = method, ["Args"] = args.DeepClone(), ["ConnectionId"] = connection.Id, ["Time"] = DateTime.UtcNow });
                try
                {
                    if (!string.Equals((string)invocation["H"], HubName, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new InvalidOperationException("There is no hub " + invocation["H"]);
                    }
                    reply["R"] = _hub.Invoke(connection, method, args);
                }
                catch (Exception e)
                {
                    reply["E"] = e.Message;
                }
            }
            return reply;
        }
    }
}
