/*
 * Connects a native host object, held as a raw pointer, to a managed server-integration object.
 * Native code calls the public methods to read button flags, terminology, ids and links, and to
 * send commands. Server events come back through the On* handlers, which copy strings into native
 * memory and forward them through NativeMethods. The constructor runs Init, which builds the
 * integration, rewrites the host's document path into URL form and hooks the events before
 * starting it; Dispose unhooks them. Once the server and native code agree that start-up is
 * complete, an auto-update runs on a background worker.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Timers;
using BriroVan.LoggerAddInLite;
using BriroVan.Models;
using BriroVan.OI.OfficeCommon;
using BriroVan.ServerCommunication;
using BriroVan.Web.Interfaces;

public partial class BriroVanIntegrationManagedWrapper : IDisposable
{
    /// <summary>
    /// Native object that created this wrapper. Init and GetLinkToScrollTo read the document path
    /// from it, and each NativeMethods callback receives it as both of its first two arguments.
    /// Handlers check it for null before calling out.
    /// </summary>
    private unsafe BriroVanIntegrationWrapper* _tmIntegWrapper;
    /// <summary>
    /// Shared by every instance and created on first use by whichever logging method runs first.
    /// </summary>
    private static BriroVan.LoggerAddInLite.LoggingFactory logger;
    private static ResolveEventHandler resolveAssyEventHandler;

    /// <summary>
    /// Created once by StartTrackSavedFlagTimer and disposed in Dispose(true).
    /// </summary>
    private System.Timers.Timer TrackSavedFlagTimer;
    private System.Timers.Timer HeartbeatTimer;
    /// <summary>
    /// Replaced by each call to StartAutoUpdate; _autoUpdateSuccess carries its result from DoWork
    /// to RunWorkerCompleted.
    /// </summary>
    private System.ComponentModel.BackgroundWorker _backgroundWorkerAutoUpdate;
    private bool _autoUpdateSuccess;

    /// <summary>
    /// Set by Init and nulled by ReleaseServerIntegration. Most methods dereference it without a
    /// check, so they are valid only between Init and Dispose.
    /// </summary>
    private BriroVanIntegration TmServerIntegration;
    /// <summary>
    /// Static, so one resource object serves every instance. GetLabel builds it lazily in en-US,
    /// and SetLanguage replaces it.
    /// </summary>
    public static OfficeBaseClass tempBaseClassForResources;

    /// <summary>
    /// Init runs inside the constructor, so the native object's strPath must already hold a
    /// null-terminated path when this is called.
    /// </summary>
    public unsafe BriroVanIntegrationManagedWrapper(BriroVanIntegrationWrapper* tmIntegWrapper, ushort* lang)
    {
        _tmIntegWrapper = tmIntegWrapper;
        _autoUpdateSuccess = false;
        Init(lang);
    }
    /// <summary>
    /// Removing the handlers stops the integration from calling back into this object. Nulling the
    /// field makes a second call do nothing.
    /// </summary>
    private void ReleaseServerIntegration()
    {
        if (TmServerIntegration != null)
        {

            TmServerIntegration.IsApplicationBlockedEvent -= OnIsBlocked;
            TmServerIntegration.CreateLinkEvent -= OnCreateLinkInDocument;
            TmServerIntegration.DeleteLinkEvent -= OnDeleteLinkInDocument;
            TmServerIntegration.ClipboardEmptyEvent -= OnClipboardEmpty;
            TmServerIntegration.ClientNotRespondingEvent -= OnClientNotResponding;
            TmServerIntegration.ServerMessageEvent -= OnServerMessage;

            TmServerIntegration.NavigateToLinkInWpEvent -= OnJumpToItemInDocument;
            TmServerIntegration.DocumentCheckedInEvent -= OnDocumentCheckedIn;
            TmServerIntegration.CheckedOutDocumentEvent -= OnDocumentCheckedOut;

            TmServerIntegration.SetBrowserFocusReceivedEvent -= OnSetBrowserFocus;
            TmServerIntegration.SetAddinFocusReceivedEvent -= OnSetAddinFocus;

            TmServerIntegration.InitializeComplete -= OnServerInitComplete;
            TmServerIntegration.SaveCompleteEvent -= OnSaveAck;

            TmServerIntegration = null;
        }
    }
    /// <summary>
    /// Only the disposing path does any work. The timers are disposed before the integration is let
    /// go.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            TrackSavedFlagTimer?.Dispose();
            HeartbeatTimer?.Dispose();
            ReleaseServerIntegration();
        }
    }
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
        // Keeps the object reachable until Dispose has fully returned, as most methods here do at
        // their end.
        GC.KeepAlive(this);
    }

    /// <summary>
    /// Both strPath and lang are read as null-terminated UTF-16 through a char* cast.
    /// </summary>
    public unsafe void Init(ushort* lang)
    {
        string ewcParamPath = null;

        TmServerIntegration = new BriroVanIntegration();

        // The stored path is converted to the slash-separated server form described at
        // UpdatePathForSeverFormat.
        ewcParamPath = UpdatePathForSeverFormat(new string((char*)_tmIntegWrapper->strPath));
        RegisterServerCommunications(ewcParamPath, new string((char*)lang));
    }
    /// <summary>
    /// Hooks the server events that ReleaseServerIntegration unhooks, then starts the connection
    /// for the document, in the language given (the override file wins, as in GetLabel).
    /// </summary>
    private void RegisterServerCommunications(string path, string lang)
    {
        try
        {
            TmServerIntegration.IsApplicationBlockedEvent += OnIsBlocked;
            TmServerIntegration.CreateLinkEvent += OnCreateLinkInDocument;
            TmServerIntegration.DeleteLinkEvent += OnDeleteLinkInDocument;
            TmServerIntegration.ClipboardEmptyEvent += OnClipboardEmpty;
            TmServerIntegration.ClientNotRespondingEvent += OnClientNotResponding;
            TmServerIntegration.ServerMessageEvent += OnServerMessage;

            TmServerIntegration.NavigateToLinkInWpEvent += OnJumpToItemInDocument;
            TmServerIntegration.DocumentCheckedInEvent += OnDocumentCheckedIn;
            TmServerIntegration.CheckedOutDocumentEvent += OnDocumentCheckedOut;

            TmServerIntegration.SetBrowserFocusReceivedEvent += OnSetBrowserFocus;
            TmServerIntegration.SetAddinFocusReceivedEvent += OnSetAddinFocus;

            TmServerIntegration.InitializeComplete += OnServerInitComplete;
            TmServerIntegration.SaveCompleteEvent += OnSaveAck;

            // The handlers are attached before this call, so any event raised during or after
            // Initialize, such as InitializeComplete, reaches this object.
            TmServerIntegration.Initialize(path, new CultureInfo(OverrideLanguageCheck(lang)));
        }
        catch (Exception exception)
        {
            // A failure is only logged. The caller is not told, and the handlers attached before
            // the throw stay attached.
            LogDebug("PDFAddIn", "RegisterServerCommunications caught an exception: " + exception.Message);
        }
        GC.KeepAlive(this);
    }
    public void Shutdown()
    {
        TmServerIntegration.Shutdown();
        GC.KeepAlive(this);
    }
    /// <summary>
    /// Returns a _wcsdup copy, which the C runtime allocates; the native caller owns it and
    /// releases it with free.
    /// </summary>
    public unsafe ushort* GetTerminologyForIssueBtn()
    {
        IntPtr ptr;
        ushort* relVal;

        // StringToCoTaskMemUni yields a null-terminated buffer for _wcsdup to copy, and that
        // buffer is freed at once. The same three steps recur in every method here that returns or
        // forwards a string.
        ptr = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUni(TmServerIntegration.Messaging.TerminologyIssue);
        relVal = NativeMethods._wcsdup((ushort*)ptr.ToPointer());
        System.Runtime.InteropServices.Marshal.FreeCoTaskMem(ptr);
        GC.KeepAlive(this);
        return relVal;
    }
    /// <summary>
    /// These flag getters read Messaging at call time; nothing is cached in this wrapper.
    /// </summary>
    public bool GetIssueBtnEnabled()
    {
        bool relVal = TmServerIntegration.Messaging.AddIssueBtnEnabled;
        GC.KeepAlive(this);
        return relVal;
    }
    public bool GetIssueBtnVisible()
    {
        bool relVal = TmServerIntegration.Messaging.AddIssueBtnVisible;
        GC.KeepAlive(this);
        return relVal;
    }

    public unsafe ushort* GetTerminologyForNoteBtn()
    {
        IntPtr ptr;
        ushort* relVal;

        ptr = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUni(TmServerIntegration.Messaging.TerminologyNote);
        relVal = NativeMethods._wcsdup((ushort*)ptr.ToPointer());
        System.Runtime.InteropServices.Marshal.FreeCoTaskMem(ptr);
        GC.KeepAlive(this);
        return relVal;
    }
    public bool GetNoteBtnVisible()
    {
        bool relVal = TmServerIntegration.Messaging.AddNoteBtnVisible;
        GC.KeepAlive(this);
        return relVal;
    }
    /// <summary>
    /// The path argument is only tested for null. The lookup itself uses the document path stored
    /// on the native object, converted as in Init.
    /// </summary>
    public unsafe ushort* GetLinkToScrollTo(ushort* path)
    {
        string res;
        string ewcParamPath = null;
        ushort* relVal;
        res = null;

        if (path == null)
        {
            relVal = null;
        }
        else
        {
            IntPtr ptr;
            relVal = null;
            ewcParamPath = "";
            res = "";

            ewcParamPath = UpdatePathForSeverFormat(new string((char*)_tmIntegWrapper->strPath));

            // A static call, so it does not go through this instance's integration object.
            BriroVanIntegration.GetLinkToScroll(ewcParamPath, out res);

            // An empty or whitespace-only result leaves relVal null, so native code gets null both
            // for a null path and for no link.
            if (!string.IsNullOrWhiteSpace(res))
            {
                ptr = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUni(res);
                relVal = NativeMethods._wcsdup((ushort*)ptr.ToPointer());
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(ptr);
            }
            GC.KeepAlive(this);
        }
        return relVal;
    }
    public bool GetHyperlinksBtnsVisible()
    {
        bool relVal = TmServerIntegration.Messaging.HyperlinkBtnsVisible;
        GC.KeepAlive(this);
        return relVal;
    }
    public bool GetCheckInOutBtnsVisible()
    {
        bool relVal = TmServerIntegration.Messaging.CheckInOutBtnsVisible;
        GC.KeepAlive(this);
        return relVal;
    }
    public bool GetCheckInBtnVisible()
    {
        bool relVal = TmServerIntegration.Messaging.CheckInBtnVisible;
        GC.KeepAlive(this);
        return relVal;
    }
    public bool GetCheckOutBtnVisible()
    {
        bool relVal = TmServerIntegration.Messaging.CheckOutBtnVisible;
        GC.KeepAlive(this);
        return relVal;
    }
    /// <summary>
    /// This count matches the length of the GetHyperlinksForWP array only if no create-link or
    /// delete-link event changes the list between the two calls.
    /// </summary>
    public int GetHyperlinkCountForWP()
    {
        List<HyperlinkData> links = null;
        int count, relVal;

        links = TmServerIntegration.Messaging.HyperlinksForWP;
        count = links.Count;
        GC.KeepAlive(this);
        relVal = count;
        return relVal;
    }
    /// <summary>
    /// The links as a native array of GetHyperlinkCountForWP entries. The array and its strings
    /// are allocated with AllocHGlobal, so the caller releases each with LocalFree.
    /// </summary>
    public unsafe UnHyperlinkData* GetHyperlinksForWP()
    {
        List<HyperlinkData> links = TmServerIntegration.Messaging.HyperlinksForWP;
        // One block of count × sizeof(UnHyperlinkData) bytes, filled in list order.
        UnHyperlinkData* relVal = (UnHyperlinkData*)System.Runtime.InteropServices.Marshal.AllocHGlobal(links.Count * sizeof(UnHyperlinkData));

        for (int index = 0; index < links.Count; index++)
        {
            // The bookmark is the link's identifier. OnDeleteLinkInDocument removes entries by
            // this same value.
            relVal[index].linkGuid = (ushort*)System.Runtime.InteropServices.Marshal.StringToHGlobalUni(links[index].Bookmark);
            relVal[index].label = (ushort*)System.Runtime.InteropServices.Marshal.StringToHGlobalUni(links[index].Label);
            // Icon names that are not recognized become MIMENO_WorkflowState_None.
            relVal[index].workflowState = ConvertWorkflowStateStringToMIMENO_Enum(links[index].WorkflowStateIcon);
        }
        GC.KeepAlive(this);
        return relVal;
    }
    public unsafe void NavigateToLinkInBrowser(ushort* linkGuid)
    {
        TmServerIntegration.RelayNavigateLink(new string((char*)linkGuid));
    }
    public unsafe ushort* GetWorkpaperId()
    {
        IntPtr ptr;
        ushort* relVal;

        ptr = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUni(TmServerIntegration.WorkpaperId);
        relVal = NativeMethods._wcsdup((ushort*)ptr.ToPointer());
        System.Runtime.InteropServices.Marshal.FreeCoTaskMem(ptr);
        GC.KeepAlive(this);
        return relVal;
    }
    public unsafe ushort* GetGroupId()
    {
        IntPtr ptr;
        ushort* relVal;

        ptr = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUni(TmServerIntegration.Messaging.GroupId);
        relVal = NativeMethods._wcsdup((ushort*)ptr.ToPointer());
        System.Runtime.InteropServices.Marshal.FreeCoTaskMem(ptr);
        GC.KeepAlive(this);
        return relVal;
    }
    public unsafe ushort* GetVersionMessage()
    {
        IntPtr ptr;
        ushort* relVal;

        ptr = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUni(TmServerIntegration.VersionMessage);
        relVal = NativeMethods._wcsdup((ushort*)ptr.ToPointer());
        System.Runtime.InteropServices.Marshal.FreeCoTaskMem(ptr);
        GC.KeepAlive(this);
        return relVal;
    }
    public bool GetIHaveDocCheckedOut()
    {
        bool relVal = TmServerIntegration.Messaging.IHaveDocCheckedOut;
        GC.KeepAlive(this);
        return relVal;
    }
    public bool GetServerSendsSaveAck()
    {
        bool relVal = TmServerIntegration.Messaging.ServerSendsSaveAck;
        GC.KeepAlive(this);
        return relVal;
    }
    /// <summary>
    /// The native path is converted to a string and passed through unchanged, with no rewriting as
    /// in Init; CheckInDocument does the same.
    /// </summary>
    public unsafe bool CheckOutDocument(ushort* path)
    {
        bool relVal = TmServerIntegration.CheckOutDocument(new string((char*)path));
        GC.KeepAlive(this);
        return relVal;
    }
    public unsafe bool CheckInDocument(ushort* path)
    {
        bool relVal = TmServerIntegration.CheckInDocument(new string((char*)path));
        GC.KeepAlive(this);
        return relVal;
    }
    /// <summary>
    /// Measures text with GDI+ and returns two sizes: the measured pixels, rounded up, and those
    /// pixels divided by a scale chosen from the DPI. The return value equals *width.
    /// </summary>
    public unsafe int GetStringSize(ushort* text, ushort* fontName, int fontHeight, int* width, int* height, int* widthActual, int* heightActual)
    {
        System.Drawing.Graphics graphics;
        System.Drawing.Bitmap bmp;
        System.Drawing.Font f = null;
        bmp = null;
        graphics = null;

        // Font(string, float) takes its size in points, so fontHeight is treated as a point size.
        f = new System.Drawing.Font(new string((char*)fontName), fontHeight);
        // A scratch 1000×2000 bitmap exists only to obtain a Graphics to measure with. Its size
        // does not limit the measurement.
        bmp = new System.Drawing.Bitmap(1000, 2000);
        graphics = System.Drawing.Graphics.FromImage(bmp);

        int vertical;
        System.Drawing.SizeF size = graphics.MeasureString(new string((char*)text), f);

        *widthActual = (int)Math.Ceiling(size.Width);
        *heightActual = (int)Math.Ceiling(size.Height);

        // DpiX is read before the Graphics is disposed. The variable named vertical holds that
        // horizontal DPI.
        vertical = (int)graphics.DpiX;
        graphics.Dispose();
        bmp.Dispose();
        f.Dispose();

        // Bands by DPI: below 120 uses 1.0, then 1.25, 1.5 from 144, 2.0 from 192, 2.5 from 240,
        // 3.0 from 288, 4.0 from 384 and 5.0 from 480. At 144 DPI a measured width of 151.2 gives
        // widthActual 152 and width (int)(152/1.5) = 101.
        if (vertical < 120)
        {
            *width = *widthActual;
            *height = *heightActual;
        }
        else if (vertical < 144)
        {
            *width = (int)((float)*widthActual / 1.25f);
            *height = (int)((float)*heightActual / 1.25f);
        }
        else if (vertical < 192)
        {
            *width = (int)((float)*widthActual / 1.5f);
            *height = (int)((float)*heightActual / 1.5f);
        }
        else if (vertical < 240)
        {
            *width = (int)((float)*widthActual / 2.0f);
            *height = (int)((float)*heightActual / 2.0f);
        }
        else if (vertical < 288)
        {
            *width = (int)((float)*widthActual / 2.5f);
            *height = (int)((float)*heightActual / 2.5f);
        }
        else if (vertical < 384)
        {
            *width = (int)((float)*widthActual / 3.0f);
            *height = (int)((float)*heightActual / 3.0f);
        }
        else if (vertical < 480)
        {
            *width = (int)((float)*widthActual / 4.0f);
            *height = (int)((float)*heightActual / 4.0f);
        }
        else
        {
            *width = (int)((float)*widthActual / 5.0f);
            *height = (int)((float)*heightActual / 5.0f);
        }

        GC.KeepAlive(this);
        return *width;
    }
    /// <summary>
    /// Looks up the id in the shared resource object and returns a _wcsdup copy, which the caller
    /// frees.
    /// </summary>
    public unsafe ushort* GetLabel(ushort* Id)
    {
        string id, value;
        CultureInfo culture;
        string forceLanguage;
        string temp = null;
        id = null;
        forceLanguage = null;
        culture = null;
        value = null;

        id = new string((char*)Id);

        // When SetLanguage has not run, labels come from en-US, or from whatever language the
        // override file names.
        if (tempBaseClassForResources == null)
        {
            temp = null;
            temp = "en-US";

            forceLanguage = OverrideLanguageCheck(temp);

            culture = new CultureInfo(forceLanguage);
            // Only the culture is supplied; the other arguments are null or empty.
            tempBaseClassForResources = new OfficeBaseClass(null, String.Empty, string.Empty, String.Empty, culture);
        }

        value = tempBaseClassForResources.GetLabelEx(id);

        ushort* relVal;
        IntPtr ptr = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUni(value);
        relVal = NativeMethods._wcsdup((ushort*)ptr.ToPointer());
        System.Runtime.InteropServices.Marshal.FreeCoTaskMem(ptr);
        GC.KeepAlive(this);
        return relVal;
    }
    public unsafe void ShowVersionMessage(ushort* versionMessage)
    {
        // Static call; this instance's state is not used.
        OfficeBaseClass.ShowVersionMessage(new string((char*)versionMessage));
    }
    /// <summary>
    /// Makes the resource object GetLabel reads in the given UI culture, unless the override file
    /// names another.
    /// </summary>
    public unsafe void SetLanguage(ushort* uiCulture)
    {
        CultureInfo culture = new CultureInfo(OverrideLanguageCheck(new string((char*)uiCulture)));
        tempBaseClassForResources = new OfficeBaseClass(null, String.Empty, string.Empty, String.Empty, culture);
        GC.KeepAlive(this);
    }
    /// <summary>
    /// Shows the please-wait window over the window found by class and name.
    /// </summary>
    public unsafe void ShowPleaseWaitWindow(ushort* windowClassName, ushort* windowName)
    {
        PleaseWait.ShowWindow(IntPtr.Zero, new string((char*)windowClassName), new string((char*)windowName));
        GC.KeepAlive(this);
    }
    public void HidePleaseWaitWindow()
    {
        PleaseWait.HideWindow();
        GC.KeepAlive(this);
    }
    /// <summary>
    /// Only the first call creates and starts the timer. After StopTrackSavedFlagTimer the field
    /// stays set, so a later call here does not start it again. StartHeartbeatTimer works the same
    /// way.
    /// </summary>
    public unsafe void StartTrackSavedFlagTimer()
    {
        if (TrackSavedFlagTimer == null)
        {
            // CustomTimer receives the native pointer with a 250 ms interval, and Elapsed is
            // handled by a static NativeMethods member. With AutoReset set, Elapsed fires
            // repeatedly on thread-pool threads.
            TrackSavedFlagTimer = new CustomTimer(250.0, _tmIntegWrapper);

            TrackSavedFlagTimer.AutoReset = true;
            TrackSavedFlagTimer.Elapsed += NativeMethods.OnTrackSavedFlagTimerElapsed;
            TrackSavedFlagTimer.Start();
        }
        GC.KeepAlive(this);
    }
    public void StopTrackSavedFlagTimer()
    {
        if (TrackSavedFlagTimer != null)
        {
            TrackSavedFlagTimer.Stop();
        }
        GC.KeepAlive(this);
    }
    public void StartHeartbeatTimer()
    {
        if (HeartbeatTimer == null)
        {
            // The interval comes from OfficeBaseClass.HeartbeatTimerDuration, and this timer
            // carries the integration object rather than the native pointer.
            HeartbeatTimer = new CustomTimer(OfficeBaseClass.HeartbeatTimerDuration, TmServerIntegration);

            HeartbeatTimer.AutoReset = true;
            HeartbeatTimer.Elapsed += NativeMethods.OnHeartbeatTimerElapsed;
            HeartbeatTimer.Start();
        }
        GC.KeepAlive(this);
    }
    public void StopHeartbeatTimer()
    {
        if (HeartbeatTimer != null)
        {
            HeartbeatTimer.Stop();
        }
        GC.KeepAlive(this);
    }
    /// <summary>
    /// Each command converts its native string and passes it straight to the integration; nothing
    /// is returned to native code.
    /// </summary>
    public unsafe void AddIssue(ushort* tempPlaceholder)
    {
        TmServerIntegration.AddIssue(new string((char*)tempPlaceholder));
    }
    public unsafe void AddNote(ushort* tempPlaceholder)
    {
        TmServerIntegration.AddNote(new string((char*)tempPlaceholder));
    }
    public unsafe void Paste(ushort* tempPlaceholder)
    {
        TmServerIntegration.Paste(new string((char*)tempPlaceholder));
    }
    public unsafe void Copy(ushort* tempPlaceholder)
    {
        TmServerIntegration.Copy(new string((char*)tempPlaceholder));
    }
    public unsafe void DeleteLink(ushort* linkGuid)
    {
        TmServerIntegration.DeleteLink(new string((char*)linkGuid));
    }
    /// <summary>
    /// Native code answers whether the application is blocked. With no native object the answer is
    /// false.
    /// </summary>
    public unsafe bool OnIsBlocked()
    {
        bool relVal;
        if (_tmIntegWrapper != null)
        {
            relVal = NativeMethods.IsBlocked(_tmIntegWrapper, _tmIntegWrapper);
            GC.KeepAlive(this);
            return relVal;
        }
        else
        {
            GC.KeepAlive(this);
            return false;
        }
    }
    /// <summary>
    /// The auto-update starts only when native code returns true. Every such event starts a new
    /// worker.
    /// </summary>
    public unsafe bool OnServerInitComplete()
    {
        bool initComplete;
        if (_tmIntegWrapper != null)
        {
            initComplete = NativeMethods.ServerInitComplete(_tmIntegWrapper, _tmIntegWrapper);
            if (initComplete)
            {
                StartAutoUpdate();
            }
            return initComplete;
        }
        else
        {
            return false;
        }
    }
    /// <summary>
    /// The failure message is copied to native memory before the pointer check and is handed over
    /// only when the native object exists.
    /// </summary>
    public unsafe void OnDocumentCheckedOut(bool docWasCheckedOut, string failureMessage)
    {
        ushort* ptr;
        IntPtr temp = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUni(failureMessage);
        ptr = NativeMethods._wcsdup((ushort*)temp.ToPointer());
        System.Runtime.InteropServices.Marshal.FreeCoTaskMem(temp);
        if (_tmIntegWrapper != null)
        {
            NativeMethods.DocumentCheckedOut(_tmIntegWrapper, _tmIntegWrapper, docWasCheckedOut, ptr);
        }
    }
    public unsafe void OnDocumentCheckedIn()
    {
        if (_tmIntegWrapper != null)
        {
            NativeMethods.DocumentCheckedIn(_tmIntegWrapper, _tmIntegWrapper);
        }
    }
    /// <summary>
    /// A link made for this working paper joins its links, which the plug-in reads with
    /// GetHyperlinksForWP. A link without a bookmark is refused.
    /// </summary>
    public bool OnCreateLinkInDocument(HyperlinkData linkData)
    {
        // A null or empty bookmark is refused and the list is left unchanged. Accepted links are
        // marked visible before they are added.
        if (String.IsNullOrEmpty(linkData.Bookmark))
        {
            return false;
        }
        linkData.IsVisible = true;
        TmServerIntegration.Messaging.HyperlinksForWP.Add(linkData);
        GC.KeepAlive(this);
        return true;
    }
    /// <summary>
    /// Hands native code the localized "ClientNotResponding" text, as OnServerMessage does with the
    /// server's messages.
    /// </summary>
    public unsafe bool OnClientNotResponding()
    {
        ushort* ptr;
        // The text comes from the static label lookup, not from the per-instance resource object
        // used by GetLabel.
        IntPtr temp = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUni(OfficeBaseClass.GetLabelExStatic("ClientNotResponding"));
        ptr = NativeMethods._wcsdup((ushort*)temp.ToPointer());
        System.Runtime.InteropServices.Marshal.FreeCoTaskMem(temp);
        if (_tmIntegWrapper != null)
        {
            NativeMethods.ServerMessage(_tmIntegWrapper, _tmIntegWrapper, ptr);
        }
        GC.KeepAlive(this);
        return true;
    }
    public unsafe void OnSetAddinFocus()
    {
        if (_tmIntegWrapper != null)
        {
            NativeMethods.SetAddinFocus(_tmIntegWrapper, _tmIntegWrapper);
        }
        GC.KeepAlive(this);
    }
    public unsafe void OnSetBrowserFocus()
    {
        if (_tmIntegWrapper != null)
        {
            NativeMethods.SetBrowserFocus(_tmIntegWrapper, _tmIntegWrapper);
        }
        GC.KeepAlive(this);
    }
    /// <summary>
    /// Native code decides whether the clipboard is empty; with no native object the answer is
    /// false.
    /// </summary>
    public unsafe bool OnClipboardEmpty()
    {
        bool relVal;
        if (_tmIntegWrapper != null)
        {
            relVal = NativeMethods.ClipboardEmpty(_tmIntegWrapper, _tmIntegWrapper);
            GC.KeepAlive(this);
            return relVal;
        }
        else
        {
            GC.KeepAlive(this);
            return false;
        }
    }
    /// <summary>
    /// The link identifier is copied to native memory, and native code reports whether the jump
    /// succeeded.
    /// </summary>
    public unsafe bool OnJumpToItemInDocument(string linkGuid)
    {
        bool relVal;
        ushort* ptr;
        IntPtr temp = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUni(linkGuid);
        ptr = NativeMethods._wcsdup((ushort*)temp.ToPointer());
        System.Runtime.InteropServices.Marshal.FreeCoTaskMem(temp);
        if (_tmIntegWrapper != null)
        {
            relVal = NativeMethods.JumpToItemInDocument(_tmIntegWrapper, _tmIntegWrapper, ptr);
            GC.KeepAlive(this);
            return relVal;
        }
        else
        {
            GC.KeepAlive(this);
            return false;
        }
    }
    /// <summary>
    /// A deleted link leaves the working paper's links, as a created one joins them, before native
    /// code hears of it.
    /// </summary>
    public unsafe bool OnDeleteLinkInDocument(string linkGuid)
    {
        bool relVal;
        ushort* uptr;
        // RemoveAll drops every entry with this bookmark, duplicates included. No match is not an
        // error, and removal happens even when the native object is null.
        TmServerIntegration.Messaging.HyperlinksForWP.RemoveAll(link => link.Bookmark == linkGuid);
        IntPtr temp = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUni(linkGuid);
        uptr = NativeMethods._wcsdup((ushort*)temp.ToPointer());
        System.Runtime.InteropServices.Marshal.FreeCoTaskMem(temp);
        if (_tmIntegWrapper != null)
        {
            relVal = NativeMethods.DeleteLinkInDocument(_tmIntegWrapper, _tmIntegWrapper, uptr);
            GC.KeepAlive(this);
            return relVal;
        }
        else
        {
            GC.KeepAlive(this);
            return false;
        }
    }

    /// <summary>
    /// Turns a server code into localized text before passing it to native code.
    /// </summary>
    public unsafe void OnServerMessage(ServerMessageCode messageCode, ServerMessageLevel msgLevel, string errorMsg)
    {
        string delMsg = null;
        delMsg = OfficeBaseClass.GetLabelEx(messageCode);

        // Only the communication-failure code takes the server's error text. It fills the label's
        // format slot: a label "Failed: {0}" with "timeout" becomes "Failed: timeout". For other
        // codes errorMsg is dropped.
        if (messageCode == ServerMessageCode.ClientServerCommErrorFailure)
        {
            if (!string.IsNullOrWhiteSpace(errorMsg))
            {
                delMsg = string.Format(delMsg, errorMsg);
            }
        }

        ushort* ptr;
        IntPtr temp = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUni(delMsg);
        ptr = NativeMethods._wcsdup((ushort*)temp.ToPointer());
        System.Runtime.InteropServices.Marshal.FreeCoTaskMem(temp);

        if (_tmIntegWrapper != null)
        {
            NativeMethods.ServerMessage(_tmIntegWrapper, _tmIntegWrapper, ptr);
        }
    }
    public unsafe void OnSaveAck()
    {
        if (_tmIntegWrapper != null)
        {
            NativeMethods.SaveAck(_tmIntegWrapper, _tmIntegWrapper);

        }
        GC.KeepAlive(this);
    }
    /// <summary>
    /// Each call overwrites the field with a fresh worker.
    /// </summary>
    public void StartAutoUpdate()
    {
        _backgroundWorkerAutoUpdate = new System.ComponentModel.BackgroundWorker();
        _backgroundWorkerAutoUpdate.DoWork += BackgroundWorkerAutoUpdate_DoWork;
        _backgroundWorkerAutoUpdate.RunWorkerCompleted += BackgroundWorkerAutoUpdate_RunWorkerCompleted;
        _backgroundWorkerAutoUpdate.RunWorkerAsync();
        GC.KeepAlive(this);
    }
    /// <summary>
    /// Runs on a thread-pool thread; the result is kept in a field for RunWorkerCompleted to read.
    /// </summary>
    public void BackgroundWorkerAutoUpdate_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
    {
        _autoUpdateSuccess = TmServerIntegration.Messaging.RunAutoUpdateAddInProcess();
        GC.KeepAlive(this);
    }
    /// <summary>
    /// BackgroundWorker raises this on the synchronization context captured at RunWorkerAsync, or
    /// on a pool thread when there is none.
    /// </summary>
    public void BackgroundWorkerAutoUpdate_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
    {
        OfficeBaseClass.NotifyUserOfAutoUpdate(_autoUpdateSuccess);
        GC.KeepAlive(this);
    }
    public string UpdatePathForSeverFormat(string path)
    {
        string directoryPath;
        string tempEWCPath = null;
        string fileName;
        string forSearch = null;
        directoryPath = null;
        fileName = null;
        tempEWCPath = null;

        // Only paths longer than two characters that begin with two backslashes are treated as
        // server paths.
        if (path.Length > 2 && path[0] == '\\' && path[1] == '\\')
        {
            if (path.Contains("@SSL"))
            {
                forSearch = path.Replace("@SSL", "");
                tempEWCPath = "https:" + forSearch;
            }
            else
            {
                tempEWCPath = "http:" + path;
            }
        }
        else
        {
            tempEWCPath = path;
        }
        // GetDirectoryName collapses the doubled leading slash after the scheme, so
        // "http:\\srv\dir" comes back as "http:\srv\dir". The checks below put the second slash
        // back.
        // Mono mend: '\' separates paths only on Windows; elsewhere the path is split at '/' and
        // the directory comes back with '\', as on Windows.
        bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
        directoryPath = windows ? System.IO.Path.GetDirectoryName(tempEWCPath) : System.IO.Path.GetDirectoryName(tempEWCPath.Replace('\\', '/')).Replace('/', '\\');
        fileName = System.IO.Path.GetFileName(windows ? tempEWCPath : tempEWCPath.Replace('\\', '/'));

        // Every "@" left in the directory part, for example a port separator, becomes ":". The
        // file name is left as it is.
        if (directoryPath.Contains("@"))
        {
            directoryPath = directoryPath.Replace("@", ":");
        }
        if (directoryPath.Contains(@"https:\") && !directoryPath.Contains(@"https:\\"))
        {
            directoryPath = directoryPath.Replace(@"https:\", @"https:\\");
        }
        if (directoryPath.Contains(@"http:\") && !directoryPath.Contains(@"http:\\"))
        {
            directoryPath = directoryPath.Replace(@"http:\", @"http:\\");
        }
        // The parts are joined with a backslash and then every backslash becomes "/", so the
        // result uses only forward slashes.
        tempEWCPath = directoryPath + @"\" + fileName;
        tempEWCPath = tempEWCPath.Replace(@"\", "/");
        GC.KeepAlive(this);
        return tempEWCPath;
    }
    /// <summary>
    /// Maps exact, case-sensitive icon names. Null and any other string give None.
    /// </summary>
    public MIMENO_WorkflowState ConvertWorkflowStateStringToMIMENO_Enum(string state)
    {
        MIMENO_WorkflowState returnState;
        returnState = MIMENO_WorkflowState.MIMENO_WorkflowState_None;

        if (state == "icoNotStarted")
        {
            returnState = MIMENO_WorkflowState.MIMENO_WorkflowState_NotStarted;
        }
        else if (state == "icoInProgress")
        {
            returnState = MIMENO_WorkflowState.MIMENO_WorkflowState_InProgress;
        }
        else if (state == "icoCompleted")
        {
            returnState = MIMENO_WorkflowState.MIMENO_WorkflowState_Completed;
        }
        else if (state == "icoImplemented")
        {
            returnState = MIMENO_WorkflowState.MIMENO_WorkflowState_Implemented;
        }
        else if (state == "icoReviewed")
        {
            returnState = MIMENO_WorkflowState.MIMENO_WorkflowState_Reviewed;
        }
        else if (state == "icoClosed")
        {
            returnState = MIMENO_WorkflowState.MIMENO_WorkflowState_Closed;
        }
        else if (state == "icoIssued")
        {
            returnState = MIMENO_WorkflowState.MIMENO_WorkflowState_Issued;
        }
        else
        {
            returnState = MIMENO_WorkflowState.MIMENO_WorkflowState_None;
        }
        GC.KeepAlive(this);
        return returnState;
    }
    /// <summary>
    /// When the override file exists, its letters, digits and hyphens replace the requested
    /// language, whatever was asked. A file holding "fr-FR" plus a line break yields "fr-FR".
    /// Without the file, lang comes back unchanged.
    /// </summary>
    public string OverrideLanguageCheck(string lang)
    {
        string[] paths;
        string forceLanguage, checkForAltLanguageFile;
        int index;
        forceLanguage = null;
        checkForAltLanguageFile = null;

        // The file is looked for in a fixed subfolder of the machine-wide application data folder.
        paths = new string[] { Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"BriroVan\Integration\BriroVan.Integration.AdobeLang.txt" };
        checkForAltLanguageFile = System.IO.Path.Combine(paths);
        if (System.IO.File.Exists(checkForAltLanguageFile))
        {
            forceLanguage = System.IO.File.ReadAllText(checkForAltLanguageFile);
            lang = string.Empty;
            for (index = 0; index < forceLanguage.Length; index++)
            {
                char curChar = forceLanguage[index];
                if (Char.IsLetterOrDigit(curChar) || curChar == '-')
                {
                    lang = lang + curChar;
                }
            }
            LogDebug("PDFAddIn", checkForAltLanguageFile);
            LogDebug("PDFAddIn", lang);
            GC.KeepAlive(this);
            return lang;
        }
        return lang;
    }
    /// <summary>
    /// Writes the message as given; the pointer overloads below add a thread prefix.
    /// </summary>
    public static void LogDebug(string filename, string message)
    {
        if (logger == null)
        {
            logger = BriroVan.LoggerAddInLite.LoggingFactory.GetInstance();
        }
        logger.Logger.DebugLog(filename, message);
    }
    /// <summary>
    /// Prefixes the managed thread id in braces: on thread 7, "Saved" is logged as "{7} Saved".
    /// </summary>
    public static unsafe void LogDebug(ushort* filename, ushort* message)
    {
        string temp;
        if (logger == null)
        {
            logger = BriroVan.LoggerAddInLite.LoggingFactory.GetInstance();
        }
        int currThreadId;
        currThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
        temp = new string((char*)message);
        temp = "{" + currThreadId.ToString() + "}" + " " + temp;
        logger.Logger.DebugLog(new string((char*)filename), temp);
    }
    /// <summary>
    /// Same prefixing as the debug overload, written at information level.
    /// </summary>
    public static unsafe void LogInformation(ushort* filename, ushort* message)
    {
        string temp;
        if (logger == null)
        {
            logger = BriroVan.LoggerAddInLite.LoggingFactory.GetInstance();
        }
        int currThreadId;
        currThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
        temp = new string((char*)message);
        temp = "{" + currThreadId.ToString() + "}" + " " + temp;
        logger.Logger.InfoLog(new string((char*)filename), temp);
    }
    /// <summary>
    /// Same prefixing, written at error level.
    /// </summary>
    public static unsafe void LogError(ushort* filename, ushort* message)
    {
        string temp;
        if (logger == null)
        {
            logger = BriroVan.LoggerAddInLite.LoggingFactory.GetInstance();
        }
        int currThreadId;
        currThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
        temp = new string((char*)message);
        temp = "{" + currThreadId.ToString() + "}" + " " + temp;
        logger.Logger.ErrorLog(new string((char*)filename), temp);
    }
}
