using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using BriroVan.Models;
using BriroVan.Web.Interfaces;

namespace BriroVan.ServerCommunication
{
    #region Event Handlers

    //handler: server side sending of a 'copy' request to client
    public delegate void CopyReceivedEventDelegate(int workpaperId, ClipboardData clipboardData);
    //handler: server side ack received by client
    public delegate void CopyAckReceivedEventDelegate(int workpaperId);
    //handler: server side "YouCanPaste" request notification received by client
    public delegate void CanPasteReceivedEventDelegate(int workpaperId, int targetWorkpaperId, ClipboardData targetClipboardData);

    /// <summary>
    /// Raised when the server acknowledges a note added for the given workpaper; mirrors the issue
    /// acknowledgement delegate.
    /// </summary>
    public delegate void AddNoteAckReceivedEventDelegate(int workpaperId);

    //handler: server side check in document ack handling
    public delegate void CheckInDocumnetAckReceivedEventDelegate(int workpaperId);

    //handler: server side check out message arrived
    public delegate void CheckedOutDocumentReceivedEventDelegate(int workpaperId, bool wasDocCheckedOut, string failureMessage);

    //handler: server side CreateLink message
    public delegate void LinkCreatedReceivedEventDelegate(int workpaperId, IList<HyperlinkData> linklist);

    //handler: server side NavigateLink message
    public delegate void NavigateLinkReceivedEventDelegate(int workpaperId, string bookmarkGuid);

    //handler: server side PasteAck message
    public delegate void PasteAckReceivedEventDelegate(int workpaperId, bool canPaste);

    //handler: server side CanDelete message arrived
    public delegate void CanDeleteReceivedEventDelegate(int workpaperId, string bookmarkGuid);

    //handler: server side LinkDeleted message arrived
    public delegate void LinkDeletedReceivedEventDelegate(int workpaperId, string bookmarkGuid);

    //handler: server side DeleteLink message arrived
    public delegate void DeleteLinkReceivedEventDelegate(string workpaperId, string temporaryBookmarkId);

    //handler: rarely but happens - for some reason we lose connection with the server and need to figure out how to get back to a state of "get connected."
    public delegate void ClientNotRespondingEventDelegate();

    //handler: server side sent message that requires some kind of responsive display
    public delegate void DisplayServerMessageEventDelegate(ServerMessageCode messageCode, ServerMessageLevel msgLevel, string errorMsg = "");

    //handler: server side sending of a 'SetBrowserFocus' request to client
    public delegate void SetBrowserFocusReceivedEventDelegate();

    //handler: server side is asking client to give the Addin focus (e.g. bring to front)
    public delegate void SetAddinFocusReceivedEventDelegate();

    //handler: server side dialog says save complete
    public delegate void SaveAckRecievedEventDelegate(int workpaperId);

    /// <summary>
    /// Reports each connect attempt; protocol is the transport that was used and connectionms the
    /// time taken in milliseconds.
    /// </summary>
    public delegate void MessagingConnectStatusEventDelegate(bool connected, string protocol, int connectionms);

    /// <summary>
    /// The success flag says whether the auto-update step worked, so the handler can choose what to
    /// tell the user.
    /// </summary>
    public delegate void NotifyUserOfAutoUpdateDelegate(bool success);
    #endregion

    #region Interface
    public interface IIntegrationMessaging
    {
        #region Members
        string RealmId { get; set; }
        string UserId { get; set; }
        string AssessmentId { get; set; }
        string ProjectId { get; set; }

        /// <summary>
        /// Read-only, unlike the other identifiers, so implementers derive it rather than letting
        /// callers set it.
        /// </summary>
        string GroupId { get; }
        string ObjectTypeId { get; set; }
        string WorkpaperId { get; set; }

        string Host { get; set; }

        string TerminologyIssue { get; set; }
        string TerminologyNote { get; set; }

        List<HyperlinkData> HyperlinksForWP { get; set; }

        List<AmHyperlinkData> AmHyperlinksForWP { get; set; }

        string VersionMessage { get; set; }

        bool AddIssueBtnEnabled { get; set; }
        bool AddIssueBtnVisible { get; set; }
        bool AddNoteBtnVisible { get; set; }

        bool HyperlinkBtnsVisible { get; set; }

        bool CheckInOutBtnsVisible { get; set; }

        bool CheckInBtnVisible { get; set; }

        bool CheckOutBtnVisible { get; set; }

        /// <summary>
        /// Tracks whether this user holds the checkout, which the check-in and check-out button
        /// states depend on.
        /// </summary>
        bool IHaveDocCheckedOut { get; set; }

        bool IsSampleDocument { get; set; }

        CultureInfo Culture { get; set; }

        string UpdateToServerVersion { get; set; }

        /// <summary>
        /// When false, callers should not wait for SaveAckReceived after a save, since the server
        /// will not send one.
        /// </summary>
        bool ServerSendsSaveAck { get; set; }
        
        bool CanCheckIn{ get; set; }

        bool ModifiedSinceCheckout { get;set;}
        #endregion

        #region Methods

        /// <summary>
        /// Expected to be called before InitializeSignalR so the server url is known when the
        /// connection is built.
        /// </summary>
        void Initialize(string url);
        void InitializeSignalR();

        void Shutdown();

        /// <summary>
        /// Compares the file at filepath against its state when it was downloaded; callers rely on
        /// this to decide whether an upload or check-in is needed.
        /// </summary>
        bool ModifiedSinceDownload(string filepath);

        DialogResult ShowMessageBox(string message, string title, MessageBoxButtons messageBoxButtons = MessageBoxButtons.OK, MessageBoxIcon messageBoxIcon = MessageBoxIcon.Warning);

        void SendMessage(string message, params object[] args);
        /// <summary>
        /// The acknowledgementMessage names the server reply expected for this send; args are
        /// passed on as the hub method arguments in order.
        /// </summary>
        void SendMessageWithAcknowledgement(string message, string acknowledgementMessage, params object[] args);

        bool GetAddInUpdateZipFile();

        /// <summary>
        /// Returns whether the checkout succeeded; message carries the text to show the user when
        /// it does not.
        /// </summary>
        bool PostCheckoutDocument(out string message);
        #endregion
        #region Event Handlers
        event CopyReceivedEventDelegate CopyReceived;
        event CopyAckReceivedEventDelegate CopyAckReceived;

        event CanPasteReceivedEventDelegate CanPasteReceived;
        event LinkCreatedReceivedEventDelegate LinkCreatedReceived;
        event NavigateLinkReceivedEventDelegate NavigateLinkReceived;
        event PasteAckReceivedEventDelegate PasteAckReceived;

        event CanDeleteReceivedEventDelegate CanDeleteReceived;
        event LinkDeletedReceivedEventDelegate LinkDeletedReceived;
        /// <summary>
        /// Unlike the other link events, this one passes workpaperId as a string together with a
        /// temporary bookmark id rather than a bookmark guid.
        /// </summary>
        event DeleteLinkReceivedEventDelegate DeleteLinkReceived;

        event AddIssueAckReceivedEventDelegate AddIssueAckReceived;

        event AddNoteAckReceivedEventDelegate AddNoteAckReceived;

        event CheckInDocumnetAckReceivedEventDelegate CheckInDocumentAckReceived;

        event CheckedOutDocumentReceivedEventDelegate CheckedOutDocumentReceived;

        event SetBrowserFocusReceivedEventDelegate SetBrowserFocusReceived;
        event SetAddinFocusReceivedEventDelegate SetAddinFocusReceived;

        event ClientNotRespondingEventDelegate ClientNotRespondingEvent;

        event DisplayServerMessageEventDelegate ServerMessageEvent;

        event SaveAckRecievedEventDelegate SaveAckReceived;
        event MessagingConnectStatusEventDelegate MessagingConnectStatus;
        event NotifyUserOfAutoUpdateDelegate NotifyUserOfAutoUpdateCB; //notify the user that the AutoUpdateAddInProcess is starting
        /// <summary>
        /// Starts the add-in update; NotifyUserOfAutoUpdateCB is meant to tell the user that it is
        /// starting.
        /// </summary>
        bool RunAutoUpdateAddInProcess();
        #endregion
    }
    #endregion
}
