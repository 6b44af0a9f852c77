/*
 * Connects a document add-in to a SignalR integration hub and to HTTP endpoints on the same
 * server. Initialize turns the document URL, or the URL kept in a local agent metadata file, into
 * a host and ids, and creates the hub connection. InitializeSignalR then wires the connection
 * events, registers a handler for each server-to-client message, starts the connection and sends
 * documentinitialize. Incoming messages are passed on to base-class events, and acknowledgement
 * messages stop a ten-second timer that otherwise reports the client as not responding. Shutdown
 * sends documentclosed several times before stopping, while an unplanned close triggers a limited
 * number of restarts. Blocking HTTP posts fetch integration details and cookies, download an
 * update package and check out the workpaper.
 */
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using BriroVan.Helpers;
using BriroVan.LoggerAddInLite;
using BriroVan.Models;
using BriroVan.Web.Interfaces;
using Timer = System.Timers.Timer;

namespace BriroVan.ServerCommunication
{
    /// <summary>
    /// The instance is usable only after Initialize and then InitializeSignalR have run. Most
    /// server-to-client handlers catch and log their own exceptions, so a failing subscriber does
    /// not throw back into the SignalR client.
    /// </summary>
    public class SignalRIntegrationMessaging : IntegrationMessagingBase
    {
        #region Private Fields

        /// <summary>
        /// Started when Initialize begins and stopped once the connection has started. The
        /// milliseconds reported on a Connected state change therefore cover URL parsing, the
        /// details request and the SignalR start.
        /// </summary>
        private Stopwatch connectionStopwatch;
        /// <summary>
        /// Text of the inner exception of the latest connection failure, or the plain message from
        /// StartHubConnection when there is no inner exception; it is only written in this class.
        /// </summary>
        private String lastSignalRError;

        /// <summary>
        /// Either passed to the constructor or created by Initialize from the parsed host. Every
        /// other member assumes it is set.
        /// </summary>
        private BrirovanHubConnection _hubConnection;
        /// <summary>
        /// Set by Shutdown before anything else. This stops the Closed handler and any pending
        /// restart task from starting the connection again while it is being closed.
        /// </summary>
        private bool _intentionalShutdown = false;
        /// <summary>
        /// Set once the restart limit is reached. It blocks further restarts and makes Shutdown
        /// skip the documentclosed messages and stop the connection directly.
        /// </summary>
        private bool _preventRestart = false;
        /// <summary>
        /// Incremented before each restart attempt in the Closed handler. Nothing in this class
        /// resets it, so the limit of ten covers the whole life of the instance.
        /// </summary>
        private int _restartCounter;

        /// <summary>
        /// Proxy for the integration hub, created in InitializeSignalR and null until then.
        /// Shutdown checks it to choose between the documentclosed sequence and a plain stop.
        /// </summary>
        private IHubProxy _hubProxy;
        /// <summary>
        /// Created on demand by StartAcknowledgementTimer and set back to null whenever it is
        /// stopped, so each wait for an acknowledgement gets a fresh timer.
        /// </summary>
        private Timer _acknowledgementTimer;
        /// <summary>
        /// Repeating 250 ms timer created by Shutdown. It keeps resending documentclosed until a
        /// send succeeds or the connection is found to be Disconnected.
        /// </summary>
        private Timer _shutdownTimer;
        /// <summary>
        /// Name of the acknowledgement awaited by the latest SendMessageWithAcknowledgement call.
        /// It is only written to the log when the timer expires, and any ack handler stops the
        /// timer whatever this value is.
        /// </summary>
        private String _expectedMessageAck;

        /// <summary>
        /// Guards Initialize so that a repeat call does nothing. It is set only once
        /// InitializeSignalR or StartHubConnection has run to its end.
        /// </summary>
        private bool _initialized = false;
        internal const string _signalRIntegrationMessaging = "SignalRIntegrationMessaging";
        /// <summary>
        /// Hub name passed to BrirovanCreateHubProxy; SignalR routes calls by hub name, so it has
        /// to match the hub on the server.
        /// </summary>
        const string IntegrationHub = "IntegrationHub";

        #endregion

        #region Constructor

        /// <summary>
        /// With a connection supplied, Initialize neither creates a connection nor applies the
        /// proxy settings; it uses this one as given.
        /// </summary>
        public SignalRIntegrationMessaging(BrirovanHubConnection hubconnection)
        {
            _hubConnection = hubconnection;
            connectionStopwatch = new Stopwatch();
        }

        /// <summary>
        /// Leaves the connection null so that Initialize builds one from the parsed host.
        /// </summary>
        public SignalRIntegrationMessaging()
        {
            connectionStopwatch = new Stopwatch();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Token taken from a URL path segment. It is appended to every HTTP endpoint URL, and
        /// MaskSsoToken replaces it in logged text.
        /// </summary>
        private String SsoToken { get; set; }

        /// <summary>
        /// Cookies returned by the details request. They are copied into the SignalR cookie
        /// container and sent with the update and checkout posts.
        /// </summary>
        private CookieCollection CookieCollection { get; set; }

        /// <summary>
        /// Anti-forgery token from the integration details, posted as __RequestVerificationToken by
        /// the update and checkout requests. It is null until details have been loaded.
        /// </summary>
        private String RequestValidationToken { get; set; }
        #endregion

        #region Private Properties

        /// <summary>
        /// Four-part version of the running assembly, for example 1.2.3.4. It is sent with the hub
        /// connection and in each post body.
        /// </summary>
        private string Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        /// <summary>
        /// Path of the agent metadata file (the given value plus .json) for documents that come
        /// through the integration agent, otherwise null. Shutdown reads this file back.
        /// </summary>
        private string LocalMetadataFile { get; set; }



        #endregion

        #region Public Methods

        /// <summary>
        /// Parse the given URL to pull out the important integration information such as assessment id, workpaper id etc.
        /// </summary>
        /// <param name="url"></param>
        public override void Initialize(string url)
        {
            // Every failure is only logged, including a URL with too few path segments for the
            // offsets used below. The instance then stays uninitialized and a later call can try
            // again.
            try
            {
                // Started before any work so that the connect time reported later includes the
                // details request.
                connectionStopwatch.Start();
                LoggingImpl.LogDebug(_signalRIntegrationMessaging, $"InitMessageCommunication Initialized: {_initialized} Url {MaskSsoToken(url)}");
                if (!_initialized)
                {
                    // Subscribed once per instance because of the _initialized guard;
                    // StopConnection removes the handler again.
                    TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

                    // For agent-managed documents the given value is a local path, and the real
                    // server URL is read from the metadata file beside it.
                    if (IntegrationHelper.IsUsingIntegrationAgent(url))
                    {
                        LocalMetadataFile = url + ".json";
                        url = FileMetadataHelper.LoadMetadata(LocalMetadataFile).Url;
                    }
                    else
                    {
                        LocalMetadataFile = null;
                    }

                    if (url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                    {
                        // parse the hub url
                        Uri uri = new Uri(url);
                        // Uri.Segments keep their trailing slash, for example "123/", so each id
                        // has "/" removed. The host is rebuilt from scheme, host, port and the
                        // segment at the Host offset, and keeps a trailing slash that the endpoint
                        // URLs below rely on when they append "WebdavMsofba/...".
                        Host = new UriBuilder(uri.Scheme, uri.Host, uri.Port, uri.Segments[(int)WebDavOffsets.Host]).ToString();
                        AssessmentId = uri.Segments[(int)WebDavOffsets.AssessmentId].Replace("/", "");
                        ProjectId = uri.Segments[(int)WebDavOffsets.ProjectId].Replace("/", "");
                        ObjectTypeId = uri.Segments[(int)WebDavOffsets.ObjectTypeId].Replace("/", "");
                        WorkpaperId = uri.Segments[(int)WebDavOffsets.WorkpaperId].Replace("/", "");
                        SsoToken = uri.Segments[(int)WebDavOffsets.SSOToken].Replace("/", "");
                    }

                    // A value that does not start with http leaves the connection and the cookie
                    // collection unset. InitializeSignalR needs both and logs an error if it is
                    // called without them.
                    if (url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                    {
                        LoggingImpl.LogDebug(_signalRIntegrationMessaging, $"InitMessageCommunication AssessmentId: {AssessmentId} ProjectId: {ProjectId} WorkpaperId: {WorkpaperId}");

                        // A fresh, empty collection for each initialization. It is filled from the
                        // details response and then shared by the SignalR connection and the HTTP
                        // posts.
                        CookieCollection = new CookieCollection();

                        if (_hubConnection == null)
                        {
                            _hubConnection = new BrirovanHubConnection(Host, "PIVersion=" + Version);
                            WebProxy proxy = CommandHelper.GetProxyInstance();
                            if (proxy != null)
                            {
                                _hubConnection.Proxy = proxy;
                            }
                        }
                        // Passes this instance, the host and the empty cookie collection, the same
                        // arguments that GetIntegrationDetails takes. The Closed handler makes the
                        // same call again before a restart.
                        _hubConnection.GetIntegrationDetailsFromConnection(this, Host, CookieCollection);
                    }
                }
            }
            catch (Exception e)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "Initialize error: " + e.Message);
            }
        }

        /// <summary>
        /// Replaces each occurrence of the token with *** before text is logged. If no token has
        /// been parsed yet, or the text is empty, the text is returned unchanged.
        /// </summary>
        private string MaskSsoToken(string text)
        {
            return String.IsNullOrEmpty(SsoToken) || String.IsNullOrEmpty(text) ? text : text.Replace(SsoToken, "***");
        }

        private Cookie NewCookieFromSetCookieFormat(String setcookie)
        {
            Cookie c = new Cookie();

            String[] arAttributes = setcookie.Split(';');
            foreach (string s in arAttributes)
            {
                string[] arKeyValue = s.Split('=');

                switch (arKeyValue[0].Trim().ToLower())
                {
                    case "samesite":
                        {
                            continue;
                        }
                    case "domain":
                        {
                            c.Domain = arKeyValue[1].Trim();
                            continue;
                        }
                    case "path":
                        {
                            c.Path = arKeyValue[1].Trim();
                            continue;
                        }
                    case "secure":
                        {
                            c.Secure = true;
                            continue;
                        }
                    case "httponly":
                        {
                            c.HttpOnly = true;
                            continue;
                        }
                }

                int iPos = s.IndexOf('=');
                if (iPos > -1)
                {
                    c.Name = s.Substring(0, iPos);
                    c.Value = s.Substring(iPos + 1);
                }
            }
            return c;
        }

        /// <summary>
        /// Logs the message of each exception from a faulted task that nobody observed. Flatten
        /// unwraps nested aggregate exceptions first, so each real cause is logged on its own line.
        /// </summary>
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            foreach (var ex in e.Exception.Flatten().InnerExceptions)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "TaskScheduler_UnobservedTaskException " + ex.Message);
            }
        }

        /// <summary>
        /// Must run after Initialize, because it uses the connection and the cookie collection
        /// created there. If either is missing, the first use throws, the error is caught and
        /// logged, and the connection is never started.
        /// </summary>
        public override void InitializeSignalR()
        {
            try
            {
                // subscribe to events
                _hubConnection.Error += _hubConnection_Error;
                _hubConnection.Closed += _hubConnection_Closed;
                _hubConnection.ConnectionSlow += _hubConnection_ConnectionSlow;
                _hubConnection.Reconnecting += _hubConnection_Reconnecting;
                _hubConnection.Reconnected += _hubConnection_Reconnected;
                _hubConnection.StateChanged += _hubConnection_StateChanged;

                // The connection gets its own container holding the cookies from the details
                // request, so hub requests carry the same server session.
                _hubConnection.CookieContainer = new CookieContainer();
                foreach (Cookie c in CookieCollection)
                {
                    _hubConnection.CookieContainer.Add(c);
                }

                LoggingImpl.LogDebug(_signalRIntegrationMessaging, $"InitMessageCommunication CreateHubProxy");
                // The proxy and all handlers are set up before Start, because the SignalR client
                // does not allow hub proxies to be added to a running connection.
                _hubProxy = _hubConnection.BrirovanCreateHubProxy(IntegrationHub);

                // raise events
                _hubProxy.On<int, ClipboardData>("copy", (workpaperId, clipboardData) => Copy(workpaperId, clipboardData));
                // Each On call maps a server method name to a local handler, and a server call
                // with no matching registration is not handled. The handlers named ...Ack or
                // ...ack, except saveAck, stop the acknowledgement timer.
                _hubProxy.On<int>("copyack", (workpaperId) => CopyAck(workpaperId));
                _hubProxy.On<int, int, ClipboardData>("canpaste", (workpaperId, targetWorkpaperId, targetClipboardData) => CanPaste(workpaperId, targetWorkpaperId, targetClipboardData));
                _hubProxy.On<int, HyperlinkData[]>("linkcreated", (workpaperId, linkList) => LinkCreated(workpaperId, linkList));
                _hubProxy.On<int, bool>("pasteAck", (workpaperId, canPaste) => PasteAck(workpaperId, canPaste));
                _hubProxy.On<int, string>("linkdeleted", (workpaperId, bookmarkGuid) => LinkDeleted(workpaperId, bookmarkGuid));
                _hubProxy.On<int, string>("deletelinkack", (workpaperId, bookmarkGuid) => DeleteLinkAck(workpaperId, bookmarkGuid));
                _hubProxy.On<int, string>("candelete", (workpaperId, bookmarkGuid) => CanDelete(workpaperId, bookmarkGuid));
                _hubProxy.On<int, string>("navigatelink", (workpaperId, bookmarkGuid) => NavigateLink(workpaperId, bookmarkGuid));
                _hubProxy.On<int, string>("setbrowserfocus", (workpaperId, browserWindowTitle) => SetBrowserFocus(workpaperId, browserWindowTitle));
                _hubProxy.On<int>("addnoteack", (workpaperId) => AddNoteAck(workpaperId));
                _hubProxy.On<int>("addissueack", (workpaperId) => AddIssueAck(workpaperId));
                _hubProxy.On<int>("checkindocumentack", (workpaperId) => CheckInDocumentAck(workpaperId));
                _hubProxy.On<int>("checkoutdocumentack", (workpaperId) => CheckOutDocumentAck(workpaperId));
                // Presence check from the server, answered at once with documentisalive.
                _hubProxy.On("isdocumentalive", () => IsDocumentAlive());
                _hubProxy.On<int, String>("editdocument", (workpaperId, path) => EditDocument(workpaperId, path));
                _hubProxy.On<int, bool, string>("checkedoutdocumentreturn", (workpaperId, docWasCheckedOut, failureMsg) => CheckedOutDocumentReturn(workpaperId, docWasCheckedOut, failureMsg));
                _hubProxy.On<int>("setaddinfocus", (workpaperId) => SetAddinFocus(workpaperId));
                // The message code and level arrive as plain integers and are cast to the enums in
                // DisplayMessageFromServer.
                _hubProxy.On<int, int>("displayMessage", (messageCode, msgLevel) => DisplayMessageFromServer(messageCode, msgLevel));
                _hubProxy.On<int>("saveAck", (workpaperId) => SaveAck(workpaperId));

                // this is for debugging
                try
                {
                    // Builds a numbered trace file name next to the add-in log; for example,
                    // addin.log becomes addin_SignalR_{0}.log. The loop fills {0} with the first
                    // index from 0 to 99 whose file does not exist yet, so earlier traces are
                    // kept.
                    String logBase = LoggingImpl.GetLogPath().Replace(".log", "_SignalR_{0}.log");
                    if (!String.IsNullOrEmpty(logBase))
                    {
                        // If all 100 names are taken, no trace file is opened and the connection
                        // keeps its default tracing.
                        for (int i = 0; i < 100; ++i)
                        {
                            String logfile = String.Format(logBase, i);
                            if (!File.Exists(logfile))
                            {
                                // The writer stays open for the life of the connection and is
                                // disposed in StopConnection. AutoFlush writes each trace line to
                                // disk as soon as it is written.
                                StreamWriter sw = new StreamWriter(logfile, true);
                                sw.AutoFlush = true;

                                _hubConnection.TraceLevel = TraceLevels.All;
                                _hubConnection.TraceWriter = sw;

                                break;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // ignore errors here
                }

                // Blocks until Start has completed and documentinitialize has been sent.
                // StartHubConnection catches and logs its own failures, so the two lines below run
                // whether or not the start succeeded.
                this.StartHubConnection();

                connectionStopwatch.Stop();
                _initialized = true;
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "InitializeSignalR error: " + ex.Message);
                // Only the inner exception text is kept, so an exception without an inner
                // exception sets the stored error to null.
                this.lastSignalRError = ex.InnerException?.ToString();
            }
        }


        /// <summary>
        /// Any state other than Connected, including Connecting and Reconnecting, is reported as
        /// not connected, with no transport and zero time. On Connected the reported time is the
        /// stopwatch value, which stops growing once the first start completes, so a later
        /// reconnection reports the same figure.
        /// </summary>
        private void _hubConnection_StateChanged(StateChange stateChange)
        {
            if (stateChange != null)
            {
                if (stateChange.NewState == ConnectionState.Connected)
                {
                    RaiseMessagingConnectStatus(true, _hubConnection.Transport.Name, Convert.ToInt32(connectionStopwatch.ElapsedMilliseconds));
                    LoggingImpl.LogDebug(_signalRIntegrationMessaging, $"_hubConnection_Connected {_hubConnection.Transport.Name} {Convert.ToInt32(connectionStopwatch.ElapsedMilliseconds)} ms");
                }
                else
                {
                    // Inform the consumer that there is an error
                   RaiseMessagingConnectStatus(false, null, 0);
                }
            }
        }

        /// <summary>
        /// Send the DocumentInitialize message to the server
        /// </summary>
        private void StartHubConnection(bool wait = true)
        {
            // With wait true this blocks the caller until Start completes and then sends
            // documentinitialize. With wait false it runs itself again with wait true on a pool
            // thread and returns at once.
            try
            {
                if (wait)
                {
                    this._hubConnection.Start().Wait();
                }
                else
                {
                    // not waited for here: the start completes on another thread before the groups are joined
                    Task.Run(() => StartHubConnection());
                    return;
                }

                // The server receives the document group and the who-is-alive group in one array.
                // That array comes after the who-is-alive id, the object type and the workpaper
                // id, and this argument order has to match the server method.
                List<String> GroupIds = new List<string>();
                GroupIds.Add(this.GroupId);
                GroupIds.Add(this.WhoIsAliveGroupId);

                object[] args = { this.WhoIsAliveGroupId, this.ObjectTypeId, this.WorkpaperId, GroupIds.ToArray() };
                // Waiting here means the document is registered on the server before the method
                // returns, including for restarts that come through this path.
                _hubProxy.Invoke("documentinitialize", args).Wait();

                //Add logging around what messages are sent and received to SignalR
                _hubConnection.Trace(TraceLevels.Messages, "Send Message: {0}", "documentinitialize");
                LoggingImpl.LogDebug(_signalRIntegrationMessaging, "InitMessageCommunication DocumentInitialize: " + this.GroupId);
                // Also reached by restarts from the Closed handler. Stopping an already stopped
                // stopwatch has no effect, so the reported connect time stays the same.
                connectionStopwatch.Stop();
                _initialized = true;
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "StartHubConnection error: " + ex.Message);
                // A waited task throws an AggregateException, so its inner exception usually holds
                // the real failure. The outer message is used when there is none.
                this.lastSignalRError = ex.InnerException == null ? ex.Message : ex.InnerException.ToString();
            }
        }

        /// <summary>
        /// Reconnected, reconnecting and slow-connection notifications are only logged; consumers
        /// learn of state changes through the StateChanged handler.
        /// </summary>
        private void _hubConnection_Reconnected()
        {
            LoggingImpl.LogDebug(_signalRIntegrationMessaging, "_hubConnection_Reconnected");
        }

        private void _hubConnection_Reconnecting()
        {
            LoggingImpl.LogDebug(_signalRIntegrationMessaging, "_hubConnection_Reconnecting");
        }

        private void _hubConnection_ConnectionSlow()
        {
            LoggingImpl.LogDebug(_signalRIntegrationMessaging, "_hubConnection_ConnectionSlow");
        }

        /// <summary>
        /// Restarts a connection that closed without Shutdown. Example: the first ten unplanned
        /// closes log attempts 1 to 10, and each schedules one start. The eleventh close sets
        /// _preventRestart and shows the could-not-reconnect message, and after that closes are
        /// only logged.
        /// </summary>
        private void _hubConnection_Closed()
        {
            LoggingImpl.LogDebug(_signalRIntegrationMessaging, "_hubConnection_Closed");

            if (!_intentionalShutdown && !_preventRestart)
            {
                // pick up any new cookies or anti forgeries
                _hubConnection.GetIntegrationDetailsFromConnection(this, Host, CookieCollection);

                // check recovery counter
                if (_restartCounter >= 10)
                {
                    // disable future attempts
                    _preventRestart = true;

                    LoggingImpl.LogError(_signalRIntegrationMessaging, "_hubConnection_Closed Too many failed SignalR restarts - blocking future restarts.");

                    // Display message to the user
                    DisplayMessageFromServer((int)ServerMessageCode.SignalRCouldNotReconnect, (int)ServerMessageLevel.Error);
                }
                else
                {
                    LoggingImpl.LogError(_signalRIntegrationMessaging, $"_hubConnection_Closed attempting restart {++_restartCounter}");
                    // Waits one second on the handler's thread before the start is scheduled,
                    // which spaces out consecutive attempts.
                    Thread.Sleep(1000);

                    // attempt to restart, off this handler's thread so the start can complete
                    // before the groups are joined again; not once the document has been shut down
                    Task.Run(() => { if (!_intentionalShutdown) StartHubConnection(); });
                }
            }
        }


        /// <summary>
        /// Send the DocumentClosed message to the server being aware that this
        /// instance could be locked due to a modal dialog.  In that scenario, 
        /// SignalR isn't going to have a chance to send anything to the server
        /// so just keep an eye on the state of the connection and send the 
        /// DocumentClosed and close the connection when we can.
        /// </summary>
        public override void Shutdown()
        {
            // Setting the shutdown flag first means a Closed event raised during the close does
            // not start the connection again.
            try
            {
                _intentionalShutdown = true;

                // sync back latest version
                if (!string.IsNullOrEmpty(LocalMetadataFile) && File.Exists(LocalMetadataFile))
                {
                    // Any extension that contains pdf matches. The metadata file is rewritten only
                    // when the stored status is Error; other statuses and documents are left as
                    // they are.
                    FileMetadata metadata = FileMetadataHelper.LoadMetadata(LocalMetadataFile);
                    // workaround for TFS 35737 - product decision to use Error message to mean read-only message, 
                    // but BriroVan Integration Agent reports this back to SignalR API as Error before test persistence has happened
                    // TMAGENT is pdf, so just watch for this case
                    if (metadata.Status == FileEventStatus.Error && Path.GetExtension(metadata.DocumentName).IndexOf("pdf", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        metadata.Status = FileEventStatus.Closed;
                        FileMetadataHelper.SaveMetadata(metadata, false);
                    }
                }

                // Stops any pending acknowledgement wait, so its timer cannot raise a
                // not-responding event during shutdown.
                if (this._acknowledgementTimer != null)
                {
                    this._acknowledgementTimer.Stop();
                    this._acknowledgementTimer.Elapsed -= AcknowledgementTimerElapsed;
                    _acknowledgementTimer = null;
                }

                // trying to close nicely or if this is a desktop file then don't send any signals
                if (this._hubProxy != null && !_preventRestart)
                {
                    // workaround for startup reliability - if the connection isn't finished yet then wait for it to complete
                    int counter = 0;
                    // Waits at most 40 × 250 ms = 10 seconds for a start that is still in
                    // progress, logging only on the first pass. After that it goes on whatever the
                    // state is.
                    while (this._hubConnection.State == ConnectionState.Connecting && counter < 40)
                    {
                        if (counter++ == 0)
                        {
                            LoggingImpl.LogError(_signalRIntegrationMessaging, "Shutdown waiting for connection to complete");
                        }

                        Thread.Sleep(250);
                    }

                    // attempt first documentclose
                    Task.Run(() =>
                    {
                        try
                        {
                            // Runs on a pool thread that Shutdown waits on for at most five
                            // seconds, so a hanging invoke cannot hold Shutdown longer than that.
                            // Send errors are only logged.
                            _hubProxy.Invoke("documentclosed", this.GroupId, this.ObjectTypeId, this.WorkpaperId).Wait();
                            //Add logging around what messages are sent and received to SignalR
                            _hubConnection.Trace(TraceLevels.Messages, "Send Message: {0}", "documentclosed");
                        }
                        catch (Exception ex)
                        {
                            LoggingImpl.LogError(_signalRIntegrationMessaging, "Shutdown Send DocumentClosed error: " + ex.Message);
                        }
                    }).Wait(5000);

                    // System.Timers.Timer repeats by default, so this fires every 250 ms until its
                    // handler stops it after a successful send.
                    this._shutdownTimer = new Timer();
                    this._shutdownTimer.Interval = 250;
                    this._shutdownTimer.Elapsed += this._shutdownTimer_Elapsed;
                    this._shutdownTimer.Start();
                }
                else
                {
                    StopConnection();
                }
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "Shutdown error: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the second and third documentclosed. If the send throws, the timer keeps running
        /// and the next tick tries again, unless the connection is already Disconnected; then
        /// retrying stops and the connection is stopped. After a successful send the timer is
        /// stopped, and a task waits 250 ms, sends once more and stops the connection, with at most
        /// five seconds of waiting.
        /// </summary>
        private void _shutdownTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "_shutdownTimer_Elapsed send DocumentClosed");

                // try to send the document closed message again just in case that last one
                // didn't make it through.  this will not harm the session on the server since
                // the server will ignore multiple document closed messages from the same client
                _hubProxy.Invoke("documentclosed", this.GroupId, this.ObjectTypeId, this.WorkpaperId).Wait();
                //Add logging around what messages are sent and received to SignalR
                _hubConnection.Trace(TraceLevels.Messages, "Send Message: {0}", "documentclosed");

                // Elapsed can fire again while a slow send is still waiting, so an overlapping
                // tick may already have cleared the field; hence the null-conditional call.
                _shutdownTimer?.Stop();
                _shutdownTimer = null;

                Task.Run(async () =>
                {
                    try
                    {
                        await Task.Delay(250);

                        // try to send the document closed message again just in case that last one
                        // didn't make it through.  this will not harm the session on the server since
                        // the server will ignore multiple document closed messages from the same client
                        _hubProxy.Invoke("documentclosed", this.GroupId, this.ObjectTypeId, this.WorkpaperId).Wait();

                        //Add logging around what messages are sent and received to SignalR
                        _hubConnection.Trace(TraceLevels.Messages, "Send Message: {0}", "documentclosed");

                        // The connection is stopped only after the final send has gone through.
                        StopConnection();
                    }
                    catch (Exception ex)
                    {
                        LoggingImpl.LogError(_signalRIntegrationMessaging, "_shutdownTimer_Elapsed Task error: " + ex.Message);
                    }
                }).Wait(5000);
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "_shutdownTimer_Elapsed error: " + ex.Message);

                // a closed connection never takes the message: stop trying and stop the connection
                if (_hubConnection.State == ConnectionState.Disconnected)
                {
                    _shutdownTimer?.Stop();
                    _shutdownTimer = null;
                    StopConnection();
                }
            }
        }

        /// <summary>
        /// Unsubscribes every connection handler before Stop. This keeps the Closed event raised by
        /// stopping from being treated as an unplanned close. It then stops the connection and
        /// closes the trace file.
        /// </summary>
        private void StopConnection()
        {
            try
            {
                // Undoes the subscription made in Initialize.
                TaskScheduler.UnobservedTaskException -= TaskScheduler_UnobservedTaskException;
                if (this._hubConnection != null)
                {
                    this._hubConnection.Error -= _hubConnection_Error;
                    this._hubConnection.Closed -= this._hubConnection_Closed;
                    this._hubConnection.ConnectionSlow -= this._hubConnection_ConnectionSlow;
                    this._hubConnection.Reconnecting -= this._hubConnection_Reconnecting;
                    this._hubConnection.Reconnected -= this._hubConnection_Reconnected;
                    this._hubConnection.StateChanged -= _hubConnection_StateChanged;

                    this._hubConnection.Stop(TimeSpan.FromSeconds(250));
                    // the trace file closes with the connection; anything traced later goes nowhere
                    TextWriter traceWriter = this._hubConnection.TraceWriter;
                    this._hubConnection.TraceWriter = TextWriter.Null;
                    traceWriter.Dispose();
                }
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "StopConnection error: " + ex.Message);
            }
        }

        /// <summary>
        /// Errors are only logged. Only the inner exception text is kept, so an error without an
        /// inner exception sets lastSignalRError to null.
        /// </summary>
        private void _hubConnection_Error(Exception ex)
        {
            if (ex != null)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "_hubConnection_Error error: " + ex.Message);
                this.lastSignalRError = ex.InnerException?.ToString();
            }
            else
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "_hubConnection_Error Unknown Signalr error occurred");
            }
        }

        /// <summary>
        /// Posts the version to the details endpoint. On a 200 response whose body is a JSON
        /// object, it copies the returned settings into base-class properties, the anti-forgery
        /// token into RequestValidationToken and the response cookies into the given collection,
        /// then returns true. A body that is not JSON, another status or any exception returns
        /// false; a non-200 response also raises a server error message.
        /// </summary>
        internal bool GetIntegrationDetails(String host, CookieCollection cookieCollection)
        {
            try
            {
                String postdata = "Version=" + this.Version;
                String url = host + "WebdavMsofba/GetIntegrationDetails/" + this.AssessmentId + "/" + this.ProjectId + "/" + this.ObjectTypeId + "/" + this.WorkpaperId + "/" + this.SsoToken + "?PI" + postdata;

                LoggingImpl.LogDebug(_signalRIntegrationMessaging, $"GetIntegrationDetails url: {MaskSsoToken(url)}");

                TlsSecurityProtocol.TlsInitialize();
                System.Net.HttpWebRequest request = System.Net.WebRequest.Create(url) as HttpWebRequest;
                if (request != null)
                {
                    WebProxy proxyWeb = CommandHelper.GetProxyInstance();
                    if (proxyWeb != null)
                    {
                        request.Proxy = proxyWeb;
                    }
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    // HttpWebResponse.Cookies is filled only when the request has a
                    // CookieContainer. This one starts empty, so no earlier cookies are sent with
                    // this request.
                    request.CookieContainer = new CookieContainer();
                    System.Reflection.AssemblyName myAssemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName();
                    request.UserAgent = myAssemblyName.Name + " " + myAssemblyName.Version.ToString();
                    // Redirects are not followed, so a redirect response fails the 200 check and
                    // is reported as a status error instead of being parsed.
                    request.AllowAutoRedirect = false;
                    if (this.Culture != null)
                    {
                        request.Headers.Add("Accept-Language", this.Culture.Name);
                    }
                    
                    LoggingImpl.LogDebug(_signalRIntegrationMessaging, $"GetIntegrationDetails workpaperId: {this.WorkpaperId}");
                    byte[] postBytes = Encoding.UTF8.GetBytes(postdata);
                    request.ContentLength = postBytes.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(postBytes, 0, postBytes.Length);
                    }

                    using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                    {
                        if (response != null)
                        {
                            if (response.StatusCode == HttpStatusCode.OK)
                            {
                                Encoding enc = Encoding.UTF8;
                                Stream recvstream = response.GetResponseStream();

                                IntegrationDetailsModel integrationDetails = null;
                                if (recvstream != null)
                                {
                                    using (StreamReader sr = new StreamReader(recvstream, enc))
                                    {
                                        var integrationDetailsJson = sr.ReadToEnd();

                                        // A body that does not start with an opening brace, such
                                        // as an HTML page, returns false without raising a server
                                        // message.
                                        if (!integrationDetailsJson.StartsWith("{"))
                                        {
                                            return false;
                                        }

                                        integrationDetails = JsonConvert.DeserializeObject<IntegrationDetailsModel>(integrationDetailsJson);

                                        // Each of these fields is overwritten on every successful
                                        // call with whatever the server returned, including null
                                        // or default values.
                                        this.RealmId = integrationDetails.RealmId.ToString();
                                        this.UserId = integrationDetails.UserId.ToString();
                                        this.RequestValidationToken = integrationDetails.AntiForgeryToken;
                                        this.HyperlinksForWP = integrationDetails.Hyperlinks;
                                        this.AmHyperlinksForWP = integrationDetails.AmHyperlinks;
                                        this.TerminologyIssue = integrationDetails.IssueCaption;
                                        this.TerminologyNote = integrationDetails.CoachingNoteCaption;
                                        this.VersionMessage = integrationDetails.VersionMessage;
                                        this.AddIssueBtnEnabled = integrationDetails.AddIssueBtnEnabled;
                                        this.AddNoteBtnVisible = integrationDetails.AddNoteBtnVisible;
                                        this.AddIssueBtnVisible = integrationDetails.AddIssueBtnVisible;
                                        this.HyperlinkBtnsVisible = integrationDetails.HyperlinkBtnsVisible;
                                        this.IHaveDocCheckedOut = integrationDetails.IHaveDocCheckedOut;
                                        this.IsSampleDocument = integrationDetails.IsSampleDocument;
                                        this.CheckInOutBtnsVisible = integrationDetails.CheckInOutBtnsVisible;
                                        this.CheckInBtnVisible = integrationDetails.CheckInBtnVisible;
                                        this.CheckOutBtnVisible = integrationDetails.CheckOutBtnVisible;
                                        this.ServerSendsSaveAck = integrationDetails.ServerSendsSaveAck;
                                        this.CanCheckIn = integrationDetails.CanCheckIn;
                                        this.ModifiedSinceCheckout = integrationDetails.ModifiedSinceCheckOut;

                                        LoggingImpl.LogDebug(_signalRIntegrationMessaging, "GetIntegrationDetials, IssueTerminology: " + this.TerminologyIssue + ", Coaching Note Terminology: " + this.TerminologyNote);
                                    }
                                }

                                // The response cookies are what the hub connection and the later
                                // posts send back to the server.
                                foreach (Cookie c in response.Cookies)
                                {
                                    cookieCollection.Add(c);
                                }

                                // Success is logged only when more than one cookie came back; the
                                // return value does not depend on the count.
                                if (response.Cookies.Count > 1)
                                {
                                    LoggingImpl.LogDebug(_signalRIntegrationMessaging, $"GetIntegrationDetails successful RealmId: {this.RealmId} UserId: {this.UserId}");
                                }

                                // An empty value leaves in place any update version set by an
                                // earlier call.
                                if (!string.IsNullOrEmpty(integrationDetails?.UpdateToServerVersion))
                                {
                                    this.UpdateToServerVersion = integrationDetails?.UpdateToServerVersion;
                                }

                                return true;
                            }
                            else
                            {
                                LoggingImpl.LogError(_signalRIntegrationMessaging, $"GetIntegrationDetails response.StatusCode: {response.StatusCode}");
                                RaiseServerMessageEvent(ServerMessageCode.ServerErrorMessage, ServerMessageLevel.Error, $"GetIntegrationDetails response.StatusCode: {response.StatusCode}");
                            }
                        }
                    }
                }

                LoggingImpl.LogDebug(_signalRIntegrationMessaging, $"GetIntegrationDetails failed");
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "GetIntegrationDetails error: " + ex.Message);
            }
            return false;
        }

        public override bool GetAddInUpdateZipFile()
        {
            bool isUpdateZipDownloaded = false;
            try
            {
                String url = this.Host + "WebdavMsofba/GetUpdateAddInZipFile/" + this.AssessmentId + "/" + this.ProjectId + "/" + this.ObjectTypeId + "/" + this.WorkpaperId + "/" + this.SsoToken;

                LoggingImpl.LogDebug(_signalRIntegrationMessaging, $"GetAddInUpdateZipFile url: {MaskSsoToken(url)}");

                TlsSecurityProtocol.TlsInitialize();
                System.Net.HttpWebRequest request = System.Net.WebRequest.Create(url) as HttpWebRequest;
                if (request != null)
                {
                    WebProxy proxyWeb = CommandHelper.GetProxyInstance();
                    if (proxyWeb != null)
                    {
                        request.Proxy = proxyWeb;
                    }

                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.CookieContainer = new CookieContainer();
                    request.AllowAutoRedirect = false;
                    if (this.Culture != null)
                    {
                        request.Headers.Add("Accept-Language", this.Culture.Name);
                    }
                    
                    // The cookies from the details request go with the post, so the download
                    // belongs to the same server session.
                    request.CookieContainer.Add(this.CookieCollection);

                    LoggingImpl.LogDebug(_signalRIntegrationMessaging, $"GetAddInUpdateZipFile workpaperId: {this.WorkpaperId}");
                    String postdata = "Version=" + this.Version + "&__RequestVerificationToken=" + this.RequestValidationToken;

                    byte[] postBytes = Encoding.UTF8.GetBytes(postdata);
                    request.ContentLength = postBytes.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(postBytes, 0, postBytes.Length);
                    }

                    using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                    {
                        if (response != null && response.StatusCode == HttpStatusCode.OK)
                        {
                            Encoding enc = Encoding.UTF8;
                            Stream responsestream = response.GetResponseStream();
                            if (responsestream != null)
                            {
                                using (BinaryReader readStream = new BinaryReader(responsestream, enc))
                                {
                                    using (MemoryStream mem = new MemoryStream())
                                    {
                                        // Reads in 1024-byte blocks; ReadBytes returns a shorter
                                        // array near the end and an empty one at end of stream,
                                        // which ends the loop.
                                        byte[] buffer = readStream.ReadBytes(1024);
                                        while (buffer.Length != 0)
                                        {
                                            mem.Write(buffer, 0, buffer.Length);
                                            buffer = readStream.ReadBytes(1024);
                                        }

                                        // Copies the buffered download into an array of exactly
                                        // the downloaded length before it is written to disk.
                                        byte[] downloadAddInFileAsBytes = new byte[mem.Length];
                                        mem.Position = 0;
                                        mem.Read(downloadAddInFileAsBytes, 0, downloadAddInFileAsBytes.Length);

                                        string updateAddInFilePath = UpdateAddInZipHelper.GetTargetDirectoryAutoUpdate();
                                        var updateAddInFileName = "BriroVan_Integration." + this.UpdateToServerVersion + ".zip";
                                        string updateAddInFilePathName = Path.Combine(updateAddInFilePath, updateAddInFileName);

                                        FileInfo finfo = new FileInfo(updateAddInFilePathName);

                                        // create the folder for the file if it doesn't already exist
                                        finfo.Directory?.Create();

                                        // FileMode.Create replaces an earlier download of the same
                                        // version.
                                        using (var fs = new FileStream(updateAddInFilePathName, FileMode.Create))
                                        {
                                            fs.Write(downloadAddInFileAsBytes, 0, downloadAddInFileAsBytes.Length);
                                            isUpdateZipDownloaded = true;
                                        }             
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "GetAddInUpdateZipFile error: " + ex.Message);
            }
            return isUpdateZipDownloaded;
        }

        /// <summary>
        /// Posts the ids, the version and the anti-forgery token with the session cookies. An empty
        /// 200 body means success. A non-empty body is returned in message as the server's text,
        /// and the result is false. HttpWebRequest reports error statuses as exceptions, which also
        /// return false with the exception message in message.
        /// </summary>
        public override bool PostCheckoutDocument(out string message)
        {
            bool success = false;
            message = string.Empty;
            try
            {
                String url = this.Host + "WebdavMsofba/CheckoutWorkpaper/" + this.AssessmentId + "/" + this.ProjectId + "/" + this.ObjectTypeId + "/" + this.WorkpaperId + "/" + this.SsoToken;

                LoggingImpl.LogDebug(_signalRIntegrationMessaging, $"PostCheckoutDocument url: {MaskSsoToken(url)}");

                TlsSecurityProtocol.TlsInitialize();
                System.Net.HttpWebRequest request = System.Net.WebRequest.Create(url) as HttpWebRequest;
                if (request != null)
                {
                    WebProxy proxyWeb = CommandHelper.GetProxyInstance();
                    if (proxyWeb != null)
                    {
                        request.Proxy = proxyWeb;
                    }

                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    System.Reflection.AssemblyName myAssemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName();
                    request.UserAgent = myAssemblyName.Name + " " + myAssemblyName.Version.ToString();
                    request.CookieContainer = new CookieContainer();
                    request.AllowAutoRedirect = false;
                    if (this.Culture != null)
                    {
                        request.Headers.Add("Accept-Language", this.Culture.Name);
                    }

                    request.CookieContainer.Add(this.CookieCollection);

                    LoggingImpl.LogDebug(_signalRIntegrationMessaging, $"PostCheckoutDocument workpaperId: {this.WorkpaperId}");
                    String postdata = "Version=" + this.Version + "&__RequestVerificationToken=" + this.RequestValidationToken + "&objectId=" + this.WorkpaperId
                                            + "&objectTypeId=" + this.ObjectTypeId + "&assessmentId=" + this.AssessmentId + "&projectId=" + this.ProjectId;

                    byte[] postBytes = Encoding.UTF8.GetBytes(postdata);
                    request.ContentLength = postBytes.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(postBytes, 0, postBytes.Length);
                    }

                    using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                    {
                        if (response != null && response.StatusCode == HttpStatusCode.OK)
                        {

                            // The body is decoded with the charset that the response declares.
                            Encoding enc = Encoding.GetEncoding(response.CharacterSet);
                            using (Stream recvstream = response.GetResponseStream())
                            {
                                using (StreamReader sr = new StreamReader(recvstream, enc))
                                {
                                    message = sr.ReadToEnd();
                                }
                            }

                            if (string.IsNullOrEmpty(message))
                            {
                                success = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                LoggingImpl.LogError(_signalRIntegrationMessaging, "PostCheckoutDocument error: " + ex.Message);
            }
            return success;
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Only a connection that is currently Connected is stopped here.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                if (this._hubConnection != null && this._hubConnection.State == ConnectionState.Connected)
                {
                    this._hubConnection.Stop();
                }
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "Dispose error: " + ex.Message);
            }
        }
        #endregion

        #region Messaging Methods

        /// <summary>
        /// Works as fire-and-forget: callers get control back before the invoke finishes, and
        /// failures are only logged, never passed back to them.
        /// </summary>
        public override async void SendMessage(String message, params Object[] args)
        {
            try
            {
                await _hubProxy.Invoke(message, args);

                //Add logging around what messages are sent and received to SignalR
                _hubConnection.Trace(TraceLevels.Messages, "Send Message: {0}", message);
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "SendMessage message: " + message + " error: " + ex.Message);
            }
        }

        /// <summary>
        /// The ten-second timer starts before the send, so the acknowledgement always stops a timer
        /// that is already running. A second call before the first is acknowledged restarts the
        /// same timer and replaces the expected name.
        /// </summary>
        public override void SendMessageWithAcknowledgement(String message, String acknowledgementMessage, params Object[] args)
        {
            try
            {
                LoggingImpl.LogDebug(_signalRIntegrationMessaging, "SendMessageWithAcknowledgement " + message + " " + acknowledgementMessage);
                _expectedMessageAck = acknowledgementMessage;
                StartAcknowledgementTimer();
                SendMessage(message, args);
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "SendMessageWithAcknowledgement error: " + ex.Message);
            }
        }

        /// <summary>
        /// Stopping and then starting restarts the countdown, so the 10000 ms always run from the
        /// most recent send.
        /// </summary>
        private void StartAcknowledgementTimer()
        {
            try
            {
                if (this._acknowledgementTimer == null)
                {
                    this._acknowledgementTimer = new Timer();
                    this._acknowledgementTimer.Elapsed += AcknowledgementTimerElapsed;
                    this._acknowledgementTimer.Interval = 10000;
                }

                if (this._acknowledgementTimer.Enabled)
                {
                    this._acknowledgementTimer.Stop();
                }

                this._acknowledgementTimer.Start();
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "StartAcknowledgementTimer error: " + ex.Message);
            }
        }

        /// <summary>
        /// The timer is thrown away after stopping, and the next StartAcknowledgementTimer creates
        /// a new one.
        /// </summary>
        private void StopAcknowledgementTimer()
        {
            try
            {
                if (this._acknowledgementTimer != null)
                {
                    this._acknowledgementTimer.Stop();
                    this._acknowledgementTimer.Elapsed -= AcknowledgementTimerElapsed;
                    this._acknowledgementTimer = null;
                }
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "StopAcknowledgementTimer error: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs once per wait, because the timer is stopped and discarded first. Consumers then
        /// learn that no acknowledgement arrived within ten seconds of the last send.
        /// </summary>
        private void AcknowledgementTimerElapsed(Object sender, EventArgs e)
        {
            try
            {
                // Stop 
                StopAcknowledgementTimer();

                LoggingImpl.LogDebug(_signalRIntegrationMessaging, "AcknowledgementTimerElapsed raising ClientNotRespondingEvent expected " + this._expectedMessageAck);
                RaiseClientNotRespondingEvent();
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "AcknowledgementTimerElapsed error: " + ex.Message);
            }
        }

        #endregion

        #region Signal R Server Event Handling Methods

        /// <summary>
        /// Each server-to-client handler from here on wraps its base-class event in try/catch, so
        /// an exception in a subscriber is logged instead of reaching the SignalR client.
        /// </summary>
        internal void Copy(int workpaperId, ClipboardData clipboardData)
        {
            try
            {
                RaiseCopyReceived(workpaperId, clipboardData);
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "Copy error: " + ex.Message);
            }
        }

        /// <summary>
        /// Stopping the timer first ends the not-responding wait for the pending send, whichever
        /// message that send was.
        /// </summary>
        private void CopyAck(int workpaperId)
        {
            try
            {
                StopAcknowledgementTimer();

                RaiseCopyAckReceived(workpaperId);
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "CopyAck error: " + ex.Message);
            }

        }

        /// <summary>
        /// Ends the acknowledgement wait, then raises the note event for the workpaper.
        /// </summary>
        internal void AddNoteAck(int workpaperId)
        {
            try
            {
                StopAcknowledgementTimer();

                RaiseAddNoteReceived(workpaperId);
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "AddNoteAck error: " + ex.Message);
            }
        }

        /// <summary>
        /// Ends the acknowledgement wait, then raises the issue event for the workpaper.
        /// </summary>
        internal void AddIssueAck(int workpaperId)
        {
            try
            {
                StopAcknowledgementTimer();

                RaiseAddIssueReceived(workpaperId);
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "AddIssueAck error: " + ex.Message);
            }
        }

        /// <summary>
        /// Ends the acknowledgement wait, then raises the check-in event for the workpaper.
        /// </summary>
        internal void CheckInDocumentAck(int workpaperId)
        {
            try
            {
                StopAcknowledgementTimer();

                RaiseCheckInDocumentReceived(workpaperId);
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "CheckInDocumentAck error: " + ex.Message);
            }
        }

        /// <summary>
        /// Only ends the acknowledgement wait; no event is raised for this acknowledgement.
        /// </summary>
        internal void CheckOutDocumentAck(int workpaperId)
        {
            try
            {
                StopAcknowledgementTimer();
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "CheckOutDocumentAck error: " + ex.Message);
            }
        }

        /// <summary>
        /// Replies with the who-is-alive group, the object type and the workpaper id, the same
        /// values StartHubConnection sent in documentinitialize.
        /// </summary>
        internal void IsDocumentAlive()
        {
            try
            {
                SendMessage("documentisalive", this.WhoIsAliveGroupId, this.ObjectTypeId, this.WorkpaperId);
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "IsDocumentAlive error: " + ex.Message);
            }
        }

        /// <summary>
        /// Passes the target workpaper and its clipboard data on unchanged; the acknowledgement
        /// timer is not involved.
        /// </summary>
        private void CanPaste(int workpaperId, int targetWorkpaperId, ClipboardData targetClipboardData)
        {
            try
            {
                RaiseCanPasteReceived(workpaperId, targetWorkpaperId, targetClipboardData);
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "CanPaste error: " + ex.Message);
            }

        }

        /// <summary>
        /// The server sends an array, which binds directly to this IList parameter.
        /// </summary>
        internal void LinkCreated(int workpaperId, IList<HyperlinkData> linklist)
        {
            try
            {
                RaiseLinkCreatedReceived(workpaperId, linklist);
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "LinkCreated error: " + ex.Message);
            }

        }

        /// <summary>
        /// Ends the acknowledgement wait, then passes on whether the paste is allowed.
        /// </summary>
        private void PasteAck(int workpaperId, bool canPaste)
        {
            try
            {
                StopAcknowledgementTimer();

                RaisePasteAckReceived(workpaperId, canPaste);
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "PasteAck error: " + ex.Message);
            }

        }

        /// <summary>
        /// Passes the delete request for the bookmark on to consumers; nothing is acknowledged
        /// here.
        /// </summary>
        private void CanDelete(int workpaperId, string bookmarkGuid)
        {
            try
            {
                RaiseCanDeleteReceived(workpaperId, bookmarkGuid);
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "CanDelete error: " + ex.Message);
            }

        }

        /// <summary>
        /// Only ends the acknowledgement wait; the bookmark argument is not used.
        /// </summary>
        private void DeleteLinkAck(int workpaperId, string bookmarkGuid)
        {
            try
            {
                StopAcknowledgementTimer();
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "DeleteLinkAck error: " + ex.Message);
            }

        }

        /// <summary>
        /// Passes the deleted bookmark on to consumers.
        /// </summary>
        internal void LinkDeleted(int workpaperId, string bookmarkGuid)
        {
            try
            {
                RaiseLinkDeletedReceived(workpaperId, bookmarkGuid);
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "LinkDeleted error: " + ex.Message);
            }

        }

        /// <summary>
        /// Passes the bookmark to navigate to on to consumers.
        /// </summary>
        private void NavigateLink(int workpaperId, string bookmarkGuid)
        {
            try
            {
                RaiseNavigateLinkReceived(workpaperId, bookmarkGuid);
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "NavigateLink error: " + ex.Message);
            }
        }

        /// <summary>
        /// Single polling timer for the browser-focus request; a new request replaces any timer
        /// that is running.
        /// </summary>
        System.Threading.Timer FocusTimer = null;
        /// <summary>
        /// Number of polling ticks since the current request started; polling gives up after the
        /// sixteenth tick.
        /// </summary>
        int FocusTimerCount = 0;

        /// <summary>
        /// Polling starts 700 ms after the request and repeats every 700 ms, with the window title
        /// as the timer state. Disposing the previous timer first means only the latest request is
        /// searched for.
        /// </summary>
        private void SetBrowserFocus(int workpaperId, string browserWindowTitle)
        {
            try
            {
                FocusTimer?.Dispose();
                FocusTimer = new System.Threading.Timer(FocusTimerTick, browserWindowTitle, 700, 700);
                FocusTimerCount = 0;
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "SignalRIntegrationMessaging.SetBrowserFocus caught an exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs on a pool thread. When the main window title of a process contains the requested
        /// title, polling stops, the server gets an acknowledgement, the local event is raised and
        /// the window is brought to the front maximized. If nothing matches, the sixteenth tick,
        /// about 16 × 700 ms = 11.2 s after the request, stops polling and still acknowledges and
        /// raises the event, so the request is answered either way.
        /// </summary>
        private void FocusTimerTick(object browserWindowTitle)
        {
            try
            {
                Process[] processlist = Process.GetProcesses();

                for (int i = 0; i < processlist.Length; i++)
                {
                    Process process = processlist[i];
                    // Contains is case-sensitive and also matches partial titles. A process
                    // without a main window has an empty title and never matches a non-empty
                    // search.
                    if (process.MainWindowTitle.Contains((string)browserWindowTitle))
                    {
                        if (FocusTimer != null)
                        {
                            FocusTimer.Dispose();
                            FocusTimer = null;
                            FocusTimerCount = 0;
                        }

                        SendBrowserFocusAck();
                        RaiseSetBrowserFocusReceived();

                        IntPtr winHandle = process.MainWindowHandle;
                        // A zero handle means the process has no main window, so the search goes
                        // on with the next process.
                        if (winHandle != User32.InvalidHandleValue)
                        {
                            User32.SetForegroundWindow(winHandle);
                            User32.ShowWindow(winHandle, User32.SW_MAXIMIZE);
                            break;
                        }
                    }
                }

                if (++FocusTimerCount > 15)
                {
                    if (FocusTimer != null)
                    {
                        FocusTimer.Dispose();
                        FocusTimer = null;
                        FocusTimerCount = 0;
                    }

                    SendBrowserFocusAck();
                    RaiseSetBrowserFocusReceived();
                }
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "FocusTimerTick error: " + ex.Message);
            }
        }

        /// <summary>
        /// Tells the server, within the document's group, that the focus request has been handled.
        /// </summary>
        private void SendBrowserFocusAck()
        {
            SendMessage("setbrowserfocusack", this.GroupId, this.WorkpaperId);
        }

        /// <summary>
        /// Win32 calls used to bring a window forward. SW_MAXIMIZE is the ShowWindow command 3 for
        /// maximizing, and Process.MainWindowHandle is zero when a process has no main window.
        /// </summary>
        private static class User32
		{
            [DllImport("User32.dll")]
            internal static extern IntPtr SetForegroundWindow(IntPtr hWnd);

            [DllImport("user32.dll")]
            internal static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

            internal const int SW_MAXIMIZE = 3;
            internal static readonly IntPtr InvalidHandleValue = IntPtr.Zero;
		}

        /// <summary>
        /// Acknowledges to the server first, then raises the local event.
        /// </summary>
        private void SetAddinFocus(int workpaperId)
        {
            SendMessage("setaddinfocusack", this.GroupId, this.WorkpaperId);
            RaiseSetAddinFocusReceived();
        }

        /// <summary>
        /// Casts the integers directly to the enums and passes empty text; a number with no
        /// matching name becomes an unnamed enum value. The Closed handler also calls this when
        /// restarts are used up.
        /// </summary>
        private void DisplayMessageFromServer(int messageCode, int msgLevel)
        {
            RaiseServerMessageEvent((ServerMessageCode)messageCode, (ServerMessageLevel)msgLevel, "");
        }

        /// <summary>
        /// Wrapper that logs any failure to launch the editor; the workpaper id is not used.
        /// </summary>
        private void EditDocument(int workpaperId, String path)
        {
            try
            {
                EditDocument(path);
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "EditDocument error: " + ex.Message);
            }

        }

        /// <summary>
        /// Paths with the brirovanlink:tia scheme are handed to the shell as they are. Other paths
        /// are URL-decoded and opened with the program registered for their extension; if no open
        /// command is registered, nothing is started.
        /// </summary>
        private void EditDocument(String path)
        {
            if (path.StartsWith("brirovanlink:tia", StringComparison.OrdinalIgnoreCase))
            {
                LoggingImpl.LogDebug(_signalRIntegrationMessaging, $"EditDocument Path: {path}");
                Process.Start(path);
            }
            else
            {
                path = System.Web.HttpUtility.UrlDecode(path);

                LoggingImpl.LogDebug(_signalRIntegrationMessaging, $"EditDocument looking up registered app for: {path}");
                String openWith = FindAssociatedCommand(Path.GetFileName(path));
                if (openWith.Length > 0)
                {
                    LoggingImpl.LogDebug(_signalRIntegrationMessaging, $"EditDocument associated command: {openWith}");

                    // Splits the registered command into a folder and a file name. For a quoted
                    // command like "C:\Apps\Viewer\viewer.exe" "%1", the text up to .exe becomes
                    // "c:\apps\viewer\viewer.exe, lower-cased with the leading quote kept. The
                    // last backslash is at index 15, so the folder is c:\apps\viewer\ (15
                    // characters from index 1, skipping the quote) and the file name is viewer.exe
                    // (10 characters from index 16).
                    String processToStart = openWith.Substring(0, openWith.IndexOf(".exe", StringComparison.OrdinalIgnoreCase) + 4).ToLower();
                    int lastBackSlash = processToStart.LastIndexOf('\\');
                    String processToStartDir = processToStart.Substring(0, 1) == @"""" ? processToStart.Substring(1, lastBackSlash).ToLower() : processToStart.Substring(0, lastBackSlash + 1).ToLower();
                    String processToStartFileName = processToStart.Substring(lastBackSlash + 1, processToStart.LastIndexOf(".exe") + 3 - lastBackSlash);

                    // When the registered command contains the vendor string checked here,
                    // ConvertToPDFPath turns the URL into a UNC path before it is passed on.
                    if (openWith.ToLower().Contains("adobe"))
                    {
                        path = ConvertToPDFPath(path);
                    }

                    ProcessStartInfo psi = new ProcessStartInfo();
                    // Quotes inside the path are removed and the whole path is wrapped in one pair
                    // of quotes, so a path with spaces reaches the program as a single argument.
                    psi.Arguments = @"""" + path.Replace("\"", "") + @"""";
                    psi.UseShellExecute = true;
                    psi.WorkingDirectory = @"""" + processToStartDir + @"""";
                    psi.FileName = processToStartFileName;
                    psi.Verb = "Open";

                    LoggingImpl.LogDebug(_signalRIntegrationMessaging, $"EditDocument FileName: {psi.FileName} Arguments: {psi.Arguments} WorkingDirectory: {psi.WorkingDirectory}");

                    Process.Start(psi);
                }
            }
        }

        public static string ConvertToPDFPath(string path)
        {
            string returnPath = string.Empty;
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            else
            {
                path = path.Replace('/', '\\');
                if (path.StartsWith("https:"))
                {
                    returnPath = path.Remove(0, 6);
                    int iRet = -1;
                    if (returnPath.IndexOf(":", 2) == -1)
                    {
                        iRet = returnPath.IndexOf(@"\", 2);
                    }
                    else
                    {
                        iRet = returnPath.IndexOf(":", 2);
                    }
                    returnPath = returnPath.Insert(iRet, "@SSL");
                }
                else if (path.StartsWith("http:"))
                {
                    returnPath = path.Remove(0, 5);
                }
                returnPath = returnPath.Replace(':', '@');
            }
            return returnPath;
        }

        /// <summary>
        /// Two registry lookups under HKEY_CLASSES_ROOT. The default value of the extension key
        /// (for .pdf, the key .pdf) names a file type, and the default value of that type's
        /// shell\open\command key is the command line returned. Registry.GetValue returns null for
        /// a missing key, so a missing key or value at either step returns an empty string.
        /// </summary>
        private String FindAssociatedCommand(String pvStrFilename)
        {
            Trace.WriteLine("FindAssociatedCommand called for " + pvStrFilename);
            String strExtension = Path.GetExtension(pvStrFilename);
            String strKeyName = string.Format("HKEY_CLASSES_ROOT\\{0}", strExtension);

            String strFiletype = Microsoft.Win32.Registry.GetValue(strKeyName, String.Empty, String.Empty) as string;

            if (!String.IsNullOrEmpty(strFiletype))
            {
                String openCommand = Microsoft.Win32.Registry.GetValue(string.Format("HKEY_CLASSES_ROOT\\{0}\\shell\\open\\command", strFiletype), String.Empty, String.Empty) as string;

                if (!String.IsNullOrEmpty(openCommand))
                {
                    Trace.WriteLine(string.Format("\"{0}\" command is associated with {1} extension", openCommand, strExtension));
                    return openCommand;
                }
            }

            Trace.WriteLine("FindAssociatedCommand did not find registry for " + strKeyName);
            return "";
        }

        /// <summary>
        /// Passes on whether the document was checked out, along with the server's failure text.
        /// </summary>
        private void CheckedOutDocumentReturn(int workpaperId, bool docWasCheckedOut, String failureMsg)
        {
            try
            {
                RaiseCheckedOutDocumentReturn(workpaperId, docWasCheckedOut, failureMsg);
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "CheckedOutDocumentReturn error: " + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other acknowledgement handlers, this one does not stop the acknowledgement
        /// timer; it only raises the save event.
        /// </summary>
        internal void SaveAck(int workpaperId)
        {
            try
            {
                RaiseSaveAckReceived(workpaperId);

            }
            catch (Exception ex)
            {
                LoggingImpl.LogError(_signalRIntegrationMessaging, "SaveAck error: " + ex.Message);
            }

        }

        #endregion
    }
}
