using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using Microsoft.Office.Core;
using Microsoft.Win32;
using BriroVan.LoggerAddInLite;
using BriroVan.Models;
using BriroVan.ServerCommunication;
using BriroVan.Web.Interfaces;
using BriroVan.OfficeCommon.Resources;
using System.Globalization;
using System.Threading;
using System.ComponentModel;

namespace BriroVan.OI.OfficeCommon
{
    /// <summary>
    /// Base for the per-document add-in objects; virtual members with empty or constant bodies are
    /// hooks a derived class can override, and the ribbon callbacks further down dispatch into
    /// them.
    /// </summary>
    public class OfficeBaseClass
    {
        /// <summary>
        /// Created only by RegisterServerCommunications, which only the ribbon constructor calls
        /// for a non-empty name or path; until then it is null, and guarded members such as
        /// WorkpaperId return "0" and IHaveDocCheckedOut returns false.
        /// </summary>
        public BriroVanIntegration TmServerIntegration;
        protected String _name;
        protected String _guid;
        protected String _path;
        /// <summary>
        /// Set only by OnChange from the "numOfLinks" ribbon control; a text that does not convert
        /// leaves the previous value in place.
        /// </summary>
        protected int numOfLinks;
        /// <summary>
        /// Resource defaults at field initialisation; the ribbon constructor replaces both via
        /// GetLabelEx, and OnServerInitComplete replaces them again with the server's terms when
        /// those are not blank.
        /// </summary>
        protected String _terminologyIssue = BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Issue;
        protected String _terminologyNote = BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Note;
        /// <summary>
        /// Exposed through CheckInAlreadyPerformed; OnSaveComplete sets it just before it checks
        /// the document in.
        /// </summary>
        protected bool _checkInAlreadyPerformed = false;
        protected bool _agentDeferredCheckInInProgress = false;
        /// <summary>
        /// The five _docCheckoutFrom flags each record one editing action waiting for a checkout.
        /// CheckedOutAndDirtyCheck sets one, OnDocumentCheckedOut replays the first set one, and
        /// ResetDocCheckedOutFrom_Variables clears all of them; while any is set,
        /// CheckOutProcessingInProgress blocks new actions for 5 seconds after the checkout
        /// started.
        /// </summary>
        protected bool _docCheckoutFromDeleteLink = false;
        protected bool _docCheckoutFromPasteLink = false;
        protected bool _docCheckoutFromCopyLink = false;
        protected bool _docCheckoutFromAddIssue = false;
        protected bool _docCheckoutFromAddNote = false;
        /// <summary>
        /// Set by OnSetBrowserFocus when the server raises SetBrowserFocusReceivedEvent; nothing in
        /// this class resets it.
        /// </summary>
        protected bool setBrowserFocusReceived = false;
        protected string delayedLinkGuid;
        /// <summary>
        /// Flipped by OnActionToggleBtn on each HideLinksBtn press.
        /// </summary>
        protected bool areLinksHidden;

        /// <summary>
        /// Static, so there is one ribbon reference for all open documents: assigning Ribbon on any
        /// instance replaces it for every instance, and an Invalidate from one document makes
        /// Office re-query the callbacks for whichever document they are asked about.
        /// </summary>
        private static IRibbonUI _ribbon = null;

        /// <summary>
        /// Tick interval in milliseconds for TrackSavedFlagTimer, that is four ticks a second.
        /// </summary>
        protected const Int32 trackSavedTimerDuration = 250;
        private bool _brirovanRibbonVisible = false;
        private bool _brirovanButtonsEnable = true;
        /// <summary>
        /// MinValue means no checkout was started; the elapsed time then runs to thousands of
        /// years, so CheckOutProcessingInProgress cannot report a checkout in progress.
        /// </summary>
        protected DateTime _docCheckOutStartedTime = DateTime.MinValue;
        /// <summary>
        /// 300000 ms is 5 minutes, the value HeartbeatTimerDuration returns when the app settings
        /// give none that parses.
        /// </summary>
        static private int _HeartbeatTimerDuration = 300000;

        /// <summary>
        /// System.Timers timers raise Elapsed on a thread-pool thread; the System.Windows.Forms
        /// timers below raise Tick on the thread that created them, which is why
        /// TrackSavedFlagTimer is created through the UI synchronization context.
        /// </summary>
        protected System.Timers.Timer activateDocTimer;
        protected System.Timers.Timer AfterSaveTimer;
        protected int AfterSaveTimerEscapeCounter;
        protected System.Windows.Forms.Timer jumpToItemTimer;
        protected System.Windows.Forms.Timer BrowserFocusReceivedTimer;
        protected System.Windows.Forms.Timer TrackSavedFlagTimer;

        public bool NativeLinkConverted = false;
        /// <summary>
        /// With both name and path empty the constructor stops after setting the culture and the
        /// ribbon: no names, no synchronization context and no server connection. GetImage relies
        /// on this to build a throwaway instance for image lookups.
        /// </summary>
        public OfficeBaseClass(Microsoft.Office.Core.IRibbonUI ribbon, string guid, string name, string path, 
                                System.Globalization.CultureInfo languageToDisplay = null)
        {
            // Sets the static Culture of the localized resource class, which every later lookup in
            // every instance passes explicitly.
            if (languageToDisplay != null) BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Culture = languageToDisplay;
            this.BriroVanFileSaveDetected = false;
            // A null ribbon keeps whatever ribbon an earlier instance stored in the shared static
            // field.
            if (ribbon != null) { this.Ribbon = ribbon; }
            if (String.IsNullOrEmpty(name) && String.IsNullOrEmpty(path)) return;
            _guid = guid;
            _name = name;
            _path = path;
            // Captures the context of the constructing thread, normally the Office UI thread; if
            // that thread has none, a new WindowsFormsSynchronizationContext is used. Later Send
            // calls run their delegates synchronously through this context.
            this.TheWindowsFormsSynchronizationContext = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();

            // Both go through the default branch of GetLabelEx, so a missing "Issue" or "Note"
            // resource yields the "BriroVan" label instead of null.
            _terminologyIssue = GetLabelEx("Issue");
            _terminologyNote = GetLabelEx("Note");
            // Must follow the assignments above because Initialize receives Path.Combine(_path,
            // _name).
            RegisterServerCommunications();
        }

        /// <summary>
        /// Lighter constructor: no ribbon, no culture change, no terminology lookup and no server
        /// registration, so TmServerIntegration stays null unless a derived class calls the
        /// protected RegisterServerCommunications itself.
        /// </summary>
        public OfficeBaseClass(string guid, string name, string path)
        {
            this.BriroVanFileSaveDetected = false;
            if (String.IsNullOrEmpty(name) && String.IsNullOrEmpty(path)) return;
            _guid = guid;
            _name = name;
            _path = path;
            this.TheWindowsFormsSynchronizationContext = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();
        }

        /// <summary>
        /// Null only when a constructor returned early because name and path were both empty.
        /// </summary>
        public System.Threading.SynchronizationContext TheWindowsFormsSynchronizationContext { get; private set; }

        /// <summary>
        /// Directory of the loaded add-in assembly; UpdateAddInVersion compares it with the
        /// auto-update directory to decide whether to run the update.
        /// </summary>
        public static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a file URI, so its path is percent-escaped; UnescapeDataString turns
                // sequences such as %20 back into spaces before the directory name is taken.
                UriBuilder uri = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

        /// <summary>
        /// Every callback is wired before Initialize, so events raised during initialisation are
        /// not missed. Any failure disables all BriroVan buttons and shows the error.
        /// </summary>
        protected void RegisterServerCommunications()
        {
            try
            {
                // A new integration object is created on each call and stored in the public field,
                // so handlers are attached to whichever instance this call creates.
                TmServerIntegration = new BriroVanIntegration();

                //now, connect the handles

                TmServerIntegration.CreateLinkEvent += OnCreateLinkInDocument;
                TmServerIntegration.DeleteLinkEvent += OnDeleteLinkInDocument;
                TmServerIntegration.ClientNotRespondingEvent += OnClientNotResponding;
                TmServerIntegration.ClipboardEmptyEvent += OnClipboardEmpty;
                TmServerIntegration.IsApplicationBlockedEvent += IsBlocked;
                TmServerIntegration.NavigateToLinkInWpEvent += OnJumpToItemInDocument;
                TmServerIntegration.DocumentCheckedInEvent += OnDocumentCheckedIn;
                TmServerIntegration.CheckedOutDocumentEvent += OnDocumentCheckedOut;
                TmServerIntegration.SetBrowserFocusReceivedEvent += OnSetBrowserFocus;
                TmServerIntegration.SetAddinFocusReceivedEvent += OnSetAddinFocus;
                TmServerIntegration.InitializeComplete += OnServerInitComplete;
                TmServerIntegration.ServerMessageEvent += OnServerMessage;
                TmServerIntegration.SaveCompleteEvent += OnSaveComplete;
                TmServerIntegration.MessagingConnectStatus += OnMessagingConnectStatus;

                // Start the server comms.
                TmServerIntegration.Initialize(Path.Combine(_path, _name), BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Culture);
            }
            catch (Exception exception)
            {
                // Setting the property invalidates the ribbon; ShowException then logs the error
                // and shows it with its message and stack trace.
                BriroVanButtonsEnable = false;
                ShowException(exception);
            }
        }

        // This is a callback from the the TmServerIntegration. It will 
        // invalidate the connection status and protocol. It has to find
        // the Ribbon and invalidate for this to take effect immediately
        private void OnMessagingConnectStatus(bool connected, string protocol, int connectionms)
        {
            // Only stores the state; Office reads it through GetVisible and GetScreentip when the
            // controls are re-queried.
            MessagingConnectedStatus = connected;
            MessagingProtocol = protocol;
            MessagingConnectMs = connectionms;
            
            if (Ribbon != null)
            {
                // Both controls are refreshed because GetVisible shows exactly one of them, chosen
                // by MessagingConnectedStatus.
                Ribbon.InvalidateControl("notConnectedBtn");
                Ribbon.InvalidateControl("connectedBtn");
            }
        }

        /// <summary>
        /// Handler for InitializeComplete: starts the background auto-update check, refreshes link
        /// labels and jumps to a pending link (both hooks), then copies the server's terminology
        /// and button flags and, when needed, starts the watch for edits. It always returns true.
        /// </summary>
        protected virtual bool OnServerInitComplete()
        {
            UpdateAddInVersion();
            UpdateHyperlinkLabels();
            OnJumpToItemInDocument();

            if (TmServerIntegration != null && TmServerIntegration.Messaging != null)
            {
                // Blank server values keep the local terms set in the constructor.
                if (!String.IsNullOrWhiteSpace(TmServerIntegration.Messaging.TerminologyIssue))
                {
                    TerminologyIssue = TmServerIntegration.Messaging.TerminologyIssue;
                }
                if (!String.IsNullOrWhiteSpace(TmServerIntegration.Messaging.TerminologyNote))
                {
                    TerminologyNote = TmServerIntegration.Messaging.TerminologyNote;
                }
                if (!String.IsNullOrEmpty(TmServerIntegration.VersionMessage))
                {
                    // Send blocks this callback's thread until the version message has been
                    // handled on the UI thread.
                    TheWindowsFormsSynchronizationContext.Send(state =>
                    {
                        ShowVersionMessage(TmServerIntegration.VersionMessage);
                    }, null);
                }

                // These flags feed GetEnabled and GetVisible; they reach the ribbon through the
                // Invalidate at the end of this method.
                AddIssueBtnEnabled = TmServerIntegration.Messaging.AddIssueBtnEnabled;
                AddIssueBtnVisible = TmServerIntegration.Messaging.AddIssueBtnVisible;
                AddNoteBtnVisible = TmServerIntegration.Messaging.AddNoteBtnVisible;
                HyperlinkBtnsVisible = TmServerIntegration.Messaging.HyperlinkBtnsVisible;
                IsSampleDocument = TmServerIntegration.Messaging.IsSampleDocument;
                CheckInOutBtnsVisible = TmServerIntegration.Messaging.CheckInOutBtnsVisible;
                CheckInBtnVisible = TmServerIntegration.Messaging.CheckInBtnVisible;
                CheckOutBtnVisible = TmServerIntegration.Messaging.CheckOutBtnVisible;
                ServerSendsSaveAck = TmServerIntegration.Messaging.ServerSendsSaveAck;
                ModifiedSinceCheckout = TmServerIntegration.Messaging.ModifiedSinceCheckout;

                // while the document is not checked out, watch for edits so the user can be asked to check out
                if (!IHaveDocCheckedOut && CheckInOutBtnsVisible)
                {
                    // The timer is built on the UI thread so its Tick runs there; it is created
                    // once, and later init completions only restart it.
                    TheWindowsFormsSynchronizationContext.Send(state =>
                    {
                        if (TrackSavedFlagTimer == null)
                        {
                            TrackSavedFlagTimer = new System.Windows.Forms.Timer();
                            TrackSavedFlagTimer.Stop();
                            TrackSavedFlagTimer.Interval = trackSavedTimerDuration;
                            // The Tick handler is the virtual TrackSavedFlagTimer_Elapsed, empty
                            // here, where a derived class can check the document's Saved flag.
                            TrackSavedFlagTimer.Tick += TrackSavedFlagTimer_Elapsed;
                        }
                        TrackSavedFlagTimer.Start();
                    }, null);
                }
            }

            // Full invalidation so every control re-reads the flags copied above.
            if (Ribbon != null) Ribbon.Invalidate();
            return true;
        }

        public string currentUiCulture { get; set; }

        public string GUID { get { return _guid; } }
        public string Name { get { return _name; } }
        public string TMDocPath { get { return _path; } }
        /// <summary>
        /// "0" stands in while no integration exists, so callers always get a non-null string.
        /// </summary>
        public string WorkpaperId { get { if (TmServerIntegration == null) return "0"; else return TmServerIntegration.WorkpaperId; } }
        /// <summary>
        /// Checks the integration for null but not its Messaging object before reading GroupId.
        /// </summary>
        public string GroupId { get { if (TmServerIntegration == null) return "0"; else return TmServerIntegration.Messaging.GroupId; } }

        public string TerminologyIssue { get { return _terminologyIssue; } set { this._terminologyIssue = value; } }
        public string TerminologyNote { get { return _terminologyNote; } set { this._terminologyNote = value; } }

        /// <summary>
        /// Set elsewhere when a check-in must wait for the save; OnSaveComplete performs the
        /// check-in and clears it.
        /// </summary>
        protected bool CheckInAfterSave { get; set; }
        public bool AddIssueBtnEnabled { get; set; }
        public bool AddIssueBtnVisible { get; set; }
        public bool AddNoteBtnVisible { get; set; }
        public bool HyperlinkBtnsVisible { get; set; }
        public bool CheckInOutBtnsVisible { get; set; }
        public bool CheckInBtnVisible { get; set; }
        public bool CheckOutBtnVisible { get; set; }

        public bool MessagingConnectedStatus { get; set; }
        public string MessagingProtocol { get; set; }
        public long MessagingConnectMs { get; set; }

        // This read-only property will override the hardcoded HeartbeatTimerDuration
        // when the AppSettings key "HeartbeatTimerDuration" (in millis) parses as a number.
        static public int HeartbeatTimerDuration
        {
            // The settings value is read again on every get. A value of "60000" returns 60000; a
            // missing, empty or non-numeric value such as "abc" returns 300000; any number that
            // parses, including 0 or a negative one, is returned as it is.
            get {
                string value = System.Configuration.ConfigurationManager.AppSettings["HeartbeatTimerDuration"];
                if(!String.IsNullOrEmpty(value))
                {
                    int HeartbeatTimerDurationInMillis = 0;
                    if (Int32.TryParse(value, out HeartbeatTimerDurationInMillis))
                    {
                        return HeartbeatTimerDurationInMillis;
                    }
                }
                return _HeartbeatTimerDuration;
            }
        }

        public bool IHaveDocCheckedOut
        {
            get
            {
                // False while the integration or its Messaging object is missing, so before server
                // init a document counts as not checked out and the checkout gate applies.
                return (TmServerIntegration != null && TmServerIntegration.Messaging != null) ? TmServerIntegration.Messaging.IHaveDocCheckedOut : false;
            }
        }

        public bool IsSampleDocument { get; set; }
        public bool ServerSendsSaveAck { get; set; }
        public bool ModifiedSinceCheckout { get; set; }
        /// <summary>
        /// Set by CancelSave for a normal save from ServerSendsSaveAck and cleared by
        /// OnSaveComplete when the server acknowledges the save.
        /// </summary>
        public bool IsSaveAckPending { get; set; }

        public bool CheckInAlreadyPerformed
        {
            get
            {
                return _checkInAlreadyPerformed;
            }
            set
            {
                _checkInAlreadyPerformed = value;
            }
        }

        public bool AgentDeferredCheckInInProgress
        {
            get
            {
                return _agentDeferredCheckInInProgress;
            }
            set
            {
                _agentDeferredCheckInInProgress = value;
            }
        }

        public bool BriroVanFileSaveDetected { get; set; }
        public string OriginalName { get; set; }
        public string OriginalDictKey { get; set; }
        /// <summary>
        /// Null until the first save-as; CancelSave sets it to false when a save-as begins.
        /// </summary>
        public bool? CompletedSaveAs { get; set; }


        /// <summary>
        /// The ribbon is invalidated only when the value actually changes, so repeated sets of the
        /// same value cost nothing.
        /// </summary>
        public bool BriroVanRibbonVisible
        {
            get { return this._brirovanRibbonVisible; }

            set
            {
                if (value != _brirovanRibbonVisible)
                {
                    this._brirovanRibbonVisible = value;
                    if (Ribbon != null) Ribbon.Invalidate();
                }
            }
        }

        /// <summary>
        /// Unlike BriroVanRibbonVisible, this setter invalidates on every set; a failing ribbon
        /// call is logged and not rethrown.
        /// </summary>
        public bool BriroVanButtonsEnable
        {
            get { return this._brirovanButtonsEnable; }

            set
            {
                try
                {
                    this._brirovanButtonsEnable = value;
                    if (Ribbon != null)
                    {
                        Ribbon.Invalidate();
                    }
                }
                catch (Exception ex)
                {
                    LogError("OfficeBaseClass.BriroVanButtonsEnable caught exception", ex);
                }
            }
        }

        /// <summary>
        /// Reads and writes the static _ribbon, so the value is the same on every instance.
        /// </summary>
        public IRibbonUI Ribbon { get { return _ribbon; } set { _ribbon = value; } }

        public ReadOnlyTaskPaneWinForm ReadOnlyTaskPaneWinForm { get; set; }

        /// <summary>
        /// Disables and drops each timer that exists so its handlers stop running; activateDocTimer
        /// is closed and jumpToItemTimer disposed, while the browser-focus and Saved-flag timers
        /// are only disabled and their references cleared.
        /// </summary>
        public void StopTimers()
        {
            if (activateDocTimer != null)
            {
                activateDocTimer.Enabled = false;
                activateDocTimer.Close();
                activateDocTimer = null;
            }

            if (jumpToItemTimer != null)
            {
                jumpToItemTimer.Enabled = false;
                jumpToItemTimer.Dispose();
                jumpToItemTimer = null;

            }
            if (BrowserFocusReceivedTimer != null)
            {
                BrowserFocusReceivedTimer.Enabled = false;
                BrowserFocusReceivedTimer = null;
            }
            if (TrackSavedFlagTimer != null)
            {
                TrackSavedFlagTimer.Enabled = false;
                TrackSavedFlagTimer = null;
            }
        }

        /// <summary>
        /// Empty hook for a derived class.
        /// </summary>
        protected virtual void OnJumpToItemTimer_Elapsed(object sender, EventArgs e)
        {
        }


        // callbacks from OI

        public virtual bool OnIsDirtyDocument()
        {
            // Base answer: the document is never reported dirty.
            return false;
        }

        public virtual bool OnIsOkToExit()
        {
            return true;
        }

        public virtual void OnPasteOffice() // Word and Excel call this to write out the document at the time of a Copy btn
        {
        }

        #region "Logging"

        /// <summary>
        /// Shared by every instance and the static helpers; each Log method creates it on first use
        /// via LoggingFactory.GetInstance.
        /// </summary>
        static LoggingFactory logger = null;

        public static void LogDebug(String name, String message)
        {
            if (logger == null)
                logger = LoggingFactory.GetInstance();
            logger.Logger.DebugLog(name, message);
        }

        /// <summary>
        /// Prefixes the managed thread id in braces, so thread 7 logging "Saved" writes "{7} Saved"
        /// under this document's name.
        /// </summary>
        public void LogDebug(String message)
        {
            if (logger == null)
                logger = LoggingFactory.GetInstance();
            var threadId = Thread.CurrentThread.ManagedThreadId;
            message = "{" + threadId + "} " + message;
            logger.Logger.DebugLog(this._name, message);
        }

        /// <summary>
        /// Only the exception's Message is appended, without the stack trace, and the joining text
        /// has no leading space.
        /// </summary>
        public void LogDebug(String message, Exception ex)
        {
            if (logger == null)
                logger = LoggingFactory.GetInstance();
            var threadId = Thread.CurrentThread.ManagedThreadId;
            message = "{" + threadId + "} " + message;
            logger.Logger.DebugLog(this._name, message + @"Exception Message: " + ex.Message);
        }

        /// <summary>
        /// Static variants log under the caller-supplied name, since a static member has no
        /// document name.
        /// </summary>
        public static void LogInformation(String name, String message)
        {
            if (logger == null)
                logger = LoggingFactory.GetInstance();
            logger.Logger.InfoLog(name, message);
        }

        public void LogInformation(String message)
        {
            if (logger == null)
                logger = LoggingFactory.GetInstance();
            logger.Logger.InfoLog(this._name, message);
        }

        public void LogInformation(String message, Exception ex)
        {
            if (logger == null)
                logger = LoggingFactory.GetInstance();
            logger.Logger.InfoLog(this._name, message + @" Exception Message: " + ex.Message);
        }

        public static void LogError(String name, String message)
        {
            if (logger == null)
                logger = LoggingFactory.GetInstance();
            logger.Logger.ErrorLog(name, message);
        }

        public void LogError(String message)
        {
            if (logger == null)
                logger = LoggingFactory.GetInstance();
            logger.Logger.ErrorLog(this._name, message);
        }

        public void LogError(String message, Exception ex)
        {
            if (logger == null)
                logger = LoggingFactory.GetInstance();
            logger.Logger.ErrorLog(this._name, message + @" Exception Message: " + ex.Message);
        }

        public static void LogError(String name, String message, Exception ex)
        {
            if (logger == null)
                logger = LoggingFactory.GetInstance();
            logger.Logger.ErrorLog(name, message + @" Exception Message: " + ex.Message);
        }
        #endregion "Logging"

        #region "Popup Messages"

        /// <summary>
        /// Does nothing for a null exception. Logging and the dialog are switched separately;
        /// isShowingException decides whether the exception text and stack trace follow the
        /// friendly message. Any failure while logging or showing is swallowed, so the method never
        /// throws.
        /// </summary>
        public void ShowException(Exception exception, string errorFriendlyMessage = "", string errorCaption = "", bool isLoggingError = true, bool isShowingMessageBox = true, bool isShowingException = true)
        {
            try
            {
                if (exception != null)
                {
                    if (isLoggingError)
                    {
                        // An empty friendly message is logged as "Exception: " followed by the
                        // exception message.
                        if (errorFriendlyMessage != String.Empty)
                        {
                            this.LogError(errorFriendlyMessage, exception);
                        }
                        else
                        {
                            this.LogError(@"Exception: ", exception);
                        }
                    }

                    if (isShowingMessageBox)
                    {
                        // The Office process's main window becomes the dialog owner so the box
                        // stays in front of Office; off Windows NT the owner is null.
                        IntPtr handle = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                        IWin32Window wrapper = Environment.OSVersion.Platform == PlatformID.Win32NT ? new WindowWrapper(handle) : null;
                        SetForegroundWindow(handle.ToInt32());

                        // An empty caption falls back to the localized ConfirmationTitle.
                        errorCaption = String.IsNullOrEmpty(errorCaption) ? BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.ConfirmationTitle : errorCaption;

                        if (isShowingException)
                        {
                            System.Windows.Forms.MessageBox.Show(wrapper, errorFriendlyMessage + "\n\n" + exception.Message + "\n\n" + exception.StackTrace, errorCaption, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show(wrapper, errorFriendlyMessage, errorCaption, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        }
                    }
                }
            }
            catch
            {
                //SEH -  Eat it
            }
        }

        /// <summary>
        /// An empty message returns OK without logging or showing anything. Logging goes through
        /// LoggingImpl rather than the shared logger. The icon is Stop when isErrorMessage is set
        /// and Information otherwise.
        /// </summary>
        public DialogResult ShowMessage(string message = "", string messageCaption = "", bool isLoggingMessage = true,
            bool isShowingMessageBox = true, bool isErrorMessage = false, MessageBoxButtons buttons = MessageBoxButtons.OK)
        {
            DialogResult dialogResult = DialogResult.OK;

            try
            {
                if (!String.IsNullOrEmpty(message))
                {
                    if (isLoggingMessage)
                    {
                        LoggingImpl.LogInformation(_name, message);
                    }
                    if (isShowingMessageBox)
                    {
                        IntPtr handle = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                        IWin32Window wrapper = Environment.OSVersion.Platform == PlatformID.Win32NT ? new WindowWrapper(handle) : null;
                        SetForegroundWindow(handle.ToInt32());

                        messageCaption = string.IsNullOrEmpty(messageCaption) ? BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.ConfirmationTitle : messageCaption;
                        // The user's choice is returned only from here; if the box is suppressed
                        // or showing it throws, the caller gets OK.
                        dialogResult = MessageBox.Show(wrapper, message, messageCaption, buttons, isErrorMessage ? MessageBoxIcon.Stop  : MessageBoxIcon.Information);
                    }
                }
            }
            catch
            {
                //SEH -  Eat it.
            }

            // Callers that ask Yes/No must therefore treat OK as "not Yes".
            return dialogResult;
        }

        #endregion

        protected virtual void EnableDocumentProtection() { }

        /// <summary>
        /// Yes records the start time, which opens the 5-second window of
        /// CheckOutProcessingInProgress, shows the app's please-wait display and asks the server to
        /// check out; the result arrives later through OnDocumentCheckedOut. No clears all
        /// pending-action flags, so nothing is replayed.
        /// </summary>
        public void PromptForCheckOut()
        {
            if (ShowMessage(this.GetLabelEx("MessageBoxCheckOutDocument"), this.GetLabelEx("CheckOut"), true, true, false, MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                this._docCheckOutStartedTime = DateTime.Now;
                try
                {
                    // A failing please-wait display is only logged, so the checkout request is
                    // still sent.
                    PleaseWaitOfficeApp();
                }
                catch (Exception ex)
                {
                    this.LogError("OfficeBaseClass.PromptForCheckOut caught an exception", ex);
                }
                TmServerIntegration.CheckOutDocument(null);
                return;
            }
            ResetDocCheckedOutFrom_Variables();
        }

        /// <summary>
        /// Logs the message at error level, then hands it to VersionMessageHandler.
        /// </summary>
        public static void ShowVersionMessage(string versionMsg)
        {
            LogError("OfficeBaseClass", versionMsg);
            new VersionMessageHandler().HandleVersionMsg(versionMsg);
        }

        /// <summary>
        /// Empty hook, attached as the Tick handler of TrackSavedFlagTimer.
        /// </summary>
        protected virtual void TrackSavedFlagTimer_Elapsed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Stops the edit watch so no further prompts fire, tags the timer with
        /// "PromptForCheckOut", then shows the checkout prompt synchronously on the UI context.
        /// CheckedOutAndDirtyCheck calls it too, so a refused button click also stops the watch.
        /// </summary>
        protected virtual void TrackSavedWentDirty()
        {
            if (TrackSavedFlagTimer != null)
            {
                TrackSavedFlagTimer.Stop();
                TrackSavedFlagTimer.Tag = "PromptForCheckOut";
            }
            TheWindowsFormsSynchronizationContext.Send(state =>
            {
                PromptForCheckOut();
            }, null);
        }

        public virtual void RestartTrackSavedFlagTimer_SaveAs()
        {
            // Requires TrackSavedFlagTimer to exist: it is created in OnServerInitComplete and set
            // to null by StopTimers and OnDocumentCheckedOut.
            TrackSavedFlagTimer.Start();
        }

        /// <summary>
        /// Forwards the bookmark to the server; without an integration the request is silently
        /// dropped.
        /// </summary>
        protected void AddIssue(string bookmark)
        {
            if (TmServerIntegration != null)
            {
                TmServerIntegration.AddIssue(bookmark);
            }
        }

        protected void AddNote(string bookmark)
        {
            if (TmServerIntegration != null)
            {
                TmServerIntegration.AddNote(bookmark);
            }
        }

        /// <summary>
        /// An empty guid shows the "no hyperlink selected" message and a guid containing
        /// "NotVisible" shows the "protected" message, both returning false. Otherwise a Yes/No box
        /// with No as default button decides; only Yes returns true, and any exception leaves the
        /// answer at No.
        /// </summary>
        public bool CanDeleteHyperlink(string linkGuid)
        {
            DialogResult dialogResult = DialogResult.No;
            try
            {
                if (String.IsNullOrEmpty(linkGuid))
                {
                    ShowMessage((GetLabelEx("MessageBoxNoHyperlinkIsSelected")), BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.ConfirmationTitle);
                    return false;
                }

                if (linkGuid.Contains(BriroVanLinkNotVisible))
                {
                    ShowMessage((GetLabelEx("MessageBoxHyperlinkIsProtected")), BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.ConfirmationTitle);
                    return false;
                }

                IntPtr handle = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                IWin32Window wrapper = Environment.OSVersion.Platform == PlatformID.Win32NT ? new WindowWrapper(handle) : null;
                SetForegroundWindow(handle.ToInt32());
                dialogResult = MessageBox.Show(wrapper, (GetLabelEx("MessageBoxHyperlinkIsSelected")), BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.ConfirmationTitle,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            }
            catch (Exception ex)
            {
                this.LogError("OfficeBaseClass.CanDeleteHyperlink caught an exception", ex);
            }
            return dialogResult == DialogResult.Yes;
        }

        #region imagecreation
        /// <summary>
        /// Returns the full path of a new PNG holding, left to right, an optional workflow icon, an
        /// object-type icon and the title rendered as text, or "" on failure. A link that is not
        /// visible gets the "partialLink" icon, no workflow icon and no debug log line.
        /// </summary>
        public static string CreateHyperlinkImage(TmObjectType objType, string workflowIcon, string title, string appExt, string linkGuid, bool isVisible)
        {
            string path = "";

            try
            {

                if (isVisible) { LogDebug("OfficeBaseClass.CreateHyperlinkImage", "OfficeBaseClass.CreateHyperlinkImage objectType = " + objType.ToString() + " title = " + title + " appExt = " + appExt); }
                System.Drawing.Image final = null;
                // The workflow icon is drawn only for a visible link with a non-blank icon name.
                System.Drawing.Image wfImage = String.IsNullOrWhiteSpace(workflowIcon) || !isVisible ? null : GetImage(workflowIcon);
                System.Drawing.Image mainImage = null;


                if (isVisible)
                {
                    // based on TmObjectType, draw a particular icon stitched onto another bitmap.
                    switch (objType)
                    {
                        case TmObjectType.NGObjective:
                            mainImage = GetImage("objective");
                            break;
                        case TmObjectType.NGRisk:
                            mainImage = GetImage("risk");
                            break;
                        case TmObjectType.NGControl:
                            mainImage = GetImage("control");
                            break;
                        case TmObjectType.Procedure:
                            mainImage = GetImage("procedure");
                            break;
                        case TmObjectType.Issue:
                            mainImage = GetImage("issue");
                            break;
                        case TmObjectType.Recommendation:
                            mainImage = GetImage("recommendation");
                            break;
                        case TmObjectType.NGWorkpaper:
                            // For a workpaper the document extension picks the icon, so "docx"
                            // gives "word16x16"; when that resource yields null, the generic
                            // "WorkPaper" image is used instead.
                            if (!String.IsNullOrEmpty(appExt)) mainImage = GetImage(GetImageFilenameFromAppExt(appExt));
                            if (mainImage == null) mainImage = GetImage("WorkPaper");
                            break;
                        case TmObjectType.NGCoachingNote:
                        case TmObjectType.CoachingNote:
                            mainImage = GetImage("coachingNote");
                            break;
                        case TmObjectType.NGStrategicRisk:
                            mainImage = GetImage("strategicRisk");
                            break;

                        default:
                            // Object types not listed above get the "blank" image.
                            mainImage = GetImage("blank");
                            break;
                    }
                }
                else
                {
                    mainImage = GetImage("partialLink");
                }

                // The title is rendered in 11-point Arial, dark blue on white.
                System.Drawing.Image titleImage = ConvertStringToBitmap(title);

                if (wfImage != null)
                {
                    // With three parts, the two icons are stitched first and that result is
                    // stitched with the title. If a stitch gets a null part it yields null, so
                    // final stays null, Save throws, and the catch returns "".
                    System.Drawing.Image iconsImage = null;         // temp bitmap. We want to cancatenate three images, so we store the result of wfImage + mainImage here, then stitch the result with the title image.
                    StitchImagesTogether(wfImage, mainImage, out iconsImage);
                    StitchImagesTogether(iconsImage, titleImage, out final);
                }
                else
                {
                    StitchImagesTogether(mainImage, titleImage, out final);
                }

                // An empty temp path from GetEWPTempPath leaves only the file name, which Save
                // then resolves against the current directory.
                path = GetEWPTempPath();

                Guid guid = Guid.NewGuid();
                // Format "N" gives 32 hexadecimal digits without hyphens, so each image gets its
                // own file name.
                string output = guid.ToString("N");
                output += ".png";

                path = Path.Combine(path, output);

                final.Save(path, ImageFormat.Png);
            }
            catch (Exception ex)
            {
                LogError("OfficeBaseClass.CreateHyperlinkImage", "OfficeBaseClass.CreateHyperlinkImage caught an exception: ", ex);
                path = "";
            }

            return path;
        }

        protected static bool GetLinkToScroll(string path, out string linkGuid)
        {
            linkGuid = String.Empty;
            // Delegates to the integration's static lookup of a pending link for the path;
            // linkGuid is reset first so it is empty if that call fails before assigning.
            return BriroVanIntegration.GetLinkToScroll(path, out linkGuid);
        }

        /// <summary>
        /// Same idea as CreateHyperlinkImage, but it joins a state icon and a title only. An empty
        /// title is replaced with "BriroVan_Hyperlink", so the text image always has content.
        /// Returns "" on failure.
        /// </summary>
        public string CreateTempWorkflowImage(string title, string stateImageResName, string linkGuid)
        {
            string path = "";

            try
            {
                System.Drawing.Image final = null;
                // A missing state image makes GetImage return null, the stitch then returns null,
                // Save throws and the caught failure returns "".
                System.Drawing.Image stateImage = GetImage(stateImageResName);

                if (String.IsNullOrEmpty(title))
                {
                    title = "BriroVan_Hyperlink";
                }

                System.Drawing.Image titleImage = ConvertStringToBitmap(title);
                StitchImagesTogether(stateImage, titleImage, out final);

                path = GetEWPTempPath();

                Guid guid = Guid.NewGuid();
                string output = guid.ToString("N");
                output += ".png";

                path = Path.Combine(path, output);

                final.Save(path, ImageFormat.Png);
            }
            catch (Exception ex)
            {
                this.LogError("OfficeBaseClass.CreateHyperlinkImage caught an exception: ", ex);
                path = "";
            }

            return path;
        }

        /// <summary>
        /// Asks the server to paste a link at the new bookmark; errors are logged, not thrown, so a
        /// button click never surfaces an exception.
        /// </summary>
        protected void SendPasteLinkBtnToServer(string newBkmrkID)
        {
            this.LogDebug("OfficeBaseClass.SendPasteLinkBtnToServer Begin");
            try
            {
                TmServerIntegration.Paste(newBkmrkID);
            }
            catch (Exception exception)
            {
                this.LogError("OfficeBaseClass.SendPasteLinkBtnToServer caught exception", exception);
            }
            this.LogDebug("OfficeBaseClass.SendPasteLinkBtnToServer End");
        }

        protected void SendCopyLinkBtnToServer(string newBkmrkID)
        {
            this.LogDebug("OfficeBaseClass.SendCopyLinkBtnToServer Begin");
            try
            {
                TmServerIntegration.Copy(newBkmrkID);
            }
            catch (Exception exception)
            {
                this.LogError("OfficeBaseClass.SendCopyLinkBtnToServer caught exception", exception);
            }
            this.LogDebug("OfficeBaseClass.SendCopyLinkBtnToServer End");
        }

        /// <summary>
        /// No integration means the delete request is silently dropped.
        /// </summary>
        protected void SendDeleteHyperlinkBtnToServer(string linkGuid)
        {
            if (TmServerIntegration != null)
            {
                TmServerIntegration.DeleteLink(linkGuid);
            }
        }

        public virtual bool DropHyperlinkObject(TmObjectType objectType, string workflowIcon, string label, string location, string linkGuid, string documentExt,
            bool isVisible = true, bool updatingExistingLink = false, string tooltip = "")
        {
            // Base does not place anything and reports false.
            return false;
        }

        /// <summary>
        /// Maps the link data onto the long overload: TemporaryBookmarkId becomes the location and
        /// Bookmark the link guid, always as a new link with an empty tooltip. An exception from an
        /// override is logged and reported as false.
        /// </summary>
        public virtual bool DropHyperlinkObject(HyperlinkData linkData)
        {
            bool result = false;
            try
            {
                result = DropHyperlinkObject(linkData.TargetObjectType, linkData.WorkflowStateIcon, linkData.Label, linkData.TemporaryBookmarkId,
                    linkData.Bookmark, linkData.DocumentExt, linkData.IsVisible, false, "");
            }
            catch (Exception exception)
            {
                this.LogError("OfficeBaseClass.DropHyperlinkObject - caught an exception: ", exception);
            }
            return result;
        }

        /// <summary>
        /// Deletes every custom property whose name is "brirovanguid" in any letter case.
        /// </summary>
        public void RemoveAmBriroVanGuidProperty(Microsoft.Office.Core.DocumentProperties properties)
        {
            try
            {
                // Any exception ends the whole loop, so later properties are not checked after a
                // failure.
                foreach (Microsoft.Office.Core.DocumentProperty p in properties)
                {
                    // The null-conditional keeps a property with a null name from throwing; such a
                    // property is skipped.
                    if (p != null && p.Name?.ToLower() == "brirovanguid")
                    {
                        p.Delete();
                    }
                }
            }
            catch (Exception exception)
            {
                this.LogError("OfficeBaseClass.RemoveAmCustomProperty - caught an exception: ", exception);
            }
        }

        /// <summary>
        /// Called from OnServerInitComplete; empty here.
        /// </summary>
        public virtual void UpdateHyperlinkLabels() { }

        /// <summary>
        /// Maps Word or Excel to the Office registry version, e.g. a CurVer value of
        /// "Word.Application.16" loses the 18-character prefix to give "16" and becomes "16.0". A
        /// missing key yields "". On an exception the string is returned as far as it got, for
        /// example the raw CurVer value when Substring fails.
        /// </summary>
        internal static string GetCurrentVersion(bool isWord)
        {
            string curVerStr = "";
            string keyCurVer = "";

            try
            {
                string progIdPrefix = "";
                if (isWord)
                {
                    progIdPrefix = "Word.Application.";
                    keyCurVer = @"HKEY_CLASSES_ROOT\Word.Application\CurVer";
                }
                else
                {
                    progIdPrefix = "Excel.Application.";
                    keyCurVer = @"HKEY_CLASSES_ROOT\Excel.Application\CurVer";
                }

                Object curVer = curVerStr;
                // Registry.GetValue returns null when the key does not exist and the supplied
                // default when only the value is missing; the cast to String turns null into an
                // empty result.
                curVer = Registry.GetValue(keyCurVer, "", curVer);
                curVerStr = (String)curVer;

                if (String.IsNullOrEmpty(curVerStr)) return String.Empty;

                curVerStr = curVerStr.Substring(progIdPrefix.Length, (curVerStr.Length - progIdPrefix.Length)); // subtract the first chars, get the major version ie 15
                curVerStr += ".0"; // the Office registry key uses the form 15.0
            }
            catch (Exception ex)
            {
                string messageStr = "Caught Exception in GetCurrentVersion, keyCurVer = " + keyCurVer + " curVerStr = " + curVerStr;
                LogInformation("OfficeBaseClass.GetCurrentVersion", messageStr + " " + ex.Message);
            }

            return curVerStr;
        }

        /// <summary>
        /// Only an empty version string is a certain false. With a version such as "16.0" it reads
        /// HKCU Software\Microsoft\Office\16.0\Common\Security DisableHyperlinkWarning: a missing
        /// value or key, or 0, gives false, any other number true. If the Common key is missing, or
        /// reading throws (e.g. a value that is not an int), the method returns true.
        /// </summary>
        internal static bool GetDisableHyperlinkWarning(string curVerStr)
        {
            if (String.IsNullOrEmpty(curVerStr))
            {
                // empty means we cannot find the registry entry for the Office version.
                return false;
            }

            string key = "";
            try
            {
                key = @"HKEY_CURRENT_USER\Software\Microsoft\Office\" + curVerStr + @"\Common";
                Object commonKey = "default";
                // Null here means the Common key does not exist; an existing key without a default
                // value returns the "default" placeholder instead.
                commonKey = Registry.GetValue(key, "", commonKey);

                if (commonKey != null)
                {
                    key += @"\Security";
                    Object hyperlinkWarnRegIsEnabled = 0;
                    hyperlinkWarnRegIsEnabled = Registry.GetValue(key, "DisableHyperlinkWarning", hyperlinkWarnRegIsEnabled);
                    // A missing value returns the 0 default and a missing Security key returns
                    // null; both mean the warning is not disabled.
                    if (hyperlinkWarnRegIsEnabled == null || (int)hyperlinkWarnRegIsEnabled == 0) return false;
                }
            }
            catch (Exception ex)
            {
                string messageStr = "caught exception, keyName " + key + " " + ex.Message;
                LogInformation("OfficeBaseClass.GetDisableHyperlinkWarning", messageStr);
            }

            return true;
        }

        /// <summary>
        /// Excel variant; any exception gives false.
        /// </summary>
        public static bool GetDisableHyperlinkWarningExcel()
        {
            bool warningDisabled = false;

            try
            {
                string curVerStr = GetCurrentVersion(false);
                warningDisabled = GetDisableHyperlinkWarning(curVerStr);
            }
            catch (Exception ex)
            {
                LogDebug("OfficeBaseClass.GetDisableHyperlinkWarningExcel", "caught exception " + ex.Message);
            }

            return warningDisabled;
        }

        /// <summary>
        /// Word variant of the same lookup; any exception gives false.
        /// </summary>
        public static bool GetDisableHyperlinkWarningWord()
        {
            bool warningDisabled = false;

            try
            {
                string curVerStr = GetCurrentVersion(true);
                warningDisabled = GetDisableHyperlinkWarning(curVerStr);
            }
            catch (Exception ex)
            {
                LogDebug("OfficeBaseClass.GetDisableHyperlinkWarningWord", "caught exception " + ex.Message);
            }

            return warningDisabled;
        }

        /// <summary>
        /// Returns Path.GetTempPath only when it is non-empty and the directory exists; otherwise
        /// logs the reason and returns "", and an exception is also reported as "".
        /// </summary>
        internal static string GetEWPTempPath()
        {
            LogDebug("OfficeBaseClass.GetEWPTempPath", "Begin");

            string path = String.Empty;
            try
            {
                string defaultPath = Path.GetTempPath();

                if (String.IsNullOrEmpty(defaultPath) || !Directory.Exists(defaultPath))
                {
                    string errorMessage = String.Empty;
                    if (String.IsNullOrEmpty(defaultPath))
                    {
                        errorMessage = "DefaultTempPath is Null or Empty ";
                    }
                    else if (!Directory.Exists(defaultPath))
                    {
                        errorMessage = "DefautlTempPath Directory does not exist";
                    }
                    LogError("OfficeBaseClass.GetEWPTempPath", "Path.GetTempPath returned " + errorMessage);
                }
                else
                {
                    path = defaultPath;
                }

            }
            catch (Exception ex)
            {
                LogInformation("OfficeBaseClass.GetEWPTempPath", "caught exception " + ex.Message);
            }

            LogDebug("OfficeBaseClass.GetEWPTempPath", "End, returning " + path);
            return path;
        }

        #endregion imagecreation

        #region clickhandlers
        /// <summary>
        /// False means the caller must not go on: either a checkout started under 5 seconds ago is
        /// still pending, or the document needs a checkout first and the prompt has been shown.
        /// True means the user holds the checkout, or check in/out is not in use.
        /// </summary>
        public virtual bool OnAddIssueBtn()
        {
            if (CheckOutProcessingInProgress()) return false;
            if (!CheckedOutAndDirtyCheck(ref _docCheckoutFromAddIssue))
            {
                return false;
            }
            return true;
        }

        public virtual bool OnAddNoteBtn()
        {
            if (CheckOutProcessingInProgress()) return false;
            if (!CheckedOutAndDirtyCheck(ref _docCheckoutFromAddNote))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Empty hooks for a derived class.
        /// </summary>
        public virtual void OnAddWorkPaperBtn() { }
        public virtual void OnCancelBtn() { }
        /// <summary>
        /// Same gate as OnAddIssueBtn, recorded under the copy-link flag.
        /// </summary>
        public virtual bool OnCopyForHyperlinkBtn()
        {
            if (CheckOutProcessingInProgress()) return false;
            if (!CheckedOutAndDirtyCheck(ref _docCheckoutFromCopyLink))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs before every editing action. When checkout buttons are shown and this user does not
        /// hold the checkout, it sets the caller's flag, which records the action to replay once the
        /// checkout completes, prompts for checkout and returns false. The flag is set before the
        /// prompt, so a No, which clears every flag, leaves nothing to replay.
        /// </summary>
        bool CheckedOutAndDirtyCheck(ref bool docCheckoutFrom)
        {
            // if we do not have the document checkedout, don't do the Issue.

            if (!IHaveDocCheckedOut && CheckInOutBtnsVisible)
            {
                // Set before the prompt so a Yes can replay this action in OnDocumentCheckedOut.
                docCheckoutFrom = true;
                TrackSavedWentDirty();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Records the start time, then asks the server to check out; the please-wait display is
        /// hidden only when that request returns true. No pending-action flag is set, so
        /// CheckOutProcessingInProgress does not block other actions meanwhile.
        /// </summary>
        public void CheckOutDocument(String path = null)
        {
            if (TmServerIntegration != null)
            {
                this._docCheckOutStartedTime = DateTime.Now;
                if (TmServerIntegration.CheckOutDocument(path))
                {
                    CancelPleaseWait();
                }
            }
        }
        /// <summary>
        /// Without an integration nothing is sent and false is returned.
        /// </summary>
        public bool CheckInDocument(String path = null)
        {
            if (TmServerIntegration != null)
            {
                return TmServerIntegration.CheckInDocument(path);
            }
            return false;
        }
        public virtual void OnCreateBookmarkInEWP() { }
        public virtual void OnCheckIn() { }
        public virtual void OnShowHideLinksBtn(bool hideLinks) { }
        public virtual void OnCheckOut() { }
        public virtual void PleaseWaitOfficeApp() { }
        /// <summary>
        /// Base hooks report success without doing anything; OnServerInitComplete calls the
        /// parameterless one.
        /// </summary>
        public virtual bool OnJumpToItemInDocument(String linkGuid) { return true; }
        public virtual bool OnJumpToItemInDocument() { return true; }

        public virtual void OnLinkToArcOrBookmarkBtn() { }
        /// <summary>
        /// Same gate as OnAddIssueBtn, recorded under the paste-link flag.
        /// </summary>
        public virtual bool OnPasteHyperlinkBtn()
        {
            if (CheckOutProcessingInProgress()) return false;
            if (!CheckedOutAndDirtyCheck(ref _docCheckoutFromPasteLink))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Server event for a link created elsewhere: an empty bookmark returns false; otherwise
        /// the link is forced visible and placed. True is returned even if placing failed or threw.
        /// </summary>
        public bool OnCreateLinkInDocument(HyperlinkData linkData)
        {
            this.LogDebug("OfficeBaseClass.OnCreateLinkInDocument Begin");
            try
            {
                if (String.IsNullOrEmpty(linkData.Bookmark))
                {
                    return false;
                }
                linkData.IsVisible = true;
                this.DropHyperlinkObject(linkData);
            }
            catch (Exception exception)
            {
                this.LogError("OfficeBaseClass.OnCreateLinkInDocument caught exception", exception);
            }
            this.LogDebug("OfficeBaseClass.OnCreateLinkInDocument End");
            return true;
        }
        /// <summary>
        /// The steps run in order: a selected link, a link that is not protected, no checkout
        /// already pending, a held checkout, then the user's confirmation before the server is
        /// asked to delete. Checking protection first means a protected link never triggers a
        /// checkout prompt. False is returned only for refusals before the confirmation; a No at
        /// the confirmation still returns true.
        /// </summary>
        public bool OnDeleteHyperlink()
        {
            try
            {
                this.LogDebug("OfficeBaseClass.OnDeleteHyperlink Begin");
                String link = this.IsHyperlinkSelected();
                // The base IsHyperlinkSelected returns "", so without an override this always ends
                // here with false.
                if (String.IsNullOrWhiteSpace(link)) return false;
                if (this.DoesSelectedHyperlinkContainNotVisible())
                {
                    this.ShowMessage((this.GetLabelEx("MessageBoxHyperlinkIsProtected")), BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.BriroVan);
                    return false;
                }
                if (CheckOutProcessingInProgress()) return false;
                if (!CheckedOutAndDirtyCheck(ref _docCheckoutFromDeleteLink))
                {
                    return false;
                }
                if (CanDeleteHyperlink(link))
                    SendDeleteHyperlinkBtnToServer(link);
            }
            catch (Exception exception)
            {
                this.LogError("OfficeBaseClass.OnDeleteHyperlink caught exception", exception);
            }
            this.LogDebug("OfficeBaseClass.OnDeleteHyperlink End");
            return true;
        }
        /// <summary>
        /// Server-initiated removal: an empty guid returns false, otherwise the link is removed and
        /// true is returned whatever OnRemoveHyperlink reports.
        /// </summary>
        public bool OnDeleteLinkInDocument(string bookmarkGuid)
        {

            this.LogDebug("OfficeBaseClass.OnDeleteLinkInDocument Begin");
            try
            {
                if (String.IsNullOrEmpty(bookmarkGuid))
                {
                    return false;
                }
                OnRemoveHyperlink(bookmarkGuid);
            }
            catch (Exception exception)
            {
                this.LogError("OfficeBaseClass.OnDeleteLinkInDocument caught exception", exception);
            }
            this.LogDebug("OfficeBaseClass.OnDeleteLinkInDocument End");
            return true;
        }
        /// <summary>
        /// Shows the localized text without exception details, as isShowingException is false;
        /// since ShowException swallows its own errors, false is returned only if building the
        /// label throws.
        /// </summary>
        public bool OnClientNotResponding()
        {
            this.LogDebug("OfficeBaseClass.OnClientNotResponding Begin");
            try
            {
                this.ShowException(new Exception("Cannot communicate with the server"),
                    this.GetLabelEx("ClientNotResponding"), "", true, true, false);
            }
            catch (Exception exception)
            {
                this.LogError("OfficeBaseClass.OnClientNotResponding caught an exception.", exception);
                return false;
            }
            this.LogDebug("OfficeBaseClass.OnClientNotResponding End");
            return true;
        }
        /// <summary>
        /// Same pattern for an empty clipboard: localized text only, no exception details.
        /// </summary>
        public bool OnClipboardEmpty()
        {
            this.LogDebug("OfficeBaseClass.OnClipboardEmpty Begin");
            try
            {
                this.ShowException(new Exception("Clipboard Empty"),
                    this.GetLabelEx("ClipboardEmpty"), "", true, true, false);
            }
            catch (Exception exception)
            {
                this.LogError("OfficeBaseClass.OnClipboardEmpty caught an exception.", exception);
                return false;
            }
            this.LogDebug("OfficeBaseClass.OnClipboardEmpty End");
            return true;
        }
        /// <summary>
        /// Base hook; returns false because nothing was removed.
        /// </summary>
        public virtual bool OnRemoveHyperlink(string linkGuid) { return false; }
        public virtual bool OnUpdatedBookmarkInDocument(string bookmark) { return true; }

        /// <summary>
        /// The invalidation lets GetVisible swap the check-in and check-out buttons from the new
        /// IHaveDocCheckedOut state.
        /// </summary>
        public virtual void OnDocumentCheckedIn()
        {
            if (Ribbon != null)
                Ribbon.Invalidate();
        }
        /// <summary>
        /// The message text is the resource named after the enum member. Only the document-modified
        /// concurrency code is formatted, placing errorMsg into the resource's placeholder. An
        /// Error level shows the Stop icon; a missing resource gives a null text, and ShowMessage
        /// then shows nothing.
        /// </summary>
        public virtual void OnServerMessage(ServerMessageCode messageCode, ServerMessageLevel msgLevel, string errorMsg = "")
        {
            // break out messageCode 1 Concurrency due to the errorMsg filling out a place holder
            var message = GetLabelEx(messageCode);
            if (messageCode == ServerMessageCode.ConcurrencyErrorDocumentHasBeenModified && !String.IsNullOrWhiteSpace(errorMsg))
            {
                message = String.Format(message, errorMsg);
            }
            ShowMessage(message, "", true, true, msgLevel == ServerMessageLevel.Error, MessageBoxButtons.OK);
        }
        /// <summary>
        /// Handles the server's checkout answer. A failure shows the server's message. A success
        /// replays only the first pending action in the order issue, note, paste, copy, delete;
        /// each flag is cleared before its replay so CheckOutProcessingInProgress does not block
        /// it, and IHaveDocCheckedOut now lets the gate pass.
        /// </summary>
        public virtual void OnDocumentCheckedOut(bool docWasCheckedOut, string failureMessage)
        {
            try
            {
                this.LogDebug("OfficeBaseClass.OnDocumentCheckedOut Begin");
                PleaseWait.HideWindow();
                if (!docWasCheckedOut)
                {
                    ShowMessage(failureMessage, "", true, true, true, MessageBoxButtons.OK);
                }
                else if (_docCheckoutFromAddIssue)
                {
                    _docCheckoutFromAddIssue = false;
                    OnAddIssueBtn();
                }
                else if (_docCheckoutFromAddNote)
                {
                    _docCheckoutFromAddNote = false;
                    OnAddNoteBtn();
                }
                else if (_docCheckoutFromPasteLink)
                {
                    _docCheckoutFromPasteLink = false;
                    OnPasteHyperlinkBtn();
                }
                else if (_docCheckoutFromCopyLink)
                {
                    _docCheckoutFromCopyLink = false;
                    OnCopyForHyperlinkBtn();
                }
                else if (_docCheckoutFromDeleteLink)
                {
                    _docCheckoutFromDeleteLink = false;
                    OnDeleteHyperlink();
                }

                // Runs for success and failure alike, so at most one action is ever replayed and a
                // failed checkout leaves nothing pending.
                ResetDocCheckedOutFrom_Variables();

                // The edit watch is stopped and released in both cases; it comes back only when
                // OnServerInitComplete creates it again.
                if (TrackSavedFlagTimer != null)
                {
                    TrackSavedFlagTimer.Stop();
                    TrackSavedFlagTimer = null;
                }
                if (Ribbon != null) { Ribbon.Invalidate(); }
            }
            catch (Exception ex)
            {
                this.LogError("OfficeBaseClass.OnDocumentCheckedOut caught an exception: ", ex);
            }
        }

        void ResetDocCheckedOutFrom_Variables()
        {
            _docCheckoutFromAddIssue = false;
            _docCheckoutFromAddNote = false;
            _docCheckoutFromCopyLink = false;
            _docCheckoutFromDeleteLink = false;
            _docCheckoutFromPasteLink = false;
        }

        /// <summary>
        /// True only while some action flag is set and under 5 seconds have passed since
        /// _docCheckOutStartedTime. With the start at 10:00:00, a click at 10:00:03 is ignored,
        /// while one at 10:00:06 passes and goes through the checkout gate again.
        /// </summary>
        bool CheckOutProcessingInProgress()
        {
            var currTime = DateTime.Now.Ticks;
            long ticksSinceCheckOut = currTime - this._docCheckOutStartedTime.Ticks;
            TimeSpan secondsElapsedSinceLastCheckOut = new TimeSpan(ticksSinceCheckOut);

            if (_docCheckoutFromAddIssue || _docCheckoutFromAddNote || _docCheckoutFromCopyLink || _docCheckoutFromDeleteLink || _docCheckoutFromPasteLink)
            {
                if (secondsElapsedSinceLastCheckOut.TotalSeconds < 5)
                {
                    // a checkout is already in progress, just ignore the current request.
                    return true;
                }
            }

            return false;
        }

        public virtual void OnViewNoteBtn() { }
        /// <summary>
        /// Handles the server's save acknowledgement: clears the pending-ack flag and, when a
        /// check-in was queued behind the save, marks it performed, hides the please-wait display,
        /// checks in and clears the queue.
        /// </summary>
        public virtual void OnSaveComplete()
        {
            this.LogDebug(String.Format("OnSaveComplete IsSaveAckPending {0} CheckInAfterSave {1}", IsSaveAckPending, CheckInAfterSave));

            if (IsSaveAckPending)
            {
                IsSaveAckPending = false;
            }
            if (CheckInAfterSave)
            {
                _checkInAlreadyPerformed = true;
                PleaseWait.HideWindow();
                TmServerIntegration.CheckInDocument();
                CheckInAfterSave = false;
            }
        }
        #endregion clickhandlers

        /// <summary>
        /// Returns the value text of the first property whose name matches exactly, including
        /// letter case, or null when there is none. A property whose Value is null throws on
        /// ToString, which the catch also turns into null.
        /// </summary>
        public String ReadDocumentProperty(String propertyName, Microsoft.Office.Core.DocumentProperties properties)
        {
            try
            {

                // Loop thru the collection, showing the document properties.
                foreach (Microsoft.Office.Core.DocumentProperty p in properties)
                {
                    if (p.Name == propertyName)
                    {
                        return p.Value.ToString();
                    }
                }
                // Set the return to nil if there isn't a match.
                return null;
            }
            catch (Exception exception)
            {
                this.LogError("OfficeBaseClass.ReadDocumentProperty caught exception", exception);
                return null;
            }
        }

        #region Event Registration
        /// <summary>
        /// Detaches the same fourteen handlers RegisterServerCommunications attached, then shuts
        /// the integration down; the field keeps referring to the shut-down object. Without an
        /// integration nothing happens.
        /// </summary>
        public void RemoveCallbackEvents()
        {
            try
            {
                this.LogDebug("OfficeBaseClass.RemoveCallbackEvents Begin");
                if (TmServerIntegration != null)
                {
                    TmServerIntegration.CreateLinkEvent -= OnCreateLinkInDocument;
                    TmServerIntegration.DeleteLinkEvent -= OnDeleteLinkInDocument;
                    TmServerIntegration.ClientNotRespondingEvent -= OnClientNotResponding;
                    TmServerIntegration.ClipboardEmptyEvent -= OnClipboardEmpty;
                    TmServerIntegration.IsApplicationBlockedEvent -= IsBlocked;
                    TmServerIntegration.NavigateToLinkInWpEvent -= OnJumpToItemInDocument;
                    TmServerIntegration.DocumentCheckedInEvent -= OnDocumentCheckedIn;
                    TmServerIntegration.CheckedOutDocumentEvent -= OnDocumentCheckedOut;
                    TmServerIntegration.SetBrowserFocusReceivedEvent -= OnSetBrowserFocus;
                    TmServerIntegration.SetAddinFocusReceivedEvent -= OnSetAddinFocus;
                    TmServerIntegration.InitializeComplete -= OnServerInitComplete;
                    TmServerIntegration.ServerMessageEvent -= OnServerMessage;
                    TmServerIntegration.SaveCompleteEvent -= OnSaveComplete;
                    TmServerIntegration.MessagingConnectStatus -= OnMessagingConnectStatus;

                    TmServerIntegration.Shutdown();

                    this.LogDebug("OfficeBaseClass.RemoveCallbackEvents End");
                }
            }
            catch (Exception exception)
            {
                this.LogError("OfficeBaseClass.RemoveCallbackEvent caught an exception: ", exception);
            }
        }

        /// <summary>
        /// Only records that the server reported browser focus.
        /// </summary>
        void OnSetBrowserFocus()
        {
            setBrowserFocusReceived = true;
        }

        /// <summary>
        /// Empty hook for SetAddinFocusReceivedEvent.
        /// </summary>
        virtual protected void OnSetAddinFocus() { }

        #endregion

        #region Dynamic Custom Property Management
        /// <summary>
        /// Deletes only the first custom property named "brirovanupgradefile" (in any letter case)
        /// whose value is true, and reports whether it found one. A property that throws while
        /// being read is logged and skipped.
        /// </summary>
        public static bool RemoveTmUpgradeFileProperty(Microsoft.Office.Core.DocumentProperties customProperties)
        {
            bool found = false;
            foreach (Microsoft.Office.Core.DocumentProperty p in customProperties)
            {
                try
                {
                    // The letter case of the name is ignored; a property that has the name but a
                    // false value is left in place and the search goes on.
                    if (p.Name.ToLower() == "brirovanupgradefile" && p.Value == true)
                    {
                        p.Delete();
                        found = true;
                        break;
                    }

                }
                catch (Exception ex)
                {
                    LogError("OfficeBaseClass.IsTmUpgradeFileProperty", "caught exception " + ex.Message);
                }
            }
            return found;
        }

        /// <summary>
        /// Replaces a property by deleting it and adding it again with the given type and value,
        /// unlinked to content. The existence check uses ReadDocumentProperty, so it matches the
        /// name's exact letter case; any failure is logged and the property may then be missing.
        /// </summary>
        public void SetDocumentProperties(Microsoft.Office.Core.DocumentProperties properties, String name, Object value, Microsoft.Office.Core.MsoDocProperties dataType)
        {
            try
            {
                // Because we are deleting and re-creating properties, we should 
                // always verify the property exists
                if (ReadDocumentProperty(name, properties) != null)
                    properties[name].Delete();

                properties.Add(name, false, dataType, value, System.Type.Missing);
            }
            catch (Exception exception)
            {
                this.LogError("OfficeBaseClass.SetDocumentProperties caught exception", exception);
            }
        }

        #endregion

        #region Muffle Excel Warnings

        // Writes the DisableHyperlinkWarning registry value for the installed
        // Excel or Word version.
        public static void SetExcelHyperlinkWarnRegistry(bool enable)
        {
            LogDebug("OfficeBaseClass.SetExcelHyperlinkWarnRegistry", "Begin");

            try
            {
                // Passing false selects the Excel registry version; an empty version makes
                // UpdateHyperlinkWarnRegistry write nothing.
                string curVerStr = GetCurrentVersion(false);
                UpdateHyperlinkWarnRegistry(curVerStr, enable);
            }
            catch (Exception ex)
            {
                LogError("OfficeBaseClass.SetExcelHyperlinkWarnRegistry", "caught exception " + ex.Message);
            }
            LogDebug("OfficeBaseClass.SetExcelHyperlinkWarnRegistry", "End");
        }

        /// <summary>
        /// Word counterpart of SetExcelHyperlinkWarnRegistry.
        /// </summary>
        public static void SetWordHyperlinkWarnRegistry(bool enable)
        {
            LogDebug("OfficeBaseClass.SetWordHyperlinkWarnRegistry", "Begin");

            try
            {
                string curVerStr = GetCurrentVersion(true);
                UpdateHyperlinkWarnRegistry(curVerStr, enable);
            }
            catch (Exception ex)
            {
                LogError("OfficeBaseClass.SetWordHyperlinkWarnRegistry", "caught exception " + ex.Message);
            }
            LogDebug("OfficeBaseClass.SetWordHyperlinkWarnRegistry", "End");
        }

        /// <summary>
        /// Writes DisableHyperlinkWarning under Office\&lt;version&gt;\Common\Security only when
        /// the Common key already exists; SetValue creates the Security key if needed and stores
        /// the int as a DWORD. Writing 1 makes GetDisableHyperlinkWarning return true afterwards.
        /// </summary>
        internal static void UpdateHyperlinkWarnRegistry(string curVerStr, bool enable)
        {
            LogDebug("OfficeBaseClass.UpdateHyperlinkWarnRegistry", "Begin");
            if (String.IsNullOrEmpty(curVerStr))
            {
                // This early return also skips the closing debug log line.
                return;
            }

            string key = "";
            try
            {
                key = @"HKEY_CURRENT_USER\Software\Microsoft\Office\" + curVerStr + @"\Common";
                Object commonKey = "default";
                commonKey = Registry.GetValue(key, "", commonKey);

                if (commonKey != null)
                {
                    key += @"\Security";
                    Registry.SetValue(key, "DisableHyperlinkWarning", enable ? 1 : 0);
                }
            }
            catch (Exception ex)
            {
                string messageStr = "caught exception, keyName " + key + " " + ex.Message;
                LogInformation("OfficeBaseClass.UpdateHyperlinkWarnRegistry", messageStr);
            }
            LogDebug("OfficeBaseClass.UpdateHyperlinkWarnRegistry", "End");
        }
        #endregion Muffle Excel Warnings

        #region constructors etc
        /// <summary>
        /// The property setter invalidates the whole ribbon only when the value changes; the tab is
        /// then invalidated again regardless, so a repeated call still refreshes it.
        /// </summary>
        public void BriroVanRibbonShow()
        {
            this.LogDebug("OfficeBaseClass.BriroVanRibbonShow Begin");
            try
            {
                this.BriroVanRibbonVisible = true;
                // invalidate ribbon so turns visible
                if (Ribbon != null) Ribbon.InvalidateControl("TabBriroVan");
            }
            catch (Exception exception)
            {
                this.LogError("OfficeBaseClass.BriroVanRibbonShow caught exception", exception);
            }
            this.LogDebug("OfficeBaseClass.BriroVanRibbonShow End");
        }
        #endregion
        /// <summary>
        /// Static so it can be called without a document; a failure is logged as information.
        /// </summary>
        public static void CancelPleaseWait()
        {
            LogDebug("OfficeBaseClass.CancelPleaseWait", "Begin");
            try
            {
                PleaseWait.HideWindow();
            }
            catch (Exception ex)
            {
                LogInformation("OfficeBaseClass.CancelPleaseWait", "caught exception, " + ex.Message);
            }
            LogDebug("OfficeBaseClass.CancelPleaseWait", "End");
        }

        public void SendHeartbeatToServer()
        {
            try
            {
                // The null-conditional makes this a no-op before the integration exists.
                TmServerIntegration?.SendServerHeartbeat();
            }
            catch(Exception ex)
            {
                LogError("OfficeBaseClass.SendHeartbeatToServer caught an exception", ex);
            }
        }

        // called by word,excel,ppt to show message about having to check out a workpaper before saving.
        public void ShowCheckoutBeforeSaveMessage()
        {
            // The resource text is a format string whose placeholder receives this document's
            // name.
            ShowMessage(String.Format(this.GetLabelEx("WorkpaperCheckoutBeforeSave"), Name), this.GetLabelEx("ConfirmationTitle"), true, true, false, MessageBoxButtons.OK);
        }

        /// <summary>
        /// The add-ins' part before Office saves a workpaper; true when the save must not go ahead: a
        /// workpaper that is not checked out to this user is not saved to the server. A save-as goes
        /// ahead: the timer that watches the Saved flag then finishes it. With ServerSendsSaveAck the
        /// server acknowledges the save (OnSaveComplete).
        /// </summary>
        public bool CancelSave(bool saveAsUI)
        {
            if (saveAsUI)
            {
                // false marks a save-as as started.
                CompletedSaveAs = false;
                if (CheckInOutBtnsVisible && !IHaveDocCheckedOut)
                {
                    // Requires TrackSavedFlagTimer to exist; it resumes the edit watch after the
                    // save-as.
                    RestartTrackSavedFlagTimer_SaveAs();
                }
            }
            else if (CheckInOutBtnsVisible && !IHaveDocCheckedOut)
            {
                ShowCheckoutBeforeSaveMessage();
                return true;
            }
            else
            {
                // Normal save of a checked-out document, or any save when check in/out is not in
                // use: an acknowledgement is awaited exactly when the server sends one.
                IsSaveAckPending = ServerSendsSaveAck;
            }
            return false;
        }

        /// <summary>
        /// Runs only when the add-in assembly path contains the auto-update directory, a
        /// case-sensitive substring test. The update runs on a background worker; the user is
        /// notified with its result when the worker completes, and the callback subscription is
        /// then removed.
        /// </summary>
        public void UpdateAddInVersion()
        {
            var autoUpdateDir = UpdateAddInZipHelper.GetTargetDirectoryAutoUpdate();

            if (AssemblyDirectory.Contains(autoUpdateDir))
            {
                var updated = false;
                try
                {
                    // A new worker replaces the static one on each call.
                    _backgroundWorkerAutoUpdate = new BackgroundWorker();
                    _backgroundWorkerAutoUpdate.DoWork += (sender, e) =>
                    {

                        // We've got to delay this until we've got the TempDir returned.
                        TmServerIntegration.Messaging.NotifyUserOfAutoUpdateCB += NotifyUserOfAutoUpdate;

                        updated = TmServerIntegration.Messaging.RunAutoUpdateAddInProcess();

                    };

                    _backgroundWorkerAutoUpdate.RunWorkerCompleted += (sender, e) =>
                    {
                        NotifyUserOfAutoUpdate(updated);

                        TmServerIntegration.Messaging.NotifyUserOfAutoUpdateCB -= NotifyUserOfAutoUpdate;
                    };

                    _backgroundWorkerAutoUpdate.RunWorkerAsync();

                }
                catch (Exception exception)
                {
                    LogError("OfficeBaseClass.UpdateAddInVersion", "caught exception", exception);
                    return;
                }
            }
        }

        #region AutoUpdateAddIn

        private static BackgroundWorker _backgroundWorkerAutoUpdate;

        /// <summary>
        /// A success with non-blank title and body shows a tray balloon for up to 70000 ms, 70
        /// seconds; the icon is disposed when the balloon is closed or clicked. A failure is only
        /// logged, never shown.
        /// </summary>
        public static void NotifyUserOfAutoUpdate(bool success)
        {
            try
            {
                string title = GetLabelExStatic("NotificationTitle");
                string body;

                if (success)
                {
                    body = GetLabelExStatic("NotificationBodySuccess");
                    if (!String.IsNullOrWhiteSpace(title) && !String.IsNullOrWhiteSpace(body))
                    {
                        // Show a Tray Notification
                        var notification = new NotifyIcon()
                        {
                            BalloonTipTitle = title,
                            BalloonTipText = body,
                            Icon = SystemIcons.Information,
                            Visible = true,
                        };
                        // Timeout of 70 seconds.  This is very long but as long as the user 
                        // stays hovering over the message the balloon tip does not go away.
                        // Not sure if there would be an issue if the user just left the 
                        // hover there all day (so this is the reason fro 70 sec timeout.
                        notification.BalloonTipClosed += (sender, e) => notification.Dispose();
                        // Disposing on close or click removes the tray icon; otherwise the Visible
                        // icon stays in the tray.
                        notification.BalloonTipClicked += (sender, e) => notification.Dispose();
                        notification.ShowBalloonTip(70000);
                    }
                }
                else
                {
                    body = GetLabelExStatic("NotificationBodyFail");
                    LoggingImpl.LogInformation("OfficeBaseClass.NotifyUserOfAutoUpdate", body);
                }
            }
            catch (ArgumentException ae)
            {
                LogError("OfficeBaseClass.NotifyUserOfAutoUpdate", "caught exception", ae);
            }
            catch (Exception exception)
            {
                LogError("OfficeBaseClass.NotifyUserOfAutoUpdate", "caught exception", exception);
            }
        }
        #endregion

        #region ribboncallbacks
        /// <summary>
        /// //This callback is generic, and then we call up into the WordDoc, ExcelDoc, PPTDoc, or TMCTP depending upon app.
        /// </summary>
        static string lastId;
        /// <summary>
        /// Static, so the debounce spans all documents: the same control id clicked again within
        /// TicksPerSecond / 2, 5,000,000 ticks or 500 ms, is dropped.
        /// </summary>
        static long lastTick;
        /// <summary>
        /// The timestamp moves only on accepted clicks: with clicks of one button at 0, 0.4 and 0.8
        /// seconds, the click at 0.4 is dropped and the one at 0.8 runs, being 0.8 seconds after
        /// the last accepted one. A different button id is never debounced.
        /// </summary>
        public void OnAction(String Id)
        {
            if (Id == lastId)
            {
                if ((DateTime.Now.Ticks - lastTick) <= TimeSpan.TicksPerSecond / 2)
                {
                    this.LogDebug("OfficeBaseClass.OnAction - debounce ignoring button click " + Id);
                    return; // debounce same click within 500ms
                }
            }
            lastId = Id;
            lastTick = DateTime.Now.Ticks;

            this.LogDebug("OfficeBaseClass.OnAction - button was clicked " + Id);
            switch (Id)
            {
                case "AddIssueBtn": OnAddIssueBtn(); break;
                case "AddNoteBtn": OnAddNoteBtn(); break;
                // The note-view ids are accepted but do nothing here.
                case "ViewNoteBtn":  break;
                case "ViewNoteBtnDropDown":  break;
                case "copyLinkBtn": OnCopyForHyperlinkBtn(); break;
                case "paste2WayLinkBtn": OnPasteHyperlinkBtn(); break;
                case "DeleteLinkBtn": OnDeleteHyperlink(); break;
                case "checkInBtn": OnCheckIn(); break;
                case "checkOutBtn": OnCheckOut(); break;
            }
        }
#region "ToggleButtons"
        // the following are ToggleButtons.
        public void OnActionToggleBtn(IRibbonControl control, bool isPressed)
        {
            switch (control.Id)
            {
                case "HideLinksBtn":
                    this.OnShowHideLinksBtn(isPressed);
                    // Flipped on each call instead of being set from isPressed, so it matches the
                    // button state only while both start in step.
                    this.areLinksHidden = !this.areLinksHidden;
                    break;
            }
        }
        #endregion
        public void OnChange(IRibbonControl control, String text)
        {

            if (control.Id == "numOfLinks")
            {
                // A non-numeric text throws FormatException, which is shown with its stack trace,
                // and numOfLinks keeps its old value.
                try { numOfLinks = Convert.ToInt32(text); }
                catch (Exception exception) { ShowException(exception); }
            }
        }
        #region Useful Functions for Ribbon Callbacks
        /// <summary>
        /// Both arguments are ignored; every ribbon gets the same embedded XML, or null if the
        /// resource is missing.
        /// </summary>
        public static String GetRibbonXML(String RibbonID, String OfficeVersion)
        {
            return GetResourceText("BriroVan.OI.OfficeCommon.Ribbon.xml");
        }

        /// <summary>
        /// Manifest names are compared without regard to letter case and the first match is read
        /// whole; no match returns null.
        /// </summary>
        public static String GetResourceText(String resourceName)
        {
            System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                if (String.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetResourceText, but decodes the first matching resource as an image; no
        /// match returns null.
        /// </summary>
        public static Image GetResourceImage(string resourceName)
        {
            System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                if (String.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (Stream resourceReader = asm.GetManifestResourceStream(resourceNames[i]))
                    {
                        if (resourceReader != null)
                        {
                            return Image.FromStream(resourceReader);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A new ResourceManager per call; the key is the enum member's name, and a missing key
        /// returns null.
        /// </summary>
        public static string GetLabelEx(ServerMessageCode messageCode)
        {
            System.Resources.ResourceManager resourceMgr =
                new System.Resources.ResourceManager("BriroVan.OfficeCommon.Resources.Resources.LocalizedResources",
                    typeof(BriroVan.OfficeCommon.Resources.Resources.LocalizedResources).Assembly);

            return  resourceMgr.GetString(messageCode.ToString() , BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Culture);
        }

        /// <summary>
        /// Same lookup with a plain string key; a missing key returns null, which
        /// NotifyUserOfAutoUpdate treats as blank.
        /// </summary>
        public static string GetLabelExStatic(string message)
        {
            System.Resources.ResourceManager resourceMgr =
                new System.Resources.ResourceManager("BriroVan.OfficeCommon.Resources.Resources.LocalizedResources",
                    typeof(BriroVan.OfficeCommon.Resources.Resources.LocalizedResources).Assembly);

            return resourceMgr.GetString(message, BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Culture);
        }

        /// <summary>
        /// The resource manager is static and created on first use. The issue and note buttons show
        /// the current terminology instead of a fixed string. An Id with no resource string falls
        /// back to the "BriroVan" label.
        /// </summary>
        public String GetLabelEx(String Id)
        {
            String _result = null;
            // Created on first use and kept in the shared static field for all later lookups.
            if (resourceManager == null)
            {
                resourceManager =
                    new System.Resources.ResourceManager("BriroVan.OfficeCommon.Resources.Resources.LocalizedResources",
                        typeof(BriroVan.OfficeCommon.Resources.Resources.LocalizedResources).Assembly);
            }


            // Ribbon control ids map to resource keys that may differ from the id, e.g.
            // "PanelClose" reads "Close" and "AddWPBtn" reads "AddWorkPaper".
            switch (Id)
            {
                case "TabBriroVan":
                    _result = resourceManager.GetString("BriroVan", BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Culture);
                    break;
                case "PanelClose":
                    _result = resourceManager.GetString("Close", BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Culture);
                    break;
                case "PanelAdd":
                    _result = resourceManager.GetString("PanelAdd", BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Culture);
                    break;
                case "PanelNavigation":
                    _result = resourceManager.GetString("Navigation", BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Culture);
                    break;
                case "PanelLink":
                    _result = resourceManager.GetString("PanelLink", BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Culture);
                    break;
                case "PanelSignoff":
                    _result = resourceManager.GetString("Signoff", BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Culture);
                    break;
                case "PanelCheckInOut":
                    _result = resourceManager.GetString("PanelCheckInOut", BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Culture);
                    break;
                case "CancelBtn":
                    _result = resourceManager.GetString("Cancel", BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Culture);
                    break;
                case "AddWPBtn":
                    _result = resourceManager.GetString("AddWorkPaper", BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Culture);
                    break;
                case "AddIssueBtn":
                    _result = TerminologyIssue;
                    break;
                case "AddNoteBtn":
                    _result = TerminologyNote;
                    break;
                case "ViewNoteBtn":
                    _result = resourceManager.GetString("Notes", BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Culture);
                    break;
                case "ViewNoteBtnDropDown":
                    _result = resourceManager.GetString("ViewNote", BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Culture);
                    break;
                case "TickmarksBtn":
                    _result = resourceManager.GetString("Tickmarks", BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Culture);
                    break;
                case "SignoffBtn":
                    _result = resourceManager.GetString("Signoff", BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Culture);
                    break;
                case "copyLinkBtn":
                    _result = resourceManager.GetString("CopyHyperlink", BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Culture);
                    break;
                case "paste2WayLinkBtn":
                    _result = resourceManager.GetString("Paste2WayHyperlink", BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Culture);
                    break;
                case "LinkToArcOrBookmarkBtn":
                    _result = resourceManager.GetString("LinkToArcOrBookmark", BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Culture);
                    break;
                case "bookmarkBtn":
                    _result = resourceManager.GetString("Bookmark", BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Culture);
                    break;
                case "DeleteLinkBtn":
                    _result = resourceManager.GetString("DeleteHyperlink", BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Culture);
                    break;
                case "GoToBtn":
                    _result = resourceManager.GetString("GoTo", BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Culture);
                    break;
                case "checkInBtn":
                    _result = resourceManager.GetString("CheckIn", BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Culture);
                    break;
                case "checkOutBtn":
                    _result = resourceManager.GetString("CheckOut", BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Culture);
                    break;
                case "HideLinksBtn":
                    _result = resourceManager.GetString("HideLinks", BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Culture);
                    break;
                case "notConnectedBtn":
                    _result = resourceManager.GetString("NotConnected", BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Culture);
                    break;
                case "connectedBtn":
                    _result = resourceManager.GetString("Connected", BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Culture);
                    break;
                default:
                    // Any other id is used directly as the resource key, such as
                    // "MessageBoxCheckOutDocument" in PromptForCheckOut.
                    _result = resourceManager.GetString(Id, BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Culture);
                    //if there is no label, such as for "TypeName" then set as BriroVan, this is mostly for Excel, PowerPoint.
                    if (String.IsNullOrWhiteSpace(_result))
                        _result = resourceManager.GetString("BriroVan", BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.Culture);
                    break;
            }
            
            return _result;
        }

        public void SetCurrentUiCulture(String uiCulture)
        {
            // Only the calling thread changes, and an unknown culture name throws
            // CultureNotFoundException to the caller. Lookups here pass LocalizedResources.Culture
            // explicitly, so this setting affects them only while that Culture is null.
            CultureInfo cultureInfo = new CultureInfo(uiCulture);
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
        }

        /// <summary>
        /// Screentips for the issue and note buttons fill the "AddTip" format with the current
        /// term. The connected button joins its label, protocol and connect time, so protocol
        /// "http" and 42 give "&lt;Connected label&gt; http 42 ms"; a missing not-connected label
        /// becomes "".
        /// </summary>
        public string GetScreentip(String Id)
        {
            string _result = null;
            switch (Id)
            {
                case "AddIssueBtn":
                    _result = (String.Format(this.GetLabelEx("AddTip"), TerminologyIssue));
                    break;
                case "AddNoteBtn":
                    _result = (String.Format(this.GetLabelEx("AddTip"), TerminologyNote));
                    break;
                case "notConnectedBtn":
                    // if NotConnected, just have a generic tooltip. 
                    _result = this.GetLabelEx(Id)  ?? "";
                    break;
                case "connectedBtn":
                    _result = $"{this.GetLabelEx(Id)} {MessagingProtocol} {MessagingConnectMs} ms";
                    break;
                default:
                    _result = this.GetLabelEx(Id);
                    break;
            }
            return _result;
        }
        /// <summary>
        /// Ids not listed are always enabled. The note button's enabled state follows
        /// AddNoteBtnVisible, and all link buttons follow HyperlinkBtnsVisible.
        /// </summary>
        public bool GetEnabled(string Id)
        {
            switch (Id)
            {
                case "AddIssueBtn":
                    return AddIssueBtnEnabled;
                case "AddNoteBtn":
                    return AddNoteBtnVisible;
                case "copyLinkBtn":
                    return HyperlinkBtnsVisible;
                case "paste2WayLinkBtn":
                    return HyperlinkBtnsVisible;
                case "DeleteLinkBtn":
                    return HyperlinkBtnsVisible;
                case "checkInBtn":
                    return CheckInOutBtnsVisible;
                case "checkOutBtn":
                    return CheckInOutBtnsVisible;
                case "HideLinksBtn":
                    return HyperlinkBtnsVisible;
                default:
                    return true;
            }

        }

        /// <summary>
        /// Ids not listed are always visible. The check-in and check-out buttons need
        /// CheckInOutBtnsVisible and either sub-flag; IHaveDocCheckedOut then shows exactly one of
        /// them, check-in while this user holds the checkout and check-out otherwise.
        /// </summary>
        public bool GetVisible(string Id)
        {
            bool _result = false;
            switch (Id)
            {
                case "TabBriroVan":
                        _result = BriroVanRibbonVisible;
                    break;
               case "AddIssueBtn":
                        _result = AddIssueBtnVisible;
                    break;
                case "AddNoteBtn":
                        _result = AddNoteBtnVisible;
                    break;
                case "copyLinkBtn":
                        _result = HyperlinkBtnsVisible;
                    break;
                case "paste2WayLinkBtn":
                        _result = HyperlinkBtnsVisible;
                    break;
                case "DeleteLinkBtn":
                        _result = HyperlinkBtnsVisible;
                    break;
                case "PanelLink":
                        _result = HyperlinkBtnsVisible;
                    break;
                case "PanelAdd":
                        _result = AddIssueBtnVisible || AddNoteBtnVisible;
                    break;
               case "checkInBtn":
                    _result = CheckInOutBtnsVisible && (CheckInBtnVisible || CheckOutBtnVisible) && IHaveDocCheckedOut;
                    break;
                case "checkOutBtn":
                    _result = CheckInOutBtnsVisible && (CheckInBtnVisible || CheckOutBtnVisible) && !IHaveDocCheckedOut;
                    break;
                case "notConnectedBtn":
                    _result = !MessagingConnectedStatus;
                    break;
                case "connectedBtn":
                    _result = MessagingConnectedStatus;
                    break;
                default:
                        _result = true;
                    break;
            }
            return _result;
        }
        public Image GetImageObjectImage(String imageFile) { return GetImage(imageFile); }
        /// <summary>
        /// A missing image resource gives null, which ConvertImagetoIPictureDisp passes back as
        /// null.
        /// </summary>
        public static stdole.IPictureDisp GetImageForRibbons(String imageFile) { return ConvertImagetoIPictureDisp(GetImage(imageFile)); }

        /// <summary>
        /// GetImage creates it once with empty name and path, so the constructor stops before
        /// touching the server.
        /// </summary>
        static OfficeBaseClass tempBaseClassForImages;

        /// <summary>
        /// Shared across instances; only the instance GetLabelEx fills it.
        /// </summary>
        static System.Resources.ResourceManager resourceManager;
        static System.Resources.ResourceManager resourceManagerImage;

        /// <summary>
        /// Image names are matched without regard to letter case, so "WorkPaper" and "workpaper"
        /// find the same resource; an unknown name returns null.
        /// </summary>
        internal static Image GetImage(String imageFile)
        {
            if (tempBaseClassForImages == null) { tempBaseClassForImages = new OfficeBaseClass(null, "", "", "", null); }
            resourceManagerImage = resourceManagerImage ?? new System.Resources.ResourceManager("BriroVan.OfficeIntegration.Resources.Images",
                typeof(BriroVan.OfficeIntegration.Resources.Images).Assembly);
            resourceManagerImage.IgnoreCase = true;
            return (Image)resourceManagerImage.GetObject(imageFile);
        }
        #endregion
        #endregion ribboncallbacks

        #region stitchImages

        /// <summary>
        /// We want to stitch two images together, and we want the rear image to be able to resize itself correctly. This helper function will call resize on the rear to "try to make pretty" before stitching together.
        /// </summary>
        public static Image ResizeImage(Image imgToResize, Size size)
        {
            // Returns a new bitmap drawn at the requested size, which the caller owns and must
            // dispose.
            return new Bitmap(imgToResize, size);
        }

        /// <summary>
        /// Places front on the left and rear to its right on a canvas as wide as both together and
        /// as tall as the taller one. For a 16x16 icon and a 100x20 text image the canvas is
        /// 116x20; y = 20/2 - 16/2 = 2, so the icon is drawn at (0, 2) and the text at (16, 0). A
        /// null input returns null. The result is both returned and passed out.
        /// </summary>
        public static Image StitchImagesTogether(Image front, Image rear, out Image final)
        {
            //Order.. front gets printed first, this is the left.
            final = null;
            try
            {
                if (front == null || rear == null)
                {
                    return null;
                }

                int width = 0;
                int height = 0;
                //ie if 16x16 and 26x26, we want the height of them to be 26x26 but width of 42x16
                height = (front.Height > rear.Height) ? front.Height : rear.Height;
                width = front.Width + rear.Width;

                final = new System.Drawing.Bitmap(width, height);

                Graphics mygraph = Graphics.FromImage(final);

                int y = 0;
                y = rear.Height / 2 - front.Height / 2;

                // rear now refers to a same-size copy, and only that copy is disposed after
                // drawing; the caller's images stay intact.
                rear = ResizeImage(rear, new Size(rear.Width, rear.Height)); // resize the secondary image if needed.

                mygraph.DrawImage(front, 0, y); // draw the front item first, at 0.
                mygraph.DrawImage(rear, front.Width, 0); //nb front.Width could be 16, which is where we start the horizontal placement of the rear.
                mygraph.Dispose();
                rear.Dispose();

            }
            catch (Exception ex)
            {
                LogError("OfficeBaseClass.StitchImagesTogether", "OfficeBaseClass.StitchImagesTogether caught exception ", ex);
            }

            return final;

        }

        /// <summary>
        /// A null image, or a failed conversion, gives a null picture.
        /// </summary>
        internal static stdole.IPictureDisp ConvertImagetoIPictureDisp(Image image)
        {
            LogDebug("OfficeBaseClass.ConvertImagetoIPictureDisp", "begin");
            stdole.IPictureDisp picDisp = null;
            try
            {
                if (image != null)
                {
                    picDisp = PictureConverter.ImageToPictureDisp(image);
                }
            }
            catch (Exception ex)
            {
                LogError("OfficeBaseClass.ConvertImagetoIPictureDisp", "caught exception " + ex.Message);
            }

            LogDebug("OfficeBaseClass.ConvertImagetoIPictureDisp", "end");
            return picDisp;
        }
        #endregion stitchImages

        #region stringToImage
        /// <summary>
        /// Note we have to provide a font for this text to bitmap method, we need to provide a standard size for our hyperlinks.
        /// So for a wf icon and a 16 work paper image, and a 10 bookmark image, all format to looking the same. And within the images themselves, we are using ARIAL in the western world.
        /// Font size 11 fits nicely.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static System.Drawing.Bitmap ConvertStringToBitmap(String text)
        {
            // The font is disposed after rendering; the returned bitmap does not depend on it.
            using (System.Drawing.Font font = new System.Drawing.Font("Arial", 11))
            {
                int argb = 0;// black
                return ConvertStringToBitmap(text, font, argb);
            }
        }

        public static System.Drawing.Bitmap ConvertStringToBitmap(String text, System.Drawing.Font font, int argb)
        {
            System.Drawing.Bitmap bitmap = null;
            try
            {
                // Text is measured on a throwaway 1000x2000 bitmap, and the size is rounded up, so
                // 57.3 by 17.1 becomes a 58x18 bitmap.
                Image img = new Bitmap(1000, 2000);
                Graphics graphic = Graphics.FromImage(img);
                SizeF textSize = graphic.MeasureString(text, font);
                graphic.Dispose();
                img.Dispose();

                int width = (int)Math.Ceiling(textSize.Width);
                int height = (int)Math.Ceiling(textSize.Height);

                bitmap = new Bitmap(width, height);

                Graphics mygraph = Graphics.FromImage(bitmap);
                mygraph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                // RBG we want it to be dark blue
                System.Drawing.SolidBrush blueBrush = new SolidBrush(System.Drawing.Color.FromArgb(0, 0, 102));

                // we want the background to be white
                mygraph.FillRectangle(System.Drawing.Brushes.White, 0, 0, width, height);
                // The text is always drawn in dark blue RGB(0, 0, 102) on the white fill; a
                // failure is logged and returns null.
                mygraph.DrawString(text, font, blueBrush, 0, 0);
                blueBrush.Dispose();
                mygraph.Dispose();
            }
            catch (Exception ex)
            {
                LogError("OfficeBaseClass.ConvertStringToBitmap", "OfficeBaseClass.ConvertStringToBitmap caught exception", ex);
            }

            return bitmap;
        }
        #endregion stringToImage

        #region ReadOnlyTaskPane
        /// <summary>
        /// Creates the read-only notice pane for this document, docked right, 300 wide and hidden
        /// until ShowHideReadOnlyTaskPane shows it; a null window lets the pane collection choose
        /// its default window.
        /// </summary>
        public void CreateReadOnlyTaskPane(Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes, Object window = null)
        {
            this.LogDebug("OfficeBaseClass.CreateReadOnlyTaskPane Begin");
            try
            {
                this.ReadOnlyTaskPaneWinForm = new ReadOnlyTaskPaneWinForm(this.Name, this.GetLabelEx("MessageReadOnlyTaskPane"));
                var ctp = this.ReadOnlyTaskPaneWinForm.OfficeTaskPane = CustomTaskPanes.Add(this.ReadOnlyTaskPaneWinForm, this.GetLabelEx("TitleReadOnlyCTP"), window);
                ctp.DockPosition = Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionRight;
                ctp.Visible = false;
                ctp.Width = 300;
            }
            catch (Exception exception)
            {
                this.LogError("OfficeBaseClass.CreateReadOnlyTaskPane caught exception", exception);
            }
            this.LogDebug("OfficeBaseClass.CreateReadOnlyTaskPane End");
        }
        public void ShowHideAllTaskPanes(bool show)
        {
            // The read-only pane is the only pane this class manages.
            ShowHideReadOnlyTaskPane(show);
        }
        public void ShowHideReadOnlyTaskPane(bool show)
        {
            if (this.ReadOnlyTaskPaneWinForm != null)
            {
                this.ReadOnlyTaskPaneWinForm.ShowHideCustomTaskPane(show);
            }
        }
        public void UpdateMessageReadOnlyTaskPane()
        {
            // The resource text is a format string that receives this document's name.
            string message = String.Format((this.GetLabelEx("MessageReadOnlyTaskPane")), this.Name);
            if (this.ReadOnlyTaskPaneWinForm != null)
            {
                this.ReadOnlyTaskPaneWinForm.UpdateMessage(message);
            }
        }
        /// <summary>
        /// Removes the read-only pane if one was created; an already disposed pane is ignored
        /// without logging.
        /// </summary>
        public void CloseTaskPanes(Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes)
        {
            try
            {
                if (this.ReadOnlyTaskPaneWinForm != null)
                {
                    if (this.ReadOnlyTaskPaneWinForm.OfficeTaskPane != null)
                        CustomTaskPanes.Remove(this.ReadOnlyTaskPaneWinForm.OfficeTaskPane);
                }
            }
            catch (ObjectDisposedException)
            {
                // do nothing - TaskPane is already closed
            }
            catch (Exception exception)
            {
                this.LogError("OfficeCommon.CloseTaskPanes - caught an exception ", exception);
            }
        }
        #endregion
        #region "Utility functions"

        /// <summary>
        /// Lets another process bring its window to the foreground.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool AllowSetForegroundWindow(int dwProcessId);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindowWin32(int dwProcessId);

        // Other systems have no user32, and dialogs there come to the front by themselves.
        public static bool SetForegroundWindow(int dwProcessId)
        {
            // Returns false off Windows NT without calling user32.
            return Environment.OSVersion.Platform == PlatformID.Win32NT ? SetForegroundWindowWin32(dwProcessId) : false;
        }

        /// <summary>
        /// The extension is matched exactly without a leading dot, so "docx" gives "word16x16" but
        /// ".docx" or "DOCX" fall to "WorkPaper".
        /// </summary>
        static string GetImageFilenameFromAppExt(string appExt)
        {
            string filename = String.Empty;

            switch (appExt)
            {
                case "pdf":
                    filename = "adobe_acrobat16x16";
                    break;
                case "xls":
                case "xlb":
                case "xlt":
                case "xlsx":
                case "xltx":
                    filename = "excel16x16";
                    break;
                case "pps":
                case "ppt":
                case "pptx":
                    filename = "powerpoint16x16";
                    break;
                case "gif":
                case "jpg":
                case "png":
                case "jpeg":
                    filename = "teamimage16x16";
                    break;
                case "vss":
                case "vst":
                case "vsd":
                case "vdx":
                case "vsx":
                case "vtx":
                    filename = "visio16x16";
                    break;
                case "dot":
                case "doc":
                case "dotx":
                case "docx":
                    filename = "word16x16";
                    break;
                case "zip":
                    filename = "zip16x16";
                    break;
                case "txt":
                    filename = "notepad16x16";
                    break;
                default:
                    filename = "WorkPaper";
                    break;
            }

            return filename;
        }

        /// <summary>
        /// Copies the file to a sibling with "TMPLUSTEST_" and a 32-digit guid before the
        /// extension, e.g. report.docx becomes reportTMPLUSTEST_&lt;guid&gt;.docx, and returns the
        /// new path; IsATestWorkpaper recognises such names. A name without extension throws, since
        /// String.Replace rejects an empty search string.
        /// </summary>
        public static string CopyToUniqueFileName(string filename)
        {
            string extension = Path.GetExtension(filename);
            string filenameGuidOnly = filename.Replace(extension, "TMPLUSTEST_" + Guid.NewGuid().ToString("N") + extension);

            if (File.Exists(filenameGuidOnly))
                File.Delete(filenameGuidOnly);

            File.Copy(filename, filenameGuidOnly);
            return filenameGuidOnly;
        }

        /// <summary>
        /// System.Random is not thread-safe, so GetBookmarkName locks this shared instance around
        /// each draw.
        /// </summary>
        static readonly Random _bookmarkRandom = new Random();

        /// <summary>
        /// Returns a random number from 1 to Int32.MaxValue - 1, as text. Every call draws the next
        /// number of one shared generator, so calls within the same clock tick get different names.
        /// </summary>
        public static string GetBookmarkName()
        {
            String name = String.Empty;

            try
            {
                int id;
                // Next treats its upper bound as exclusive, so Int32.MaxValue itself is never
                // returned.
                lock (_bookmarkRandom) id = _bookmarkRandom.Next(1, Int32.MaxValue);
                name = id.ToString();
            }
            catch (Exception exception)
            {
                LogError("OfficeBaseClass.GetBookmarkName", " -- caught exception", exception);
            }

            return name;
        }

        /// <summary>
        /// TMLinkPrefix starts every link URL built by GetUrlForHyperlink; BriroVanLinkNotVisible
        /// is appended to hidden links and alt text and detected with Contains by
        /// CanDeleteHyperlink.
        /// </summary>
        public const String TMBookmarkPrefix = "TMB";

        public const String TMLinkPrefix = "brirovanlink://";
        public const String TMTempBookmarkPrefix = "TMP";
        public const string BriroVanLinkNotVisible = "NotVisible";


        public static String GetUrlForHyperlink(String path, String linkGuid, String workPaperId, String groupId, bool isVisible = true)
        {
            try
            {
                if (!String.IsNullOrEmpty(path))
                {
                    if (IntegrationHelper.IsUsingIntegrationAgent(path))
                    {
                        path = FileMetadataHelper.LoadMetadata(path + ".json").Url;
                    }

                    var uri = new Uri(path);
                    var result = new StringBuilder();

                    result.Append(TMLinkPrefix);
                    if (uri.Scheme == Uri.UriSchemeHttps)
                    {
                        result.Append("https/");
                    }
                    else if (uri.Scheme == Uri.UriSchemeHttp)
                    {
                        result.Append("http/");
                    }

                    if (uri.IsDefaultPort)
                    {
                        result.Append(uri.Host + "/");
                    }
                    else
                    {
                        result.Append(uri.Host + ":" + uri.Port + "/");
                    }
                    // Segments[1] is the first path segment with its trailing slash; a URL without
                    // one throws IndexOutOfRangeException, and the catch returns "".
                    result.Append(uri.Segments[1]);
                    result.Append(workPaperId + "/");
                    result.Append(groupId + "/");
                    result.Append(linkGuid + "/");
                    if (!isVisible)
                    {
                        result.Append(BriroVanLinkNotVisible);
                    }
                    return result.ToString();
                }
            }
            catch (Exception exception)
            {
                LogError("OfficeBaseClass", "OfficeBaseClass.GetUrlForHyperlink caught an exception: " + exception.Message);
            }
            return String.Empty;
        }

        /// <summary>
        /// Reverses GetUrlForHyperlink: strips the prefix, turns "https/" or "http/" back into a
        /// scheme and parses the result. For ".../first/wp/group/guid/" the segments are "/",
        /// "first/", "wp/", "group/", "guid/", so index 4 holds the guid. Only a value that parses
        /// as a Guid is returned; anything else gives "".
        /// </summary>
        public static String GetGuidFromLinkAddress(string nameForLogging, string linkAddress)
        {
            String linkGuid = String.Empty;

            if (String.IsNullOrWhiteSpace(linkAddress)) return linkGuid;

            try
            {
                LogDebug(nameForLogging, "OfficeBaseClass.GetGuidFromLinkAddress - Begin");

                // An address shorter than the prefix makes Substring throw; the catch then returns
                // "".
                if (linkAddress.Substring(0, OfficeBaseClass.TMLinkPrefix.Length) == OfficeBaseClass.TMLinkPrefix)
                {
                    String linkAddressWOProtocol = linkAddress.Remove(0, OfficeBaseClass.TMLinkPrefix.Length);

                    if (linkAddressWOProtocol.Substring(0, 6).Equals("https/"))
                    {
                        linkAddressWOProtocol = linkAddressWOProtocol.Replace("https/", "https://");
                    }
                    else if (linkAddressWOProtocol.Substring(0, 5).Equals("http/"))
                    {
                        linkAddressWOProtocol = linkAddressWOProtocol.Replace("http/", "http://");
                    }
                    else
                    {
                        LogDebug(nameForLogging, "BriroVan.LinkProtocolHanlder - doesn't begin with http or https");
                        return String.Empty;
                    }
                    Uri parsedLinkAddress = new Uri(linkAddressWOProtocol);

                    string guid = parsedLinkAddress.Segments[4].Replace("/", "");

                    Guid parsedGuid;
                    if (Guid.TryParse(guid, out parsedGuid))
                    {
                        linkGuid = guid;
                    }
                }
            }
            catch (Exception exception)
            {
                LogError(nameForLogging, "OfficeBaseClass.GetGuidFromLinkAddress caught an exception: " + exception.Message);
            }

            LogDebug(nameForLogging, "OfficeBaseClass.GetGuidFromLinkAddress - End");

            return linkGuid;
        }

        /// <summary>
        /// Convenience overload that takes every field from the link data.
        /// </summary>
        public String GetAltTextForImage(HyperlinkData link)
        {
            return this.GetAltTextForImage(link.Label, link.Bookmark, link.DocumentExt, (int)link.TargetObjectType, link.WorkflowStateIcon, link.IsVisible);
        }

        /// <summary>
        /// A visible link becomes its fields joined by "|": label, guid, extension, object type as
        /// a number and workflow state, e.g. "Cash|g|docx|3|done". A hidden link gets just
        /// "NotVisible", so no details are stored.
        /// </summary>
        public String GetAltTextForImage(String linkLabel, String linkGuid, String linkAppEx, int linkObjType, String workflowState, bool linkIsVisible)
        {
            if (linkIsVisible)
                return string.Join("|", new object[] { linkLabel, linkGuid, linkAppEx, linkObjType, workflowState });
            else
                return BriroVanLinkNotVisible;
        }
        #endregion

        // Get hyperlinks from the server
        public List<HyperlinkData> GetHyperlinksForWP()
        {
            // Returns whatever Messaging holds, or null while the integration or Messaging is
            // missing or on an exception.
            try
            {
                this.LogDebug("OfficeBaseClass.GetHyperlinksForWP - Begin");
                if (this.TmServerIntegration != null && this.TmServerIntegration.Messaging != null)
                {
                    return this.TmServerIntegration.Messaging.HyperlinksForWP;
                }
            }
            catch (Exception ex)
            {
                this.LogError("OfficeBaseClass.GetHyperlinksForWP caught an exception: " + ex.Message);
            }
            this.LogDebug("OfficeBaseClass.GetHyperlinksForWP - End");
            return null;
        }

        private bool EqualsCI(string str1, string str)
        {
            // Case-insensitive comparison that accepts nulls on either side.
            return String.Equals(str1, str, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Maps a guid to the bookmark of a matching link. Lookups run in order: AMTMGUID,
        /// OriginalTMGUID, then the guid with every "tm_" removed against source, target and both
        /// sister locations, so "tm_1234" is compared as "1234". On a match, the first entry of
        /// linksWPList with the same Id and a non-null bookmark wins, else the match's own
        /// bookmark; with no match or no data the input is returned unchanged.
        /// </summary>
        public String GetTmPlusLinkFromAmLink(String tmguid, List<HyperlinkData> linksWPList)
        {

            if (TmServerIntegration != null && TmServerIntegration.Messaging != null && TmServerIntegration.Messaging.AmHyperlinksForWP != null)
            {

                var amHyperlinksForWP = this.TmServerIntegration.Messaging.AmHyperlinksForWP;

                if (amHyperlinksForWP.Any())
                {
                    // Compare OriginalTMGUID ,AMTMGUID, SourceLocation , targetLocation, in case of referenceDocLocation compare Sister location
                    var match = amHyperlinksForWP?.FirstOrDefault(x => EqualsCI(tmguid, x.AMTMGUID)) ??
                    amHyperlinksForWP?.FirstOrDefault(x => EqualsCI(tmguid, x.OriginalTMGUID)) ??
                    amHyperlinksForWP?.FirstOrDefault(x => EqualsCI(tmguid.Replace("tm_", String.Empty), x.SourceLocation)) ??
                    amHyperlinksForWP?.FirstOrDefault(x => EqualsCI(tmguid.Replace("tm_", String.Empty), x.TargetLocation)) ??
                    amHyperlinksForWP?.FirstOrDefault(x => EqualsCI(tmguid.Replace("tm_", String.Empty), x.SisterSourceLocation)) ??
                    amHyperlinksForWP?.FirstOrDefault(x => EqualsCI(tmguid.Replace("tm_", String.Empty), x.SisterTargetLocation));

                    if (match != null)
                    {
                        var linkDataFromTMPlus = linksWPList.Where(x => x.Id == match.Id);
                        foreach (var lnk in linkDataFromTMPlus)
                        {
                            if (lnk.Bookmark != null)
                            {
                                return lnk.Bookmark;
                            }
                        }
                        return match.Bookmark;
                    }
                }
            }
            return tmguid;
        }

        public virtual bool IsBlocked()
        {
            // Base hook for IsApplicationBlockedEvent: the application is never reported blocked.
            return false;
        }

        public virtual string IsHyperlinkSelected()
        {
            // Base: no hyperlink is selected, so OnDeleteHyperlink stops at its first check.
            return String.Empty;
        }

        public virtual bool DoesSelectedHyperlinkContainNotVisible()
        {
            return false;
        }

        /// <summary>
        /// True for a non-file URL with more than 7 segments whose third segment is "webdav/" in
        /// any letter case and whose eighth segment parses as a Guid, or for a local file handled
        /// by the integration agent. Anything else, or an exception, gives false.
        /// </summary>
        public static bool IsABriroVanWP(String filepath)
        {
            try
            {
                Uri uri = BriroVanIntegration.GetUriFromPath(filepath);
                if (uri != null && uri.Segments.Length > 7 && uri.Scheme != "file" && 
                    // Check to ensure it is a webDaV path or not a valid local path
                    uri.Segments[2].ToLower().Equals("webdav/"))
                {
                    Guid parsedGuid;
                    if (Guid.TryParse(uri.Segments[7].Replace("/", ""), out parsedGuid))
                    {
                        // Only Valid if is file opened thorugh webdav and has the following ws/projects/guid/guid_guid 
                        // if OwcDownloader downloaded, then its WebDav, https[ s]://server/dav/workpapers/GUID/GUID_GUID.eca
                        // Since we enforce no .docm,.xlsm,.pptm by client and server, we do not need to check each 3 letters like .doc (word), .xls or .ppt (excel, ppt)
                        return true;
                    }
                }
                else if (uri?.Scheme == Uri.UriSchemeFile && Web.Interfaces.IntegrationHelper.IsUsingIntegrationAgent(filepath))
                {
                    // Only Valid if is file opened thorugh webdav and has the following project/workpapers/guid_guid.extension
                    // it it is a file and uses the same URL format of has a metadata as is a file coming from the integration agent
                    return true;
                }
            }
            catch (Exception ex)
            {
                // if within this function, the error can only be a http issue, so just eat it and return false for IsABriroVanWP.
                LogError("IsABriroVanWP", "OfficeBaseClass.IsABriroVanWP caught an exception, ex: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// True when the name contains "TMPLUSTEST" and the part after the last underscore of the
        /// file name, without extension, parses as a Guid, as in names made by
        /// CopyToUniqueFileName.
        /// </summary>
        public static bool IsATestWorkpaper(string filename)
        {
            if (filename.Contains("TMPLUSTEST") &&
                Guid.TryParse(Path.GetFileNameWithoutExtension(filename).Split(new char[] { '_' }).Last(), out Guid parsedGuid)) return true;
            return false;
        }

        public bool ModifiedSinceDownload(string filepath)
        {
            // Delegates to Messaging and needs a created integration.
            return this.TmServerIntegration.Messaging.ModifiedSinceDownload(filepath);
        }

        public DialogResult ShowMessageBox(string message, string title, MessageBoxButtons messageBoxButtons = MessageBoxButtons.OK, MessageBoxIcon messageBoxIcon = MessageBoxIcon.Exclamation)
        {
            // Shown by the integration's Messaging object rather than by ShowMessage, so it needs
            // a created integration.
            return this.TmServerIntegration.Messaging.ShowMessageBox(message, title, messageBoxButtons, messageBoxIcon);
        }
    }
}
