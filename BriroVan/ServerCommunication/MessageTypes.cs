namespace BriroVan.ServerCommunication

{

    /// <summary>
    /// Message type names exchanged between the add-in, the browser and the server. The values are
    /// compared as sent, and the casing is mixed ("pasteAck", "displayMessage"), so any change must
    /// match the other side exactly.
    /// </summary>
    public class MessageTypes

    {

        public const string AddIssue = "addissue";

        public const string AddIssueAck = "addissueack";



        public const string AddNote = "addnote";

        public const string AddNoteAck = "addnoteack";



        // Ack message received by addin, not sent

        public const string CanDelete = "candelete";

        /// <summary>
        /// Each "Ack" value is the reply name paired with the request above it.
        /// </summary>
        public const string CanDeleteAck = "candeleteack";



        public const string CanPaste = "canpaste";

        public const string CanPasteAck = "canpasteack";



        public const string CheckedOutDocumentReturn = "checkedoutdocumentreturn";

        public const string CheckedOutDocumentReturnAck = "checkedoutdocumentreturnack";



        public const string CheckInDocument = "checkindocument";

        public const string CheckInDocumentAck = "checkindocumentack";



        public const string CheckOutDocument = "checkoutdocument";

        public const string CheckOutDocumentAck = "checkoutdocumentack";



        public const string Copy = "copy";

        public const string CopyAck = "copyack";



        public const string DeleteLink = "deletelink";

        public const string DeleteLinkAck = "deletelinkack";



        /// <summary>

        /// The server never gets this message, it is just passed straight through

        /// from the CommunicationAddIn to the Browser.  The CommunicationAddIn 

        /// knows the worksheet that the task pane is currenly associated with.

        /// </summary>

        public const string DisplayMessage = "displayMessage";



        public const string DocumentClosed = "documentclosed";



        /// <summary>
        /// Unlike the request pairs above, the document lifecycle messages below have no Ack pair
        /// here.
        /// </summary>
        public const string DocumentInitialize = "documentinitialize";



        public const string DocumentIsAlive = "documentisalive";



        public const string EditDocument = "editdocument";



        // message send addin to browser saying lost connection to browser

        public const string IsDocumentAlive = "isdocumentalive";



        public const string LinkCreated = "linkcreated";

        public const string LinkCreatedAck = "linkcreatedack";



        public const string LinkDeleted = "linkdeleted";



        public const string NavigateLink = "navigatelink";

        public const string NavigateLinkAck = "navigatelinkack";

        /// <summary>
        /// Raised when a navigate link reply does not arrive; its casing differs from
        /// navigatelinkack.
        /// </summary>
        public const string NavigateLinkAckNotReceived = "navigateLinkAckNotReceived";



        /// <summary>
        /// Sentinel for no message type.
        /// </summary>
        public const string None = "none";



        public const string Paste = "paste";

        public const string PasteAck = "pasteAck";



        public const string RelayNavigateLink = "relaynavigatelink";



        public const string RefreshDocument = "refreshDocument";



        /// <summary>
        /// Has no matching request name in this class.
        /// </summary>
        public const string SaveAck = "saveAck";



        // message send addin to browser set addin focus

        public const string SetAddinFocus = "setaddinfocus";



        // message send browser to addin set focus back

        public const string SetAddinFocusAck = "setaddinfocusack";



        // message browser receives if the addin does shutdown and sets the addin focus ack

        public const string SetAddinFocusAckNotReceived = "setAddinFocusAckNotReceived";



        public const string SetBrowserFocus = "setbrowserfocus";

        public const string SetBrowserFocusAck = "setbrowserfocusack";



        public const string SystemLockout = "systemLockout";



        public const string SystemLockoutWarning = "systemLockoutWarning";



        /// <summary>
        /// Periodic signal that a workpaper is still open; it has no Ack pair.
        /// </summary>
        public const string WorkpaperHeartbeat = "workpaperHeartbeat";

    }
}
