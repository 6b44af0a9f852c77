using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BriroVan.Tests
{
    /// <summary>
    /// The stand-in server (stubs/BriroVanServer) on a free loopback port with a scratch documents
    /// folder, and its control endpoint, through which a test plays the browser's part and reads
    /// what the server has seen. Stopped on Dispose.
    /// </summary>
    internal sealed class StandInServer : IDisposable
    {
        private readonly Process _process;
        private readonly StringBuilder _output;

        public StandInServer()
        {
            DocumentsFolder = TestPrograms.NewFolder();
            _process = TestPrograms.Start(Path.Combine(TestPrograms.BinFolder, "BriroVanServer.exe"), "0 \"" + DocumentsFolder + "\"", out _output);
            Match listening = Match.Empty;
            if (!TestPrograms.WaitFor(() => (listening = Regex.Match(Output, @"Listening on http://127\.0\.0\.1:(\d+)/")).Success))
            {
                Dispose();
                throw new InvalidOperationException("The stand-in server did not start: " + Output);
            }
            Port = int.Parse(listening.Groups[1].Value);
        }

        public int Port { get; }

        /// <summary>http://127.0.0.1:port/</summary>
        public string BaseUrl => "http://127.0.0.1:" + Port + "/";

        /// <summary>The {Host} that the parts take from a document address: BaseUrl + "app/".</summary>
        public string Host => BaseUrl + "app/";

        public string DocumentsFolder { get; }

        /// <summary>What the server wrote to its console (one line per request).</summary>
        public string Output
        {
            get { lock (_output) return _output.ToString(); }
        }

        /// <summary>
        /// A document's webdav address, {Host}webdav/{A}/{P}/{OT}/{WP}/{sso guid}/{link guid}/{name},
        /// with a new SSO token; the name is left as given (not escaped), as the browser hands it on.
        /// </summary>
        public string DocumentUrl(int assessmentId, int projectId, int objectTypeId, int workpaperId, string fileName, string linkGuid = null)
        {
            return Host + "webdav/" + assessmentId + "/" + projectId + "/" + objectTypeId + "/" + workpaperId + "/"
                + Guid.NewGuid() + "/" + (linkGuid ?? Guid.NewGuid().ToString()) + "/" + fileName;
        }

        /// <summary>The group of a workpaper's documents, {RealmId}-{UserId}-{workpaperId}.</summary>
        public string GroupId(int workpaperId)
        {
            JToken details = State()["Details"];
            return details["RealmId"] + "-" + details["UserId"] + "-" + workpaperId;
        }

        /// <summary>Stores a document (as a new version) at its webdav address.</summary>
        public void StoreDocument(string documentUrl, byte[] content)
        {
            Request("PUT", "control/document?url=" + Uri.EscapeDataString(documentUrl), content);
        }

        /// <summary>Stores the zip that GetUpdateAddInZipFile serves.</summary>
        public void StoreUpdateZip(byte[] zip)
        {
            Request("PUT", "control/zip", zip);
        }

        /// <summary>Calls a control action (see README) with a body serialised to JSON.</summary>
        public JObject Control(string action, object body = null)
        {
            string reply = Request("POST", "control/" + action, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body ?? new object())));
            return reply.Length == 0 ? null : JObject.Parse(reply);
        }

        /// <summary>
        /// Everything the server has seen: Details, Documents (with Versions), Links, CheckedOutBy,
        /// CheckIns, Clipboard, Navigations, Invocations and Requests.
        /// </summary>
        public JObject State()
        {
            return JObject.Parse(Request("GET", "control/state", null));
        }

        /// <summary>Sends a hub message to a workpaper's group; returns how many connections it reached.</summary>
        public int Send(int workpaperId, string method, params object[] args)
        {
            return (int)Control("send", new { workpaperId, method, args })["Reached"];
        }

        public int SendToGroup(string group, string method, params object[] args)
        {
            return (int)Control("send", new { group, method, args })["Reached"];
        }

        /// <summary>Ends the SignalR connections of a workpaper's documents, as a server that drops them.</summary>
        public int Disconnect(int workpaperId)
        {
            return (int)Control("disconnect", new { workpaperId })["Reached"];
        }

        /// <summary>Makes the next document PUT answer this status (e.g. 503, 500, 401) and store nothing.</summary>
        public void NextPutStatus(int status)
        {
            Control("next", new { putStatus = status });
        }

        /// <summary>The hub invocations the server received with this method name (any case).</summary>
        public JArray Invocations(string method)
        {
            var found = new JArray();
            foreach (JToken invocation in State()["Invocations"])
            {
                if (string.Equals((string)invocation["Method"], method, StringComparison.OrdinalIgnoreCase))
                {
                    found.Add(invocation);
                }
            }
            return found;
        }

        private string Request(string method, string path, byte[] body)
        {
            var request = (HttpWebRequest)WebRequest.Create(BaseUrl + path);
            request.Method = method;
            request.Proxy = null;
            if (body != null)
            {
                request.ContentType = "application/json";
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        public void Dispose()
        {
            // The integrations that the test started finish closing first (their documentclosed sent,
            // their connections stopped): against a server that is gone they would go on retrying.
            if (Port != 0) TestPrograms.WaitFor(() => _process.HasExited || !State()["Connections"].Any(), 15000);
            try
            {
                _process.Kill();
                _process.WaitForExit(5000);
            }
            catch (InvalidOperationException)
            {
                // It has already ended.
            }
            _process.Dispose();
            Directory.Delete(DocumentsFolder, true);
        }
    }
}
