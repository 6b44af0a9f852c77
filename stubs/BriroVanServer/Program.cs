// STAND-IN: not the product's web server. A small replacement for it, for tests and tries on this
// machine: the SignalR hub, the WebdavMsofba requests, the documents at their webdav addresses, a
// sign-in address, and a control endpoint that plays the browser's part. See README.md.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using BriroVan.Web.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BriroVan.StandIn
{
    internal class Program
    {
        private const string SessionCookie = "BriroVanSession";
        private readonly ServerState _state;
        private readonly SignalRServer _signalR;

        private Program(ServerState state)
        {
            _state = state;
            _signalR = new SignalRServer(state);
        }

        /// <summary>
        /// BriroVanServer.exe [port [documents folder]]: port 0 chooses a free one. Listens on
        /// 127.0.0.1 only, until the process is stopped.
        /// </summary>
        private static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 0;
            var state = new ServerState(args.Length > 1 ? args[1] : "documents");
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var program = new Program(state);
            Console.WriteLine("Listening on http://127.0.0.1:{0}/ with documents in {1}", port, state.DocumentsFolder);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                Task.Run(() => program.Serve(context));
            }
        }

        private async Task Serve(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            object reply;
            try
            {
                reply = await Route(context, context.Request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray());
            }
            catch (Exception e)
            {
                response.StatusCode = 500;
                reply = e.ToString();
            }
            string contentType = reply is byte[] ? "application/octet-stream" : reply is JToken ? "application/json; charset=utf-8" : "text/plain; charset=utf-8";
            byte[] body = reply as byte[] ?? Encoding.UTF8.GetBytes(reply is JToken json ? json.ToString(Formatting.None) : (string)reply ?? "");
            string path = context.Request.Url.AbsolutePath;
            Console.WriteLine("{0} {1} {2}", context.Request.HttpMethod, path, response.StatusCode);
            if (!path.StartsWith("/control/"))
            {
                lock (_state.Lock)
                {
                    _state.Requests.Add(new JObject { ["Method"] = context.Request.HttpMethod, ["Path"] = path, ["Status"] = response.StatusCode });
                }
            }
            try
            {
                response.ContentType = contentType;
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("Reply to {0} not sent: {1}", path, e.Message);
            }
        }

        /// <summary>The reply: a JToken (JSON), a string (text), bytes, or null (empty).</summary>
        private async Task<object> Route(HttpListenerContext context, string[] s)
        {
            if (s.Length == 2 && s[0] == "control")
            {
                return Control(context.Request, s[1]);
            }
            if (s.Length == 1)
            {
                // The sign-in address {Host}: a plain stand-in that opens a session.
                Session(context, true);
                return "Signed in as " + _state.Me;
            }
            if (s.Length == 3 && s[1].Equals("signalr", StringComparison.OrdinalIgnoreCase))
            {
                return await _signalR.Handle(context, s[2], "/" + s[0] + "/signalr");
            }
            if (s.Length >= 4 && s[1].Equals("WebdavMsofba", StringComparison.OrdinalIgnoreCase))
            {
                return Webdavmsofba(context, s[2].ToLowerInvariant(), s);
            }
            if (s.Length == 9 && s[1].Equals("webdav", StringComparison.OrdinalIgnoreCase))
            {
                return Document(context, string.Join("/", s[2], s[3], s[4], s[5], s[8]), int.Parse(s[5]), Guid.TryParse(s[6], out _));
            }
            context.Response.StatusCode = 404;
            return null;
        }

        private object Webdavmsofba(HttpListenerContext context, string action, string[] s)
        {
            var form = HttpUtility.ParseQueryString(ReadBody(context.Request));
            if (action == "relaynavigatelink")
            {
                // From LinkProtocolHandler, which has no session: the group names the user.
                string[] bookmark = (form["bookmarkGuid"] ?? "").Split(' ');
                lock (_state.Lock)
                {
                    _state.Navigations.Add(new JObject
                    {
                        ["Via"] = "http", ["WorkpaperId"] = form["workpaperId"], ["GroupId"] = form["groupId"],
                        ["BookmarkGuid"] = bookmark[0], ["Version"] = bookmark.Length > 1 ? bookmark[1] : null,
                    });
                }
                return "OK";
            }
            int workpaperId = int.Parse(s[6]);
            if (action == "getintegrationdetails")
            {
                // The SSO token in the address signs the document in; without one, to sign-in.
                if (!Guid.TryParse(s[7], out _))
                {
                    context.Response.StatusCode = 302;
                    context.Response.RedirectLocation = "/" + s[0] + "/";
                    return null;
                }
                string session = Session(context, true);
                lock (_state.Lock)
                {
                    return JObject.FromObject(_state.IntegrationDetails(workpaperId, _state.Sessions[session]));
                }
            }
            lock (_state.Lock)
            {
                string session = Session(context, false);
                if (session == null)
                {
                    context.Response.StatusCode = 401;
                    return null;
                }
                if (form["__RequestVerificationToken"] != _state.Sessions[session])
                {
                    context.Response.StatusCode = 403;
                    return "The anti-forgery token is not this session's";
                }
                switch (action)
                {
                    case "checkoutworkpaper":
                        _state.CheckOut(workpaperId, out string failureMessage);
                        return failureMessage;
                    case "getupdateaddinzipfile":
                        context.Response.StatusCode = _state.UpdateZip == null ? 404 : 200;
                        return _state.UpdateZip;
                }
            }
            context.Response.StatusCode = 404;
            return null;
        }

        /// <summary>
        /// A document at its webdav address. GET returns the stored file; PUT stores a new version
        /// from the agent's multipart form (or a plain body) and applies its check-in flags.
        /// </summary>
        private object Document(HttpListenerContext context, string key, int workpaperId, bool ssoToken)
        {
            HttpListenerRequest request = context.Request;
            byte[] content = ReadBytes(request);
            lock (_state.Lock)
            {
                string session = Session(context, request.HttpMethod == "GET" && ssoToken);
                string file = _state.DocumentFile(key);
                if (session == null)
                {
                    context.Response.StatusCode = 401;
                    return null;
                }
                if (request.HttpMethod == "GET")
                {
                    context.Response.StatusCode = File.Exists(file) ? 200 : 404;
                    return File.Exists(file) ? File.ReadAllBytes(file) : null;
                }
                if (request.HttpMethod != "PUT")
                {
                    context.Response.StatusCode = 405;
                    return null;
                }
                if (_state.NextPutStatus != null)
                {
                    context.Response.StatusCode = _state.NextPutStatus.Value;
                    _state.NextPutStatus = null;
                    return null;
                }
                var upload = new JObject();
                Match boundary = Regex.Match(request.ContentType ?? "", "multipart/form-data;.*boundary=\"?([^\";]+)\"?", RegexOptions.IgnoreCase);
                if (boundary.Success)
                {
                    content = ReadMultipart(content, boundary.Groups[1].Value, upload);
                }
                bool checkIn = "True".Equals((string)upload["CheckInRequested"], StringComparison.OrdinalIgnoreCase);
                if (content != null)
                {
                    _state.StoreVersion(key, content, upload);
                    if (!checkIn && _state.CheckedOutBy.TryGetValue(workpaperId, out string holder) && holder == _state.Me)
                    {
                        _state.ModifiedSinceCheckOut.Add(workpaperId);
                    }
                    if ((bool)_state.Details["ServerSendsSaveAck"])
                    {
                        _signalR.SendToGroup(_state.GroupId(workpaperId), "saveAck", workpaperId);
                    }
                }
                if (checkIn || "True".Equals((string)upload["ClearCheckOutRequested"], StringComparison.OrdinalIgnoreCase))
                {
                    _state.Release(workpaperId, "put", checkIn, (string)upload["CheckInComment"]);
                }
                return null;
            }
        }

        /// <summary>
        /// Reads the form parts into upload and returns the File part's content (null without one).
        /// Latin-1 keeps every byte as one character.
        /// </summary>
        private static byte[] ReadMultipart(byte[] body, string boundary, JObject upload)
        {
            Encoding latin1 = Encoding.GetEncoding(28591);
            byte[] file = null;
            foreach (string part in latin1.GetString(body).Split(new[] { "--" + boundary }, StringSplitOptions.None))
            {
                int headersEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                Match name = Regex.Match(part.Substring(0, Math.Max(headersEnd, 0)), "\\bname=\"?([^\";\r\n]+)", RegexOptions.IgnoreCase);
                if (headersEnd < 0 || !name.Success)
                {
                    continue;
                }
                string value = part.Substring(headersEnd + 4, part.Length - headersEnd - 6);
                if (name.Groups[1].Value == "File")
                {
                    file = latin1.GetBytes(value);
                }
                else
                {
                    upload[name.Groups[1].Value] = Encoding.UTF8.GetString(latin1.GetBytes(value));
                }
            }
            return file;
        }

        /// <summary>
        /// The request's session, or null without a valid one; open makes a new one (with its
        /// cookie and anti-forgery token) when there is none.
        /// </summary>
        private string Session(HttpListenerContext context, bool open)
        {
            lock (_state.Lock)
            {
                string session = context.Request.Cookies[SessionCookie]?.Value;
                if (session != null && _state.Sessions.ContainsKey(session))
                {
                    return session;
                }
                if (!open)
                {
                    return null;
                }
                session = Guid.NewGuid().ToString("N");
                _state.Sessions[session] = Guid.NewGuid().ToString("N");
                context.Response.AppendHeader("Set-Cookie", SessionCookie + "=" + session + "; path=/; HttpOnly");
                return session;
            }
        }

        /// <summary>The browser's part, for tests and tries: see README.md.</summary>
        private object Control(HttpListenerRequest request, string action)
        {
            if (action == "document" || action == "zip")
            {
                byte[] content = ReadBytes(request);
                lock (_state.Lock)
                {
                    if (action == "zip")
                    {
                        _state.UpdateZip = content;
                        return null;
                    }
                    string[] s = new Uri(request.QueryString["url"]).Segments.Select(x => Uri.UnescapeDataString(x.Trim('/'))).ToArray();
                    _state.StoreVersion(string.Join("/", s[3], s[4], s[5], s[6], s[9]), content, new JObject { ["Via"] = "control" });
                    return null;
                }
            }
            JObject body = request.HttpMethod == "POST" ? JObject.Parse(ReadBody(request)) : null;
            lock (_state.Lock)
            {
                switch (action)
                {
                    case "state":
                        JObject report = _state.Report();
                        report["Connections"] = _signalR.OpenConnections();
                        return report;
                    case "send":
                        return new JObject { ["Reached"] = _signalR.SendToGroup(Group(body), (string)body["method"], ((JArray)body["args"] ?? new JArray()).ToArray<object>()) };
                    case "disconnect":
                        return new JObject { ["Reached"] = _signalR.Disconnect(Group(body)) };
                    case "details":
                        _state.Details.Merge(body);
                        return null;
                    case "next":
                        _state.NextPutStatus = (int?)body["putStatus"] ?? _state.NextPutStatus;
                        _state.WithheldAck = (string)body["withhold"] ?? _state.WithheldAck;
                        return null;
                    case "checkout":
                        if (body["user"].Type == JTokenType.Null)
                        {
                            _state.CheckedOutBy.Remove((int)body["workpaperId"]);
                        }
                        else
                        {
                            _state.CheckedOutBy[(int)body["workpaperId"]] = (string)body["user"];
                        }
                        return null;
                    case "clipboard":
                        _state.Clipboard = body.ToObject<ClipboardData>();
                        return null;
                    case "signout":
                        _state.Sessions.Clear();
                        return null;
                }
            }
            throw new ArgumentException("There is no control action " + action);
        }

        private string Group(JObject body) => (string)body["group"] ?? _state.GroupId((int)body["workpaperId"]);

        internal static string ReadBody(HttpListenerRequest request) => Encoding.UTF8.GetString(ReadBytes(request));

        private static byte[] ReadBytes(HttpListenerRequest request)
        {
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                // A body cut short (its sender aborted the request) is no request, as for a web server.
                if (memory.Length < request.ContentLength64) throw new IOException("The request's body was cut short");
                return memory.ToArray();
            }
        }
    }
}
