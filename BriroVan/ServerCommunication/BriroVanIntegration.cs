/*
 * Bridges a document add-in and a server messaging channel. The host calls Initialize once; on a
 * background worker it attaches private handlers to the messaging object's inbound events and then
 * connects. Each handler logs the message, often sends an acknowledgement back with the group id
 * and workpaper id, and re-raises a public event for the host. Outbound methods such as Copy,
 * Paste or CheckOutDocument do nothing until the worker's completion sets _initialized. After that
 * they package the ids held by the messaging object and send them. Most handlers and outbound
 * operations catch and log their own exceptions instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using BriroVan.Models;
using BriroVan.OfficeCommon.Resources;
using BriroVan.OfficeCommon.Resources.Resources;
using BriroVan.LoggerAddInLite;
using BriroVan.Web.Interfaces;

namespace BriroVan.ServerCommunication
{
    public class BriroVanIntegration
    {
        /// <summary>
        /// Win32 call returning the handle of the window currently in the foreground;
        /// CheckInDocument uses it to pick an owner window for the check-in dialog.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "GetForegroundWindow")]
        private static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Messaging backend. It stays null until the injecting constructor sets it or the
        /// Messaging getter first runs, which then creates a SignalR implementation.
        /// </summary>
        private IIntegrationMessaging _messagingImpl;
        private const string _briroVanIntegration = "BriroVanIntegration";
        /// <summary>
        /// Set when a connect attempt starts. Together with _initialized it makes repeat Initialize
        /// calls return early, and only a successful worker completion clears it.
        /// </summary>
        private bool _initializing;
        /// <summary>
        /// Set only in the worker's completion handler after a run without error. Every outbound
        /// operation checks it and returns silently while it is false.
        /// </summary>
        private bool _initialized;
        private BackgroundWorker _backgroundWorker;
        /// <summary>
        /// Null until Initialize(url, culture) runs. The single-argument overload passes on
        /// whatever is stored, so calling it alone hands a null culture to the messaging object.
        /// </summary>
        private CultureInfo _culture;

        public event CreateLinkEventDelegate CreateLinkEvent;
        public event DeleteLinkEventDelegate DeleteLinkEvent;
        public event ClipboardEmptyEventDelegate ClipboardEmptyEvent;
        public event ClientNotRespondingEventDelegate ClientNotRespondingEvent;
        public event DisplayServerMessageEventDelegate ServerMessageEvent;
        /// <summary>
        /// Queried rather than just notified: its bool result decides the canPaste and canDelete
        /// flags sent to the server. With no subscriber both default to allowed.
        /// </summary>
        public event IsApplicationBlockedEventDelegate IsApplicationBlockedEvent;
        public event NavigateToLinkInWpEventDelegate NavigateToLinkInWpEvent;
        public event DocumentCheckedInDelegate DocumentCheckedInEvent;
        /// <summary>
        /// Raised from two places: the server's checked-out reply handler, and a one-shot timer
        /// thread on the integration agent path of CheckOutDocument.
        /// </summary>
        public event CheckedOutDocumentReturnEventDelegate CheckedOutDocumentEvent;
        public event SetBrowserFocusReceivedEventDelegate SetBrowserFocusReceivedEvent;
        public event SetAddinFocusReceivedEventDelegate SetAddinFocusReceivedEvent;
        /// <summary>
        /// Raised only after the background connect finishes without error. Copy, Paste and the
        /// other outbound methods are ignored until that point.
        /// </summary>
        public event InitializeCompleteEventDelegate InitializeComplete;
        public event SaveCompleteEventDelegate SaveCompleteEvent;
        public event MessagingConnectStatusEventDelegate MessagingConnectStatus;

        /// <summary>
        /// Uses the given messaging object instead of the SignalRIntegrationMessaging that the
        /// Messaging property would create.
        /// </summary>
        public BriroVanIntegration(IntegrationMessagingBase messageImpl)
        {
            this._messagingImpl = messageImpl;
        }

        public BriroVanIntegration()
        {
        }

        /// <summary>
        /// Created lazily on first read. Merely reading AssessmentId or Host, or calling Shutdown
        /// before Initialize, also builds a SignalRIntegrationMessaging instance.
        /// </summary>
        public IIntegrationMessaging Messaging
        {
            get
            {
                if (this._messagingImpl == null)
                    this._messagingImpl = new SignalRIntegrationMessaging();
                return this._messagingImpl;
            }
        }

        public bool IsRunningUnitTest { get; set; }

        /// <summary>
        /// The id properties are strings passed through from the messaging object. Outbound methods
        /// convert them to int where the payload needs numbers.
        /// </summary>
        public string AssessmentId
        {
            get
            {
                return this.Messaging.AssessmentId;
            }
        }

        public string ProjectId
        {
            get
            {
                return this.Messaging.ProjectId;
            }
        }

        public string WorkpaperId
        {
            get
            {
                return this.Messaging.WorkpaperId;
            }
        }

        public string Host
        {
            get
            {
                return this.Messaging.Host;
            }
        }

        /// <summary>
        /// True only after a completed, error-free connect; it stays false while the worker is
        /// still running.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return this._initialized;
            }
        }

        public string VersionMessage
        {
            get
            {
                return this.Messaging.VersionMessage;
            }
        }

        /// <summary>
        /// Replaces a null culture with en-us before delegating. The culture is stored before the
        /// guard in the other overload, so a repeated call still overwrites _culture even though it
        /// no longer reaches the messaging object.
        /// </summary>
        public void Initialize(string url, CultureInfo culture)
        {
            if (culture == null)
                culture = new CultureInfo("en-us");
            this._culture = culture;
            this.Initialize(url);
        }

        public void Initialize(string url)
        {
            try
            {
                // Logged before the guard, so every call appears in the debug log with the
                // assembly version and url, including ignored repeats.
                LoggingImpl.LogDebug("BriroVanIntegration", string.Format("InitMessageCommunication Initialized: {0} Version {1} Url {2}", this._initialized, Assembly.GetExecutingAssembly().GetName().Version, url));
                // Re-entry guard: a second call while the worker runs, or after it has finished,
                // does nothing.
                if (this._initialized || this._initializing)
                    return;
                this._initializing = true;
                // The culture is pushed to the messaging object on the calling thread, before the
                // worker starts.
                this.Messaging.Culture = this._culture;
                this._backgroundWorker = new BackgroundWorker();
                // Runs on a thread-pool thread, so the subscriptions and the connection happen off
                // the caller's thread. The handlers then run on whatever thread the messaging
                // object raises its events from, not necessarily the caller's.
                this._backgroundWorker.DoWork += (sender, e) =>
                {
                    this.Messaging.CopyReceived += new CopyReceivedEventDelegate(this.Messaging_CopyReceived);
                    this.Messaging.CopyAckReceived += new CopyAckReceivedEventDelegate(this.Messaging_CopyAckReceived);
                    this.Messaging.CanPasteReceived += new CanPasteReceivedEventDelegate(this.Messaging_CanPasteReceived);
                    this.Messaging.LinkCreatedReceived += new LinkCreatedReceivedEventDelegate(this.Messaging_LinkCreatedReceived);
                    this.Messaging.NavigateLinkReceived += new NavigateLinkReceivedEventDelegate(this.Messaging_NavigateLinkReceived);
                    this.Messaging.PasteAckReceived += new PasteAckReceivedEventDelegate(this.Messaging_PasteAckReceived);
                    this.Messaging.CanDeleteReceived += new CanDeleteReceivedEventDelegate(this.Messaging_CanDeleteReceived);
                    this.Messaging.LinkDeletedReceived += new LinkDeletedReceivedEventDelegate(this.Messaging_LinkDeletedReceived);
                    this.Messaging.AddIssueAckReceived += new AddIssueAckReceivedEventDelegate(this.Messaging_AddIssueAckReceived);
                    this.Messaging.AddNoteAckReceived += new AddNoteAckReceivedEventDelegate(this.Messaging_AddNoteAckReceived);
                    this.Messaging.CheckInDocumentAckReceived += new CheckInDocumnetAckReceivedEventDelegate(this.Message_CheckInDocumentAckReceived);
                    this.Messaging.SetBrowserFocusReceived += new BriroVan.ServerCommunication.SetBrowserFocusReceivedEventDelegate(this.Message_SetBrowserFocusReceived);
                    this.Messaging.SetAddinFocusReceived += new BriroVan.ServerCommunication.SetAddinFocusReceivedEventDelegate(this.Message_SetAddinFocusReceived);
                    this.Messaging.CheckedOutDocumentReceived += new CheckedOutDocumentReceivedEventDelegate(this.Message_CheckedOutDocumentReceived);
                    this.Messaging.ClientNotRespondingEvent += new BriroVan.ServerCommunication.ClientNotRespondingEventDelegate(this.Messaging_ClientNotRespondingEvent);
                    this.Messaging.ServerMessageEvent += new BriroVan.ServerCommunication.DisplayServerMessageEventDelegate(this.Messaging_ServerMessageEvent);
                    this.Messaging.SaveAckReceived += new SaveAckRecievedEventDelegate(this.Messaging_SaveAckReceived);
                    this.Messaging.MessagingConnectStatus += new BriroVan.ServerCommunication.MessagingConnectStatusEventDelegate(this.Messaging_MessagingConnectStatus);
                    // The handlers are attached first, so a server message raised while
                    // Messaging.Initialize asks for the integration details reaches the host.
                    this.Messaging.Initialize(url);
                    // Only after both calls return without throwing does the completion handler
                    // mark the component initialized.
                    this.Messaging.InitializeSignalR();
                };
                // This runs even when DoWork threw; the exception only reaches e.Error. A failed
                // connect leaves the component uninitialized (a second call still returns above)
                // and InitializeComplete is not raised.
                this._backgroundWorker.RunWorkerCompleted += (sender, e) =>
                {
                    // BackgroundWorker raises completion on the synchronization context captured
                    // by RunWorkerAsync. For a call from a Windows Forms UI thread that is the UI
                    // thread, so InitializeComplete subscribers run there.
                    if (e.Error != null)
                    {
                        LoggingImpl.LogError("BriroVanIntegration", "Initialize error: " + e.Error.Message);
                        return;
                    }
                    // The flags flip before the event is raised, so a subscriber that immediately
                    // calls Copy or Paste finds the component initialized.
                    this._initializing = false;
                    this._initialized = true;
                    // Copying the event to a local before the null check means a handler removed
                    // between the check and the call cannot cause a NullReferenceException. Most
                    // handlers below use the same pattern.
                    InitializeCompleteEventDelegate completeEvent = this.InitializeComplete;
                    if (completeEvent != null)
                        completeEvent();
                };
                // Failures inside DoWork never reach the catch below, only e.Error above. That
                // catch only covers setting up the worker.
                this._backgroundWorker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("BriroVanIntegration", "Initialize error: " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards the connection status unchanged. Unlike most handlers it has no try/catch, so
        /// an exception from a subscriber propagates to whatever raised MessagingConnectStatus.
        /// </summary>
        private void Messaging_MessagingConnectStatus(bool connected, string protocol, int connectionms)
        {
            MessagingConnectStatusEventDelegate connectStatusEvent = this.MessagingConnectStatus;
            if (connectStatusEvent == null)
                return;
            connectStatusEvent(connected, protocol, connectionms);
        }

        /// <summary>
        /// The workpaper id of the save acknowledgement is only logged, because SaveCompleteEvent
        /// carries no arguments.
        /// </summary>
        private void Messaging_SaveAckReceived(int workpaperId)
        {
            try
            {
                LoggingImpl.LogDebug("BriroVanIntegration", string.Format("Messaging_SaveAckReceived: workpaperId: {0}", workpaperId));
                SaveCompleteEventDelegate saveCompleteEvent = this.SaveCompleteEvent;
                if (saveCompleteEvent == null)
                    return;
                saveCompleteEvent();
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("BriroVanIntegration", string.Format("Messaging_SaveAckReceived error: {0} workpaperId: {1}", ex.Message, workpaperId));
            }
        }

        /// <summary>
        /// Hands teardown to the messaging object. The _initialized flag is left as it is, so
        /// outbound methods still pass their guard after Shutdown.
        /// </summary>
        public void Shutdown()
        {
            try
            {
                this.Messaging.Shutdown();
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("BriroVanIntegration", "Shutdown error: " + ex.Message);
            }
        }

        /// <summary>
        /// Logged at error level whatever msgLevel says, with a blank errorMsg written as empty
        /// text. Subscribers still receive the original errorMsg, which may be null.
        /// </summary>
        internal void Messaging_ServerMessageEvent(ServerMessageCode messageCode, ServerMessageLevel msgLevel, string errorMsg)
        {
            try
            {
                LoggingImpl.LogError("BriroVanIntegration", string.Format("Messaging_ServerMessageEvent message: {0} {1}", messageCode.ToString(), string.IsNullOrWhiteSpace(errorMsg) ? "" : errorMsg));
                DisplayServerMessageEventDelegate serverMessageEvent = this.ServerMessageEvent;
                if (serverMessageEvent == null)
                    return;
                serverMessageEvent(messageCode, msgLevel, errorMsg);
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("BriroVanIntegration", "Messaging_ServerMessageEvent error: " + ex.Message);
            }
        }

        /// <summary>
        /// Passes an unresponsive-client report on to the host; the subscribers' bool result is not
        /// used here.
        /// </summary>
        internal void Messaging_ClientNotRespondingEvent()
        {
            try
            {
                LoggingImpl.LogDebug("BriroVanIntegration", "Messaging_ClientNotRespondingEvent");
                ClientNotRespondingEventDelegate notRespondingEvent = this.ClientNotRespondingEvent;
                if (notRespondingEvent == null)
                    return;
                notRespondingEvent();
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("BriroVanIntegration", "Messaging_ClientNotRespondingEvent error: " + ex.Message);
            }
        }

        /// <summary>
        /// Only logs, since no public event exists for note acknowledgements.
        /// </summary>
        private void Messaging_AddNoteAckReceived(int workpaperId)
        {
            try
            {
                LoggingImpl.LogDebug("BriroVanIntegration", string.Format("Messaging_AddNoteAckReceived workpaperId: {0} ", workpaperId));
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("BriroVanIntegration", "Messaging_AddNoteAckReceived error: " + ex.Message);
            }
        }

        /// <summary>
        /// The workpaper id is logged but not passed on, because DocumentCheckedInEvent takes no
        /// arguments.
        /// </summary>
        private void Message_CheckInDocumentAckReceived(int workpaperId)
        {
            try
            {
                LoggingImpl.LogDebug("BriroVanIntegration", string.Format("Message_CheckInDocumentAckReceived workpaperId: {0} ", workpaperId));
                DocumentCheckedInDelegate documentCheckedInEvent = this.DocumentCheckedInEvent;
                if (documentCheckedInEvent == null)
                    return;
                documentCheckedInEvent();
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("BriroVanIntegration", "Message_CheckInDocumentAckReceived error: " + ex.Message);
            }
        }

        /// <summary>
        /// Relays the server's request to focus the browser to the host; no acknowledgement is sent
        /// back.
        /// </summary>
        private void Message_SetBrowserFocusReceived()
        {
            try
            {
                LoggingImpl.LogDebug("BriroVanIntegration", string.Format("Message_SetBrowserFocusReceived"));
                SetBrowserFocusReceivedEventDelegate focusReceivedEvent = this.SetBrowserFocusReceivedEvent;
                if (focusReceivedEvent == null)
                    return;
                focusReceivedEvent();
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("BriroVanIntegration", "Message_SetBrowserFocusReceived error: " + ex.Message);
            }
        }

        /// <summary>
        /// Counterpart of the browser-focus relay, for requests to focus the add-in; it likewise
        /// sends no reply.
        /// </summary>
        private void Message_SetAddinFocusReceived()
        {
            try
            {
                LoggingImpl.LogDebug("BriroVanIntegration", string.Format("Message_SetAddinFocusReceived"));
                SetAddinFocusReceivedEventDelegate focusReceivedEvent = this.SetAddinFocusReceivedEvent;
                if (focusReceivedEvent == null)
                    return;
                focusReceivedEvent();
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("BriroVanIntegration", "Message_SetAddinFocusReceived error: " + ex.Message);
            }
        }


        /// <summary>
        /// Only logs, like the note acknowledgement.
        /// </summary>
        private void Messaging_AddIssueAckReceived(int workpaperId)
        {
            try
            {
                LoggingImpl.LogDebug("BriroVanIntegration", string.Format("Messaging_AddIssueAckReceived workpaperId: {0} ", workpaperId));
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("BriroVanIntegration", "Messaging_AddIssueAckReceived error: " + ex.Message);
            }
        }

        /// <summary>
        /// Passes only the bookmark guid to DeleteLinkEvent; the workpaper id is logged and
        /// dropped. No acknowledgement is sent, unlike the navigation and link-created handlers.
        /// </summary>
        internal void Messaging_LinkDeletedReceived(int workpaperId, string bookmarkGuid)
        {
            try
            {
                LoggingImpl.LogDebug("BriroVanIntegration", string.Format("Messaging_DeleteLinkAckReceived workpaperId: {0} bookmarkGuid: {1}", workpaperId, bookmarkGuid));
                DeleteLinkEventDelegate deleteLinkEvent = this.DeleteLinkEvent;
                if (deleteLinkEvent == null)
                    return;
                deleteLinkEvent(bookmarkGuid);
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("BriroVanIntegration", "Messaging_LinkDeletedReceived error: " + ex.Message);
            }
        }

        /// <summary>
        /// The navigatelinkack reply goes out before the host is told to navigate, so the server is
        /// acknowledged even if the subscriber throws. The ack carries the group id and the
        /// workpaper id that was received.
        /// </summary>
        internal void Messaging_NavigateLinkReceived(int workpaperId, string bookmarkGuid)
        {
            try
            {
                LoggingImpl.LogDebug("BriroVanIntegration", string.Format("Messaging_NavigateLinkReceived workpaperId: {0} bookmarkGuid: {1}", workpaperId, bookmarkGuid));
                this.Messaging.SendMessage("navigatelinkack", new object[2]
                {
          this.Messaging.GroupId,
          workpaperId
                });
                NavigateToLinkInWpEventDelegate toLinkInWpEvent = this.NavigateToLinkInWpEvent;
                if (toLinkInWpEvent == null)
                    return;
                toLinkInWpEvent(bookmarkGuid);
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("BriroVanIntegration", "Messaging_NavigateLinkReceived error: " + ex.Message);
            }
        }

        /// <summary>
        /// A paste reported as possible (canPaste true) ends here; only a refused paste raises
        /// ClipboardEmptyEvent.
        /// </summary>
        internal void Messaging_PasteAckReceived(int workpaperId, bool canPaste)
        {
            try
            {
                LoggingImpl.LogDebug("BriroVanIntegration", string.Format("Messaging_PasteAckReceived workpaperId: {0} ", workpaperId));
                if (canPaste)
                    return;
                if (this.ClipboardEmptyEvent != null)
                {
                    LoggingImpl.LogDebug("BriroVanIntegration", string.Format("Messaging_PasteAckReceived raising ClipboardEmptyEvent workpaperId: {0}", workpaperId));
                    this.ClipboardEmptyEvent();
                }
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("BriroVanIntegration", "Messaging_PasteAckReceived error: " + ex.Message);
            }
        }

        /// <summary>
        /// Answers the server's paste query. canPaste starts true and becomes the negation of
        /// IsApplicationBlockedEvent; with several subscribers that is the last one's result. For
        /// example, a host returning true (blocked) yields canPaste false. The reply echoes
        /// workpaperId, targetWorkpaperId and the clipboard data unchanged.
        /// </summary>
        internal void Messaging_CanPasteReceived(int workpaperId, int targetWorkpaperId, ClipboardData targetClipboardData)
        {
            try
            {
                LoggingImpl.LogDebug("BriroVanIntegration", string.Format("Messaging_CanPasteReceived workpaperId: {0} targetWorkpaperId: {1}", workpaperId, targetWorkpaperId));
                bool canPaste = true;
                if (this.IsApplicationBlockedEvent != null)
                    canPaste = !this.IsApplicationBlockedEvent();
                this.Messaging.SendMessage("canpasteack", new object[5]
                {
          this.Messaging.GroupId,
          workpaperId,
          targetWorkpaperId,
          targetClipboardData,
          canPaste
                });
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("BriroVanIntegration", "Messaging_CanPasteReceived error: " + ex.Message);
            }
        }

        /// <summary>
        /// Acknowledges an incoming copy with copyack; the clipboard data itself is not used.
        /// </summary>
        private void Messaging_CopyReceived(int workpaperId, ClipboardData clipboardData)
        {
            try
            {
                LoggingImpl.LogDebug("BriroVanIntegration", string.Format("Messaging_CopyReceived workpaperId: {0} ", workpaperId));
                this.Messaging.SendMessage("copyack", new object[2]
                {
          this.Messaging.GroupId,
          workpaperId
                });
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("BriroVanIntegration", "Messaging_CopyReceived error: " + ex.Message);
            }
        }

        /// <summary>
        /// Only logs the acknowledgement.
        /// </summary>
        private void Messaging_CopyAckReceived(int workpaperId)
        {
            try
            {
                LoggingImpl.LogDebug("BriroVanIntegration", string.Format("Messaging_CopyAckReceived workpaperId: {0} ", workpaperId));
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("BriroVanIntegration", "Messaging_CopyAckReceived error: " + ex.Message);
            }
        }

        /// <summary>
        /// Acknowledges first, so linkcreatedack is sent even when no host subscribes to
        /// CreateLinkEvent. Each link is then raised in list order. If one subscriber call throws,
        /// or the list is null, control lands in the catch and the remaining links are not raised.
        /// </summary>
        internal void Messaging_LinkCreatedReceived(int workpaperId, IList<HyperlinkData> linklist)
        {
            try
            {
                LoggingImpl.LogDebug("BriroVanIntegration", string.Format("Messaging_LinkCreatedReceived workpaperId: {0} ", workpaperId));
                this.Messaging.SendMessage("linkcreatedack", new object[2]
                {
          this.Messaging.GroupId,
          workpaperId
                });
                if (this.CreateLinkEvent == null)
                    return;
                foreach (HyperlinkData linkData in linklist)
                {
                    LoggingImpl.LogDebug("BriroVanIntegration", string.Format("Messaging_LinkCreatedReceived raising CreateLinkEvent _TemporaryBookmarkId: {0}", linkData.TemporaryBookmarkId));
                    this.CreateLinkEvent(linkData);
                }
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("BriroVanIntegration", "Messaging_LinkCreatedReceived error: " + ex.Message);
            }
        }

        /// <summary>
        /// Makes the same decision as the paste query: deletion is allowed unless
        /// IsApplicationBlockedEvent reports the application blocked. The bookmark guid is echoed
        /// back in candeleteack.
        /// </summary>
        internal void Messaging_CanDeleteReceived(int workpaperId, string bookmarkGuid)
        {
            try
            {
                LoggingImpl.LogDebug("BriroVanIntegration", string.Format("Messaging_CanDeleteReceived workpaperId: {0} bookmarkGuid: {1}", workpaperId, bookmarkGuid));
                bool canDelete = true;
                if (this.IsApplicationBlockedEvent != null)
                    canDelete = !this.IsApplicationBlockedEvent();
                this.Messaging.SendMessage("candeleteack", new object[4]
                {
          this.Messaging.GroupId,
          workpaperId,
          bookmarkGuid,
          canDelete
                });
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("BriroVanIntegration", "Messaging_CanDeleteReceived error: " + ex.Message);
            }
        }

        /// <summary>
        /// The ack is sent regardless of subscribers. IHaveDocCheckedOut is updated only when a
        /// host subscribes to CheckedOutDocumentEvent, so without one the flag keeps its previous
        /// value.
        /// </summary>
        internal void Message_CheckedOutDocumentReceived(int workpaperId, bool wasDocCheckedOut, string failureMessage)
        {
            try
            {
                LoggingImpl.LogDebug("BriroVanIntegration", string.Format("Message_CheckedOutDocumentReceived workpaperId: {0} wasDocChecedOut: {1}, failureMessage: {2}", workpaperId, wasDocCheckedOut, failureMessage));
                this.Messaging.SendMessage("checkedoutdocumentreturnack", new object[2]
                {
          this.Messaging.GroupId,
          workpaperId
                });
                if (this.CheckedOutDocumentEvent == null)
                    return;
                this.Messaging.IHaveDocCheckedOut = wasDocCheckedOut;
                this.CheckedOutDocumentEvent(wasDocCheckedOut, failureMessage);
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("BriroVanIntegration", "Message_CheckedOutDocumentReceived error: " + ex.Message);
            }
        }

        /// <summary>
        /// Asks the server to paste into the current workpaper at temporaryBookmarkId. The target
        /// is a ClipboardData built from the messaging object's ids; for example, WorkpaperId "42"
        /// becomes ObjectId 42. Nothing happens before initialization.
        /// </summary>
        public void Paste(string temporaryBookmarkId)
        {
            try
            {
                if (!this._initialized)
                    return;
                LoggingImpl.LogDebug("BriroVanIntegration", string.Format("Paste temporaryBookmarkId: {0} WorkpaperId: {1} ", temporaryBookmarkId, this.Messaging.WorkpaperId));
                // Convert.ToInt32 turns a null id into 0 and throws FormatException on non-numeric
                // text. The catch below logs that exception, and nothing is sent.
                int workpaperId = Convert.ToInt32(this.Messaging.WorkpaperId);
                ClipboardData targetClipboardData = new ClipboardData()
                {
                    AssessmentId = Convert.ToInt32(this.AssessmentId),
                    ProjectId = Convert.ToInt32(this.ProjectId),
                    ObjectId = workpaperId,
                    ObjectType = TmObjectType.Workpaper,
                    TemporaryBookmarkId = temporaryBookmarkId
                };
                this.Messaging.SendMessageWithAcknowledgement("paste", "pasteAck", new object[3]
                {
          this.Messaging.GroupId,
          workpaperId,
          targetClipboardData
                });
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("BriroVanIntegration", "Paste error: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the same payload shape as Paste under the copy and copyack names.
        /// Messaging_CopyReceived uses the same copyack name when it answers incoming copies.
        /// </summary>
        public void Copy(string temporaryBookmarkId)
        {
            try
            {
                if (!this._initialized)
                    return;
                LoggingImpl.LogDebug("BriroVanIntegration", string.Format("Copy temporaryBookmarkId: {0} WorkpaperId: {1}", temporaryBookmarkId, this.Messaging.WorkpaperId));
                int workpaperId = Convert.ToInt32(this.Messaging.WorkpaperId);
                ClipboardData data = new ClipboardData()
                {
                    AssessmentId = Convert.ToInt32(this.AssessmentId),
                    ProjectId = Convert.ToInt32(this.ProjectId),
                    ObjectId = workpaperId,
                    ObjectType = TmObjectType.Workpaper,
                    TemporaryBookmarkId = temporaryBookmarkId
                };
                this.Messaging.SendMessageWithAcknowledgement("copy", "copyack", new object[3]
                {
          this.Messaging.GroupId,
          workpaperId,
          data
                });
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("BriroVanIntegration", "Copy error: " + ex.Message);
            }
        }

        /// <summary>
        /// Unlike Copy and Paste, the workpaper id goes out as the messaging object's string rather
        /// than a converted int, so no conversion error can occur here.
        /// </summary>
        public void DeleteLink(string bookmarkGuid)
        {
            try
            {
                if (!this._initialized)
                    return;
                LoggingImpl.LogDebug("BriroVanIntegration", string.Format("DeleteLink  WorkpaperId: {0} bookmarkGuid: {1}", this.Messaging.WorkpaperId, bookmarkGuid));
                this.Messaging.SendMessageWithAcknowledgement("deletelink", "deletelinkack", new object[3]
                {
          this.Messaging.GroupId,
          this.Messaging.WorkpaperId,
          bookmarkGuid
                });
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("BriroVanIntegration", "DeleteLink error: " + ex.Message);
            }
        }

        /// <summary>
        /// Uses plain SendMessage with no acknowledgement name, unlike DeleteLink, and passes the
        /// bookmark guid the host wants navigated.
        /// </summary>
        public void RelayNavigateLink(string bookmarkGuid)
        {
            try
            {
                if (!this._initialized)
                    return;
                LoggingImpl.LogDebug("BriroVanIntegration", string.Format("RelayNavigateLink  WorkpaperId: {0} bookmarkGuid: {1}", this.Messaging.WorkpaperId, bookmarkGuid));
                this.Messaging.SendMessage("relaynavigatelink", new object[3]
                {
          this.Messaging.GroupId,
          this.Messaging.WorkpaperId,
          bookmarkGuid
                });
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("BriroVanIntegration", "RelayNavigateLink error: " + ex.Message);
            }
        }

        /// <summary>
        /// The converted int id only fills ClipboardData.ObjectId; the message argument itself is
        /// the string WorkpaperId. The conversions still run first, so a non-numeric id stops the
        /// send.
        /// </summary>
        public void AddIssue(string temporaryBookmarkId)
        {
            try
            {
                if (!this._initialized)
                    return;
                LoggingImpl.LogDebug("BriroVanIntegration", string.Format("AddIssue temporaryBookmarkId: {0} WorkpaperId: {1} ", temporaryBookmarkId, this.Messaging.WorkpaperId));
                int workpaperId = Convert.ToInt32(this.Messaging.WorkpaperId);
                ClipboardData data = new ClipboardData()
                {
                    AssessmentId = Convert.ToInt32(this.AssessmentId),
                    ProjectId = Convert.ToInt32(this.ProjectId),
                    ObjectId = workpaperId,
                    ObjectType = TmObjectType.Workpaper,
                    TemporaryBookmarkId = temporaryBookmarkId
                };
                this.Messaging.SendMessageWithAcknowledgement("addissue", "addissueack", new object[3]
                {
          this.Messaging.GroupId,
          this.Messaging.WorkpaperId,
          data
                });
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("BriroVanIntegration", "AddIssue error: " + ex.Message);
            }
        }

        /// <summary>
        /// Mirrors AddIssue under the addnote and addnoteack names, with the same payload and the
        /// same conversion rules.
        /// </summary>
        public void AddNote(string temporaryBookmarkId)
        {
            try
            {
                if (!this._initialized)
                    return;
                LoggingImpl.LogDebug("BriroVanIntegration", string.Format("AddNote temporaryBookmarkId: {0} WorkpaperId: {1} ", temporaryBookmarkId, this.Messaging.WorkpaperId));
                int workpaperId = Convert.ToInt32(this.Messaging.WorkpaperId);
                ClipboardData data = new ClipboardData()
                {
                    AssessmentId = Convert.ToInt32(this.AssessmentId),
                    ProjectId = Convert.ToInt32(this.ProjectId),
                    ObjectId = workpaperId,
                    ObjectType = TmObjectType.Workpaper,
                    TemporaryBookmarkId = temporaryBookmarkId
                };
                this.Messaging.SendMessageWithAcknowledgement("addnote", "addnoteack", new object[3]
                {
          this.Messaging.GroupId,
          this.Messaging.WorkpaperId,
          data
                });
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("BriroVanIntegration", "AddNote error: " + ex.Message);
            }
        }

        /// <summary>
        /// Takes one of two routes. A document handled by the integration agent is dealt with
        /// locally, through a dialog or its metadata file; otherwise the server is asked with the
        /// acknowledged checkindocument message. Returns true when not initialized, after the
        /// server request, after clearing the checkout, and on any exception. Returns false when
        /// the user declines to clear an unchanged checkout, or when the comment dialog closes with
        /// any result other than Cancel.
        /// </summary>
        public bool CheckInDocument(string path = null)
        {
            try
            {
                if (!this._initialized)
                    return true;
                if (IntegrationHelper.IsUsingIntegrationAgent(path))
                {
                    // A change since checkout or since download leads to the comment dialog; only
                    // an unchanged document gets the offer to clear the checkout.
                    if (this.Messaging.ModifiedSinceCheckout || this.Messaging.ModifiedSinceDownload(path))
                    {
                        CheckInCommentForm checkInCommentForm = new CheckInCommentForm(path);
                        // On Windows NT the foreground window's handle is wrapped as the dialog
                        // owner; elsewhere null is passed.
                        bool cancelled = checkInCommentForm.ShowDialog(Environment.OSVersion.Platform == PlatformID.Win32NT ? (IWin32Window)NativeWindow.FromHandle(GetForegroundWindow()) : null) == DialogResult.Cancel;
                        // ShowDialog does not dispose a form when it closes, so it is disposed
                        // here by hand after its result has been read.
                        checkInCommentForm.Dispose();
                        return cancelled;
                    }
                    // Any answer other than Yes leaves the checkout untouched and returns false.
                    if (this.Messaging.ShowMessageBox(LocalizedResources.NoChangesClearCheckout, LocalizedResources.ConfirmationTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                        return false;
                    // The metadata lives next to the document; for example, C:\docs\wp.docx uses
                    // C:\docs\wp.docx.json. The three fields below record a clear-checkout request
                    // in place of a check-in.
                    FileMetadata fileMetadata = FileMetadataHelper.LoadMetadata(path + ".json");
                    fileMetadata.CheckInRequested = false;
                    fileMetadata.ClearCheckOutRequested = true;
                    fileMetadata.Status = FileEventStatus.ClearCheckoutRequest;
                    FileMetadataHelper.SaveMetadata(fileMetadata, false);
                    return true;
                }
                LoggingImpl.LogDebug("BriroVanIntegration", string.Format("CheckInDocument for WorkpaperId: {0} ", this.Messaging.WorkpaperId));
                // The server route sends five values read from the messaging object: the group,
                // workpaper, object type, assessment and project ids.
                this.Messaging.SendMessageWithAcknowledgement("checkindocument", "checkindocumentack", new object[5]
                {
          this.Messaging.GroupId,
          this.Messaging.WorkpaperId,
          this.Messaging.ObjectTypeId,
          this.Messaging.AssessmentId,
          this.Messaging.ProjectId
                });
                // True is returned as soon as the request is handed to the messaging object; this
                // method does not wait for the check-in result.
                return true;
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("BriroVanIntegration", "CheckInDocument error: " + ex.Message);
                return true;
            }
        }

        /// <summary>
        /// Returns a real checkout result only on the integration agent route. On the server route,
        /// when not initialized, or on an exception it returns false. The server route's outcome
        /// can only arrive later through Message_CheckedOutDocumentReceived.
        /// </summary>
        public bool CheckOutDocument(string path = null)
        {
            bool result = false;
            try
            {
                if (this._initialized)
                {
                    LoggingImpl.LogDebug("BriroVanIntegration", string.Format("CheckOutDocument for WorkpaperId: {0} ", this.Messaging.WorkpaperId));
                    // A null or empty path skips the agent check and always takes the server
                    // route.
                    if (!string.IsNullOrEmpty(path) && IntegrationHelper.IsUsingIntegrationAgent(path))
                    {
                        string failureMessage;
                        // Checks the document out synchronously. failureMessage is filled by the
                        // messaging object and passed to subscribers unchanged.
                        result = this.Messaging.PostCheckoutDocument(out failureMessage);
                        if (this.CheckedOutDocumentEvent != null)
                        {
                            // The flag is set only when there is a subscriber, matching
                            // Message_CheckedOutDocumentReceived.
                            this.Messaging.IHaveDocCheckedOut = result;
                            // One-shot timer: due in 500 ms, with period Timeout.Infinite. It
                            // raises the event on a thread-pool thread, so subscribers hear the
                            // result after a delay rather than inside this call. timer is declared
                            // before it is assigned so the callback can capture it and dispose it.
                            System.Threading.Timer timer = null;
                            timer = new System.Threading.Timer(state =>
                            {
                                this.CheckedOutDocumentEvent(result, failureMessage);
                                timer.Dispose();
                            }, null, 500, Timeout.Infinite);
                        }
                    }
                    else
                        this.Messaging.SendMessageWithAcknowledgement("checkoutdocument", "checkoutdocumentack", new object[5]
                        {
                this.Messaging.GroupId,
                this.Messaging.WorkpaperId,
                this.Messaging.ObjectTypeId,
                this.Messaging.AssessmentId,
                this.Messaging.ProjectId
                        });
                }
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("BriroVanIntegration", "CheckOutDocument error: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Sends workpaperHeartbeat carrying only the group id; nothing is sent before
        /// initialization.
        /// </summary>
        public void SendServerHeartbeat()
        {
            try
            {
                if (!this._initialized)
                    return;
                this.Messaging.SendMessage("workpaperHeartbeat", new object[1]
                {
          this.Messaging.GroupId
                });
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("BriroVanIntegration", "SendServerHeartbeat error: " + ex.Message);
            }
        }

        /// <summary>
        /// Extracts a link guid from a document's address. For an agent-managed file, the path is
        /// first replaced by the Url stored in its .json metadata. The segment at
        /// WebDavOffsets.LinkGuidToSelect is taken and kept only if Guid.TryParse accepts it;
        /// otherwise linkGuid ends empty and false is returned.
        /// </summary>
        public static bool GetLinkToScroll(string path, out string linkGuid)
        {
            linkGuid = string.Empty;
            try
            {
                LoggingImpl.LogDebug("BriroVanIntegration", "GetLinkToScroll path: " + path);
                if (string.IsNullOrWhiteSpace(path))
                    return false;
                if (IntegrationHelper.IsUsingIntegrationAgent(path))
                    path = FileMetadataHelper.LoadMetadata(path + ".json").Url;
                Uri uriFromPath = BriroVanIntegration.GetUriFromPath(path);
                if (uriFromPath != null)
                {
                    linkGuid = uriFromPath.Segments[(int)WebDavOffsets.LinkGuidToSelect];
                    linkGuid = linkGuid.Replace("/", "");
                    Guid result = new Guid();
                    // The parsed Guid is discarded; only the success of the parse matters, and the
                    // original text is returned.
                    if (Guid.TryParse(linkGuid, out result))
                    {
                        LoggingImpl.LogDebug("BriroVanIntegration", "GetLinkToScroll returning linkGuid: " + linkGuid);
                        return true;
                    }
                    linkGuid = string.Empty;
                    LoggingImpl.LogDebug("BriroVanIntegration", "GetLinkToScroll could not find valid linkGuid");
                }
            }
            catch (Exception ex)
            {
                LoggingImpl.LogDebug("BriroVanIntegration", "ServerAndScheduleProps.GetLinkToScroll caught an exception, ex: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Returns null for blank or relative input. An absolute Windows path such as
        /// C:\docs\wp.docx also parses, as a file URI.
        /// </summary>
        public static Uri GetUriFromPath(string path)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path))
                    return null;
                Uri result = null;
                if (Uri.TryCreate(path, UriKind.Absolute, out result))
                    return result;
            }
            catch (Exception ex)
            {
                LoggingImpl.LogDebug("BriroVanIntegration", "BriroVanIntegration.GetUriFromPath caught an exception, ex: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Raised once per link from a server link-created message; the bool it returns is not
        /// read.
        /// </summary>
        public delegate bool CreateLinkEventDelegate(HyperlinkData linkData);

        public delegate bool DeleteLinkEventDelegate(string bookmarkGuid);

        /// <summary>
        /// Receives the checkout outcome, either from the agent route of CheckOutDocument or from
        /// the server's reply.
        /// </summary>
        public delegate void CheckedOutDocumentReturnEventDelegate(bool docWasCheckedOut, string failureMessage);

        public delegate bool ClipboardEmptyEventDelegate();

        public delegate bool ClientNotRespondingEventDelegate();

        /// <summary>
        /// errorMsg defaults to empty text when a caller omits it.
        /// </summary>
        public delegate void DisplayServerMessageEventDelegate(ServerMessageCode messageCode, ServerMessageLevel msgLevel, string errorMsg = "");

        /// <summary>
        /// A subscriber returning true makes the paste and delete queries answer with false.
        /// </summary>
        public delegate bool IsApplicationBlockedEventDelegate();

        public delegate bool NavigateToLinkInWpEventDelegate(string linkGuid);

        public delegate void DocumentCheckedInDelegate();

        public delegate bool LinkCreationFailedOnServerEventDelegate();

        public delegate void SetBrowserFocusReceivedEventDelegate();

        public delegate void SetAddinFocusReceivedEventDelegate();

        /// <summary>
        /// Raised once a background connect succeeds; its bool result is discarded.
        /// </summary>
        public delegate bool InitializeCompleteEventDelegate();

        public delegate void SaveCompleteEventDelegate();

        /// <summary>
        /// connectionms is forwarded unchanged from the messaging object.
        /// </summary>
        public delegate void MessagingConnectStatusEventDelegate(bool connected, string protocol, int connectionms);
    }
}
