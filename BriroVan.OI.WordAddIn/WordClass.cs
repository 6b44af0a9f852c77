using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools;
using Microsoft.Win32;
using BriroVan.Models;
using BriroVan.OfficeCommon.Resources;
using BriroVan.OfficeCommon.Resources.Resources;
using BriroVan.OI.OfficeCommon;
using BriroVan.Web.Interfaces;
using WordAddIn1;
using MsoTriState = Microsoft.Office.Core.MsoTriState;

namespace BriroVan.OI.WordAddIn
{
    // Word Add-In BriroVan Object
    /// <summary>
    /// the WordClass object references the Office Word primary interop library.
    /// The Microsoft.Office.Interop.Word.DLL must be referenced in the BriroVan.OI.OfficeCommon project
    /// </summary>
    public class WordClass : OfficeBaseClass
    {
        #region Members

        private Microsoft.Office.Interop.Word.Document _document;
        private ThisAddIn _addInInst = Globals.ThisAddIn;
        private IntPtr _hWnd;
        private WdProtectionType docProtectionType;
        public bool DocIsNonEditable { get; private set; }

        /// <summary>
        /// Hack to reload the docuement if it's dead
        /// </summary>
        public Microsoft.Office.Interop.Word.Document document
        {
            get
            {
                try
                {
                    // Touching Name is a cheap liveness probe; a disconnected COM proxy throws
                    // here, which sends us to look the document up again by path plus name.
                    _ = _document.Name;
                } 
                catch (Exception ex)
                {
                    LogDebug("WordClass.document_get caught exception, getting a new document reference from Word", ex);
                    if (_addInInst != null)
                    {
                        // Re-binds to the open document whose Path + Name equals TMDocPath + Name.
                        // If none matches, the old proxy is kept and returned, so callers can
                        // still get a dead reference.
                        foreach (Microsoft.Office.Interop.Word.Document doc in _addInInst.Application.Documents)
                        {
                            // Path carries no trailing separator, so this concatenation only
                            // matches when TMDocPath was stored the same way, as doc.Path from the
                            // constructor.
                            if ((doc.Path + doc.Name) == (TMDocPath + Name))
                            {
                                _document = doc;
                            }
                        }
                    }
                }
                return _document;
            }
            set => _document = value;
        }

        public bool IsConnected => true;

        internal WordClassHelpers wordHelpers;
        const uint RPC_E_SERVERCALL_RETRYLATER = 0x8001010A;

        #endregion

        #region Members for hyperlink handling
        static internal object AccessLock = new object();
        #endregion

        #region File Properties, Methods, Event Handlers, & Utilities

        /// <summary>
        /// Initializes second part of object after construction 
        /// </summary>
        /// <param name="doc">BriroVan document object</param>
        /// <param name="guid">BriroVan object guid</param>
        /// <param name="name">BriroVan document name</param>
        public WordClass(Microsoft.Office.Interop.Word.Document doc, String guid, String name)
            : base(null, guid, name, doc.Path)
        {
            // Create reference to the application's host (the Word application) for the events that are fired
            document = doc;
            ((DocumentEvents2_Event)doc).Close += docEvent_Close;
            _hWnd = IntPtr.Zero;
            wordHelpers = new WordClassHelpers();

            LogInformation($"Loaded Word Document {TMDocPath}{name} {guid}");
        }

        /// <summary>
        /// called when the docEvent_Close event occurs so that we can close the object
        /// </summary>
        private void docEvent_Close()
        {
            try
            {
                CloseDocument();
            }
            catch (Exception ex)
            {
                LogError($"WordClass.docEvent_Close caught an exception, ex: {ex.Message}");
            }
        }

        /// <summary>
        /// Timer used to check if we're ready to CheckIn/CheckOut because the document is saved
        /// </summary>
        protected override void TrackSavedFlagTimer_Elapsed(object sender, EventArgs e)
        {
            try
            {
                //// ** TO WORK AROUND OFFICE 2013 ISSUE WITH THE doc.Saved == false AFTER A SAVE
                //// wait a bit for the office App to change the saved flag back to false to indicate
                //// that there are unsaved changes
                if (TrackSavedFlagTimer != null)
                {
                    TrackSavedFlagTimer.Stop();
                    // A Tag containing "PromptForCheckOut" turns this tick into a wait for a
                    // save-as to finish rather than a watch for new edits.
                    bool promptForCheckOutInProgress = TrackSavedFlagTimer.Tag?.ToString().IndexOf("PromptForCheckOut") >= 0;

                    // In normal tracking a dirty document is reported once and the timer stays
                    // stopped. While a checkout prompt is pending, a dirty document only means the
                    // save-as has not landed yet, so the timer keeps polling.
                    if (!document.Saved)
                    {
                        if (!promptForCheckOutInProgress)
                        {
                            TrackSavedWentDirty();
                        }
                        else
                        {
                            TrackSavedFlagTimer.Start();
                            return;
                        }
                    }
                    else if (!promptForCheckOutInProgress)
                    {
                        TrackSavedFlagTimer.Start();
                        return;
                    }
                    else
                    {
                        // Clean while a prompt is pending means the save-as has written the file,
                        // so wrap it up and close.
                        SaveAsCompleted();
                    }
                }
            }
            catch (Exception ex)
            {
                LogInformation("WordClass.TrackSavedFlagTimer_Elapsed caught an exception, ", ex);
                // on error restart the tick if it stopped
                TrackSavedFlagTimer.Start();
            }
        }

        private void SaveAsCompleted()
        {
            // CompletedSaveAs guards the metadata update, but document.Close() below runs on every
            // call while the flag is still false.
            if(CompletedSaveAs == false)
            {
                // A different path or name from the original key means the user really saved under
                // a new location.
                if (OriginalDictKey != (document.Path + document.Name))
                {
                    CompletedSaveAs = true;
                    // Clearing the Tag stops later ticks from treating the timer as waiting on the
                    // prompt.
                    TrackSavedFlagTimer.Tag = null;

                    // Removing the original name from the original key leaves the folder. This
                    // assumes the name does not also occur inside the folder path, since Replace
                    // removes every occurrence.
                    string oldPath = OriginalDictKey.Replace(OriginalName, "");
                    if (!AgentDeferredCheckInInProgress && BriroVan.Web.Interfaces.IntegrationHelper.IsUsingIntegrationAgent(Path.Combine(oldPath, OriginalName)))
                    {
                        var md = BriroVan.Web.Interfaces.FileMetadataHelper.LoadMetadata(Path.Combine(oldPath, OriginalName) + ".json");
                        md.Status = FileEventStatus.Complete;
                        FileMetadataHelper.SaveMetadata(md);
                    }
                }

                document.Close();
            }
        }
        #endregion

        #region Menu Button Event Handlers

        /// <summary>
        /// Closes the current document.
        /// </summary>
        internal bool CloseDocument()
        {
            bool ret = true;
            try
            {
                LogDebug($"WordClass.CloseDocument -- Begin");
                // Timers and callbacks are stopped first so that no tick or event reaches a
                // document that is closing.
                StopTimers();
                RemoveCallbackEvents();
                if (_addInInst != null)
                {
                    // Notifying the add-in host keeps it from closing this document a second time
                    // when Word itself is shutting down.
                    CloseTaskPanes(_addInInst.CustomTaskPanes);
					//if Word is closed by user action and one session is exited, the interface will try to close a second time
                    _addInInst.DocumentHasClosed(TMDocPath, Name);
                }

                // Hidden links are shown again before the document goes away, because hiding sets
                // the Hidden font on the link images and would otherwise persist.
                if (areLinksHidden == true)
                {
                    OnShowHideLinksBtn(false);
                }
            }
            catch (Exception ex)
            {
                // On failure the BriroVan buttons are disabled, because the object may be half
                // torn down.
                BriroVanButtonsEnable = false;
                ShowException(ex);
                ret = false;
            }
            finally
            {
                LogDebug($"WordClass.CloseDocument -- End for WP {TMDocPath + Name} success == {ret}");
            }
            return ret;
        }

        /// <summary>
        /// Browser reads the document to load into REW, attaches in this case
        /// client requests to work around Word saving during the attach process
        /// </summary>
        public override void OnDocumentCheckedIn()
        {
            try
            {
                LogDebug($"WordClass.OnDocumentCheckedIn Begin");
                // setBrowserFocusReceived will be true if the code on the javascript side was called which 
                // is when the REW window got focus with a call to SetClientDocumentIsReady.
                // At the point REW is opened the doc is checked in, but if we close the doc in 
                // OnDocumentCheckedIn before the javascript is called to get focus we'll fail opening the doc
                // because we'll get code 4 (FileOpenCanceled), So also listen for when the javascript
                // is called.
                if (!setBrowserFocusReceived)
                {
                    if (BrowserFocusReceivedTimer == null)
                    {
                        // The Windows Forms timer must be created on the UI thread so that its
                        // Tick runs there; Send blocks until it is created.
                        TheWindowsFormsSynchronizationContext.Send(new SendOrPostCallback(delegate (object state)
                        {
                            BrowserFocusReceivedTimer = new System.Windows.Forms.Timer
                            {
                                Interval = 250,
                                Enabled = true
                            };
                            BrowserFocusReceivedTimer.Tick += new EventHandler(this.BrowserFocusTimerTick);
                        }), null);
                    }
                    // The close is deferred: BrowserFocusTimerTick calls this method again once
                    // setBrowserFocusReceived becomes true, every 250 ms.
                    return;
                }
                else
                {
                    // The focus signal has arrived, so any pending poll timer is dropped before
                    // the document is closed.
                    if (BrowserFocusReceivedTimer != null)
                    {
                        BrowserFocusReceivedTimer.Enabled = false;
                        BrowserFocusReceivedTimer = null;
                    }
                }

                // Closing before the browser-side focus call would make the later open fail with
                // FileOpenCanceled, as described above.
                document.Close();
            }
            catch (Exception ex)
            {
                LogError("WordClass.OnDocumentCheckedIn caught an exception: ", ex);
            }
            LogDebug($"WordClass.OnDocumentCheckedIn End");
        }
        private void BrowserFocusTimerTick(object sender, EventArgs e)
        {
            if (setBrowserFocusReceived)
            {
                // The timer is nulled before re-entering OnDocumentCheckedIn so that the re-entry
                // takes the close path instead of creating another timer.
                BrowserFocusReceivedTimer?.Stop();
                BrowserFocusReceivedTimer = null;
                OnDocumentCheckedIn();
            }
        }

        #endregion /Menu Button Event Handlers

        #region Hyperlink Functions
        public override bool OnCopyForHyperlinkBtn()
		{
			try
			{
                if (!base.OnCopyForHyperlinkBtn())
                {
                    return false;
                }
                string strBookmarkId = string.Empty;

                // A read-only document cannot take a new bookmark, so an empty bookmark id is sent
                // and the link is made without an anchor.
                if (!document.ReadOnly)
                {
                    //// ** create a bookmark at the cursor location where the hyperlink is to be pasted
                    strBookmarkId = wordHelpers.CreateBookmark(document);
                }
                SendCopyLinkBtnToServer(strBookmarkId);
            }
            catch (Exception ex)
            {
                LogError("WordClass.OnCopyForHyperlinkBtn caught an exception: ", ex);
            }
			return true;
		}
         
        
        public override bool OnPasteHyperlinkBtn()
		{
			try
			{
                if (!base.OnPasteHyperlinkBtn())
                {
                    return false;
                }
                string strBookmarkId = string.Empty;
                if (!document.ReadOnly)
                {
                    //// if the workpaper is in reader protected selection mode we can't create bookmarks
                    //// ** create a bookmark at the cursor location where the hyperlink is to be pasted
                    strBookmarkId = wordHelpers.CreateBookmark(document);
                }
                SendPasteLinkBtnToServer(strBookmarkId);
            }
            catch (Exception ex)
            {
                LogError("WordClass.OnPasteHyperlinkBtn caught an exception: ", ex);
            }
			return true;
		}

        public override bool OnAddIssueBtn()
		{
			try
			{
                if (!base.OnAddIssueBtn())
                {
                    return false;
                }
                LogDebug($"WordClass.OnAddIssueBtn Begin");

                string strBookmarkId = string.Empty;

                if (!document.ReadOnly)
                {
                    //// ** create a bookmark at the cursor location where the hyperlink is to be pasted
                    strBookmarkId = wordHelpers.CreateBookmark(document);
                }

                AddIssue(strBookmarkId);
            }
            catch (Exception ex)
            {
                LogError("WordClass.OnAddIssueBtn caught exception", ex);
            }

            LogDebug($"WordClass.OnAddIssueBtn End");
            return true;
        }


        public override bool OnAddNoteBtn()
		{
			try
			{
                if (!base.OnAddNoteBtn())
                {
                    return false;
                }
                LogDebug($"WordClass.OnAddNoteBtn Begin");

                string strBookmarkId = string.Empty;

                if (!document.ReadOnly)
                {
				    //// ** create a bookmark at the cursor location where the hyperlink is to be pasted
				    strBookmarkId = wordHelpers.CreateBookmark(document);
                }

				AddNote(strBookmarkId);
			}
			catch(Exception ex)
			{
                LogError("WordClass.OnAddNoteBtn caught exception", ex);
			}

            LogDebug($"WordClass.OnAddNoteBtn End");
            return true;
        }

        /// <summary>
        /// Drops the object, this will cause the object to paste in word and contain hyperlink data / image
        /// </summary>
        /// <param name="objectType">Enum object type</param>
        /// <param name="workflowIcon">The value for the workflow state icon</param>
        /// <param name="label">The text for the label of the image</param>
        /// <param name="location">Location to drop the image, Loc</param>
        /// <param name="linkGuid">GUID for the link, this is used to when clicking the image to know which URL to go too</param>
        /// <param name="documentExt">Document extension</param>
        /// <param name="isVisible">True if the label is visible</param>
        /// <param name="updatingExistingLink">If the user was dragging to update the existing link</param>
        /// <param name="tooltip">
        /// this param is used when the label is hidden, i.e., isVisible == false, 
        /// this value contains the token to replace - comes from finding links 
        /// with ordinality == 1 which must be set to the same.
        /// </param>
        public override bool DropHyperlinkObject(TmObjectType objectType, string workflowIcon, string label, string location,
            string linkGuid, string documentExt, bool isVisible = true, bool updatingExistingLink = false, string tooltip = "")
        {
            LogDebug("WordClass.DropHyperlinkObject Begin");
            bool dropped = false;
            try
            {
                // Read-only documents only accept drops that replace an existing link, which is
                // how UpdateHyperlinkLabels refreshes images.
                if(document.ReadOnly && !updatingExistingLink)
                {
                    return false;
                }
                string fileName = "";
                if (workflowIcon == null)
                {
                    workflowIcon = "";
                }
                // Hidden links always use the localized generic label and tooltip, falling back to
                // the resource value when the server label is empty. Any caller-supplied label or
                // tooltip is overwritten.
                if (!isVisible)
                {
                    label = GetLabelEx(nameof(LocalizedResources.BriroVanHyperlink));
                    if (string.IsNullOrEmpty(label))
                    {
                        label = LocalizedResources.BriroVanHyperlink;
                    }
                    tooltip = GetLabelEx(nameof(LocalizedResources.BriroVanHyperlinkProtectedToolTip));
                    if (string.IsNullOrEmpty(tooltip))
                    {
                        tooltip = LocalizedResources.BriroVanHyperlinkProtectedToolTip;
                    }
                }

                fileName = CreateHyperlinkImage(objectType, workflowIcon, label, documentExt, linkGuid, isVisible);
                // With no image file there is nothing to insert, so the drop is reported as not
                // done.
                if (string.IsNullOrWhiteSpace(fileName))
                {
                    return false;
                }
                // AccessLock serializes changes to the document's hyperlinks across instances,
                // because it is static and shared with OnRemoveHyperlink.
                lock (AccessLock)
                {
                    dropped = InsertHyperlinkObject(linkGuid, fileName, label, location, objectType, workflowIcon, documentExt, isVisible, toolTip: tooltip);
                }

                LogDebug("WordClass.DropHyperlinkObject after InsertHyperlinkObject");
                // The temporary image is deleted after insertion, whether or not the insert
                // succeeded. If the insert throws, the file is left behind.
                if (!string.IsNullOrEmpty(fileName))
                {
                    File.Delete(fileName);
                }
            }
            catch (Exception ex)
            {
                LogError("WordClass.DropHyperlinkObject caught exception ", ex);
            }

            LogDebug("WordClass.DropHyperlinkObject end");
            return dropped;
        }

        /// <summary>
        /// Make the hyperlink in the document visible.  It'll scroll to the hyperlink and select it
        /// </summary>
        /// <returns></returns>
        public override bool OnJumpToItemInDocument()
        {
            string linkGuid = null;
            try
            {
                LogDebug("WordClass.OnJumpToItemInDocument start");
                string docName = document.Path + @"\" + document.Name;

                // GetLinkToScroll supplies the link to show. The navigation only runs when it
                // returns true and a non-blank guid.
                if (GetLinkToScroll(docName, out linkGuid) && !string.IsNullOrWhiteSpace(linkGuid))
                {
                    return this.OnJumpToItemInDocument(linkGuid);
                }
            }
            catch (Exception ex)
            {
                LogError("WordClass.OnJumpToItemInDocument() caught an exception ex: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Linkguid is the bookmark, find the bookmark in the document and make it visible
        /// </summary>
        /// <param name="linkGuid"></param>
        public override bool OnJumpToItemInDocument(string linkGuid)
        {
            LogDebug("WordClass.OnJumpToItemInDocument Begin, linkGuid = " + linkGuid);
            bool success = true;
            try
            {
                // Word sometimes isn't able to handle the bookmark manipulation as soon as the document is opened
                // so if we're blocked set delayedLinkGuid and start the jumpToItemTimer to search for the link
                // when the UI isn't blocked
                if (IsBlocked())
                {
                    this.LogDebug("WordClass.OnJumpToItemInDocument is blocked setting delayed navigation timer");
                    delayedLinkGuid = linkGuid;
                    // The Windows Forms timer is created on the UI thread. An existing timer is
                    // reused, so repeated blocked calls simply replace delayedLinkGuid with the
                    // latest target.
                    TheWindowsFormsSynchronizationContext.Send(new SendOrPostCallback(
                        delegate (object state)
                        {
                            if (jumpToItemTimer == null)
                            {
                                jumpToItemTimer = new System.Windows.Forms.Timer();
                                jumpToItemTimer.Tick += new System.EventHandler(OnJumpToItemTimer_Elapsed);
                            }
                            jumpToItemTimer.Enabled = true;
                            jumpToItemTimer.Interval = 100;
                        }), null);
                }
                else
                {
                    success = SelectHyperlinkBookmark(linkGuid);
                }
            }
            catch (Exception ex)
            {
                LogError("WordClass.OnJumpToItemInDocument caught exception", ex);
            }
            finally
            {
                LogDebug("WordClass.OnJumpToItemInDocument End");
            }
            return success;
        }

        /// <summary>
        /// Find the hyperlink bookmark and select it
        /// </summary>
        /// <param name="linkGuid"></param>
        private bool SelectHyperlinkBookmark(string linkGuid)
        {
            LogDebug("WordClass.SelectHyperlinkBookmark Begin");
            bool itemSelected = false;
            try
            {
                if (string.IsNullOrEmpty(linkGuid))
                {
                    return false;
                }

                // Selecting in Reading view is switched to Print view for the duration and
                // switched back afterwards only if this call changed it.
                bool viewChanged = ChangeFromReadingView();
                // The visible-form address (last argument true) is the one searched for, along
                // with the guid itself.
                string newFormatAddress = OfficeBaseClass.GetUrlForHyperlink(document.Path + "\\" + document.Name, linkGuid, WorkpaperId, GroupId, true);

                itemSelected = wordHelpers.SelectHyperlinkBookmark(document, newFormatAddress, linkGuid);
                if (viewChanged)
                {
                    document.Application.ActiveWindow.View.Type = WdViewType.wdReadingView;
                }
            }
            catch (Exception ex)
            {
                LogError("WordClass.SelectHyperlinkBookmark caught exception", ex);
            }
            finally
            {
                LogDebug("WordClass.SelectHyperlinkBookmark end returning " + itemSelected.ToString());
            }
            return itemSelected;
        }

        /// <summary>
        ///  We copied hyperlinks that have a bookmark name with TMP (temporary) prefix, since the TMP bookmarks are for links
        ///  that were copied we change the bookmark name to TMB (temporary bookmark).  This way we know that the TMP bookmark
        ///  name is not safe as it'll be removed when the doc is closed 
        /// </summary>
        /// <param name="bookmark">The new bookmarkid of the related object the hyperlink references</param>
        public override bool OnUpdatedBookmarkInDocument(string bookmark)
        {
            LogDebug("WordClass.OnUpdatedBookmarkInDocument Begin");
            bool success = false;
            try
            {
                success = !string.IsNullOrEmpty(ChangeTempBookmark(bookmark));
            }
            catch (Exception ex)
            {
                LogError("WordClass.OnUpdatedBookmarkInDocument caught exception", ex);
            }
            LogDebug("WordClass.OnUpdatedBookmarkInDocument End");
            return success;
        }

        #endregion // Hyperlink Functions

        /// <summary>
        /// Inserts the hyperlink object.
        /// </summary>
        /// <param name="linkGuid">The GUID of the link.</param>
        /// <param name="imagePath">The image path to use.</param>
        /// <param name="hyperlinkText">The text of the hyperlink or the url to paste at the end of the link.</param>
        /// <param name="bookmarkId">The bookmark ID.</param>
        /// <param name="objType">Type of the object.</param>
        /// <param name="workflowIcon">The workflow icon.</param>
        /// <param name="appExt">The application extension to use.</param>
        /// <param name="isVisible">True on we're dropping the image and link to be visible.</param>
        /// <param name="toolTip">The tooltip to display, derived by the user clicking the image->props->link and there is an ordinality with value of 1, this will be the label</param>
        internal bool InsertHyperlinkObject(string linkGuid, string imagePath, string hyperlinkText, string bookmarkId,
            TmObjectType objType, string workflowIcon, string appExt, bool isVisible, string toolTip = "")
        {
            bool inserted = false;
            try
            {
                LogDebug("WordClass.InsertHyperlinkObject -- Begin");
                bool imageAttached = !string.IsNullOrEmpty(imagePath);

                string sourceUrl = OfficeBaseClass.GetUrlForHyperlink(document.Path + "\\" + document.Name, linkGuid, WorkpaperId, GroupId, isVisible);

                //// ONLY SET THE TMB{Guid} NAME IF AN EXISTING TMP{Guid} BOOKMARK WAS INSERTED INTO THE DOCUMENT, WHEN A DOCUMENT IS COPIED THIS BOOKMARK WILL BE 
                //// INSERTED, SO CHECK TO SEE IF THE BOOKMARK EXISTS BEFORE TRYING TO JUMP TO IT.
                //// ** IF WE HAVE A BOOKMARK FOR THIS NEW OBJECT SELECT THE BOOKMARK AND 
                if (!string.IsNullOrEmpty(bookmarkId) && bookmarkId != "0")
                {
                    ChangeTempBookmark(bookmarkId);
                    SelectBookmark(bookmarkId);
                }

                // The add-in's Application is preferred; the document's own Application is the
                // fallback when no add-in instance is attached.
                Microsoft.Office.Interop.Word.Application wordApp = 
                    (_addInInst == null) ? document.Application : _addInInst.Application;


                //// when calling MakeNonEditable() or any of the Document.Protect() Api, 
                //// The Word add-in becomes inaccessible during MakeNonEditable() or any of the Document.Protect(),
                //// The Add-in cannot be called by clicking any of the buttons, so we know that when we get into this function
                //// we're visible
                ////
                //// ** MAKE THE SELECTION/INSERTION POINT ONE CHARACTER BEFORE THE BOOKMARK. OTHERWISE, 
                //// WORD WILL ALSO HIGHLIGHT THE TEXT BETWEEN THIS LOCATION & THE IMAGE. THIS HAPPENS 
                //// WITH WORD 2010 (WORKS FINE IN WORD 2007. WORD BUG?)
                wordApp.Selection.Collapse(WdCollapseDirection.wdCollapseEnd);

                object hyperlinkRange = wordApp.Selection.Range;

                if (imageAttached)
                {
                    // LinkToFile false and SaveWithDocument true embed the picture, so the
                    // temporary file can be deleted afterwards.
                    Microsoft.Office.Interop.Word.InlineShape pastedImage = document.InlineShapes.AddPicture(imagePath, false, true, wordApp.Selection.Range);
                    // The alt text stores the link metadata, and UpdateHyperlinkLabels compares it
                    // later to detect stale labels.
                    pastedImage.AlternativeText = GetAltTextForImage(hyperlinkText, linkGuid, appExt, (int)objType, workflowIcon, isVisible);

                    pastedImage.Fill.Visible = MsoTriState.msoFalse;
                    //// set the transparent background for each pasted graphic
                    pastedImage.PictureFormat.TransparentBackground = MsoTriState.msoTrue;
                    // 16777215 is 0xFFFFFF, so white pixels in the generated image are rendered
                    // transparent.
                    pastedImage.PictureFormat.TransparencyColor = 16777215;
                    pastedImage.Select();

                    wordApp.Selection.Collapse(Direction: WdCollapseDirection.wdCollapseEnd);
                    // With an image, the hyperlink is attached to the picture itself; otherwise it
                    // covers the collapsed selection and shows hyperlinkText as its text.
                    hyperlinkRange = pastedImage;
                }
                else
                {
                    hyperlinkRange = wordApp.Selection.Range;
                }
                // The ScreenTip is the tooltip when one is given and the label otherwise.
                // TextToDisplay is only passed for text links, because an image link has no text.
                if (document.Hyperlinks.Add(hyperlinkRange, sourceUrl, Type.Missing, (string.IsNullOrWhiteSpace(toolTip) ? hyperlinkText : toolTip), (imageAttached ? Type.Missing : hyperlinkText)) != null)
                {
                    inserted = true;
                }
            }
            catch(Exception ex)
            {
                LogError($"WordClass.InsertHyperlinkObject caught exception {ex}");
            }
            LogDebug($"WordClass.InsertHyperlinkObject -- End, returning {inserted}");
            return inserted;

        }        

        /// <summary>
        /// pops the where the bookmark is located to the top of the document when 
        /// a hyperlink is clicked
        /// </summary>
        /// <param name="bookmarkId"></param>
        internal bool SelectBookmark(string bookmarkId)
        {
            bool bookmarkSelected = false;
            WdViewType viewType = WdViewType.wdPrintView;
            var selectBookmarkTime = new Stopwatch();
            selectBookmarkTime.Start();
            try
            {
                // Both the pasted form (TMP) and the promoted form (TMB) of the same id are
                // accepted, so a link works before and after ChangeTempBookmark.
                string tempBookmarkName = TMTempBookmarkPrefix + bookmarkId;
                string bookmarkName = TMBookmarkPrefix + bookmarkId;
                foreach (Microsoft.Office.Interop.Word.Bookmark bookmark in document.Bookmarks)
                {
                    if (bookmarkName == bookmark.Name || tempBookmarkName == bookmark.Name)
                    {
                        if(document.Application.ActiveWindow != null && document.Application.ActiveWindow.View != null)
                        {
                            viewType = document.Application.ActiveWindow.View.Type;
                        }

                        bool foundInComment = false;
                        // A bookmark inside a comment cannot be selected from the main story until
                        // that comment is opened for editing, so its owning comment is found and
                        // edited first.
                        if((bool)bookmark.Range.Information[WdInformation.wdInCommentPane])
                        {
                            foreach (Microsoft.Office.Interop.Word.Comment comment in document.Comments)
                            {
                                foreach (Microsoft.Office.Interop.Word.Bookmark commentBookmark in comment.Range.Bookmarks)
                                {
                                    if(commentBookmark.Name == tempBookmarkName
                                    || commentBookmark.Name == bookmarkName)
                                    {
                                        comment.Edit();
                                        bookmark.Select();
                                        foundInComment = true;
                                        break;
                                    }
                                }
                                if(foundInComment)
                                {
                                    break;
                                }
                            }
                        }
                        if(!foundInComment)
                        {
                            bookmark.Select();
                        }
                        bookmarkSelected = true;

                        // Restore the view after making the navigation
                        if (document.Application.ActiveWindow != null 
                            && document.Application.ActiveWindow.View != null 
                            && viewType != document.Application.ActiveWindow.View.Type)
                        {
                            document.Application.ActiveWindow.View.Type = viewType;
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogInformation("WordClass.SelectBookmark caught exception ", ex);
            }
            selectBookmarkTime.Stop();
            LogDebug($"WordClass.SelectBookmark returning {bookmarkSelected} took {selectBookmarkTime.ElapsedMilliseconds} milliseconds ");

            return bookmarkSelected;
        }

        /// <summary>
        /// Changes the TMP bookmark to TMB making a TMP bookmark that was paste into a document behave just like 
        /// it originated there.
        /// </summary>
        /// <param name="tempBookmarkId">The bookmark ID for the link we're showing to split off the TMP string 
        /// to build the TMP bookmark name.  If the TMP bookmark can no longer be found, i.e., it's not referenced 
        /// in a document being pasted, the search will stop.</param>
        internal string ChangeTempBookmark(string tempBookmarkId)
        {
            LogDebug($"WordClass.ChangeTempBookmark Start -- tempBookmarkId = {tempBookmarkId}");
            if(string.IsNullOrEmpty(tempBookmarkId))
            {
                return String.Empty;
            }

            string newBookmarkId = "";
            try
            {
                foreach (Microsoft.Office.Interop.Word.Bookmark wordBookmark in document.Bookmarks)
                {
                    if (wordBookmark != null 
                        && wordBookmark.Name == TMTempBookmarkPrefix + tempBookmarkId)
                    {
                        // The range is captured before Delete so that the TMB bookmark can be
                        // re-added over exactly the same span.
                        Range range = wordBookmark.Range;
                        if (range != null)
                        {
                            wordBookmark.Delete();

                            newBookmarkId = TMBookmarkPrefix + tempBookmarkId;
                            object rangeObj = range;
                            document.Bookmarks.Add(newBookmarkId, ref rangeObj);
                            // Only the first TMP match is renamed. If none exists, the return is
                            // empty, which OnUpdatedBookmarkInDocument treats as failure.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogInformation("WordDocument.ChangeTempBookmark caught exception: ", ex);
            }
            LogDebug($"WordDocument.ChangeTempBookmark returning newBookmarkId = {newBookmarkId}");
            return newBookmarkId;

        }

        internal void DeleteBookmark(string bookmarkName)
        {
            LogDebug($"WordClass.DeleteBookmark Start -- bookmarkName = {bookmarkName}");
            if (string.IsNullOrEmpty(bookmarkName))
            {
                return;
            }

            try
            {
                // The loop keeps going after a delete. This relies on the COM enumerator
                // tolerating a collection that is being modified.
                foreach (Microsoft.Office.Interop.Word.Bookmark wordBookmark in document.Bookmarks)
                {
                    if (wordBookmark != null 
                        && wordBookmark.Name == bookmarkName)
                    {
                        wordBookmark.Delete();
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("WordClass.DeleteBookmark caught exception", ex);
            }
            LogDebug("WordClass.DeleteBookmark -- End");
        }

        /// <summary>
        /// Set the Windows desktop focus to this application/document
        /// </summary>
        protected override void OnSetAddinFocus()
        {
            try
            {
                // An explicit focus request supersedes any pending delayed-activation timer.
                if(activateDocTimer != null)
                {
                    activateDocTimer.Stop();
                    activateDocTimer.Enabled = false;
                    activateDocTimer = null;
                }

                // The application window is restored and shown before Activate, because activating
                // a minimized or hidden Word does not bring it forward.
                if (_addInInst.Application.WindowState == Microsoft.Office.Interop.Word.WdWindowState.wdWindowStateMinimize)
                {
                    _addInInst.Application.WindowState = Microsoft.Office.Interop.Word.WdWindowState.wdWindowStateNormal;
                }
                if(!_addInInst.Application.Visible)
                {
                    _addInInst.Application.Visible = true;
                }
                if (document != null)
                {
                    document.Activate();
                }
                if (_addInInst.Application.ActiveWindow.WindowState == Microsoft.Office.Interop.Word.WdWindowState.wdWindowStateMinimize)
                {
                    _addInInst.Application.ActiveWindow.WindowState = Microsoft.Office.Interop.Word.WdWindowState.wdWindowStateNormal;
                }
                if(!_addInInst.Application.ActiveWindow.Visible)
                {
                    _addInInst.Application.ActiveWindow.Visible = true;
                }
                _addInInst.Application.Activate();
            }
            catch (Exception ex)
            {
                LogError("WordDocument.OnSetAddinFocus caught exception", ex);
            }
        }

        /// <summary>
        /// Called when the jum to item timer goes off, Word occasionally doesn't allow the navigation to a bookmark
        /// when the REW blocks the UI (doing something). onJumpToItemTimer is set with a 100ms interval to 
        /// navigate when the UI is unblocked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnJumpToItemTimer_Elapsed(object sender, EventArgs e)
        {
            LogDebug("WordClass.OnJumpToItemTimer_Elapsed Begin");
            try
            {
                // The timer stays enabled and retries every 100 ms until Word stops reporting
                // RPC_E_SERVERCALL_RETRYLATER.
                if(IsBlocked())
                {
                    return;
                }

                // The timer is torn down after one attempt, whether or not the bookmark was found.
                SelectHyperlinkBookmark(delayedLinkGuid);
                jumpToItemTimer.Enabled = false;
                jumpToItemTimer.Dispose();
                jumpToItemTimer = null;
            }
            catch (Exception ex)
            {
                LogError("WordClass.OnJumpToItemTimer_Elapsed caught exception", ex);
            }
            LogDebug("WordClass.OnJumpToItemTimer_Elapsed End");
        }

        /// <summary>
        /// Returns true is the current document is dirty, i.e., it has unsaved changes
        /// </summary>
        public override bool OnIsDirtyDocument()
        {
            LogDebug("WordClass.OnIsDirtyDocument Begin");
            bool isDirty = false;
            try
            {
                isDirty = !document.Saved;
            }
            catch(Exception ex)
            {
                LogError("WordClass.OnIsDirtyDocument caught exception", ex);
            }

            LogDebug($"WordClass.OnIsDirtyDocument End, return isDirty = {isDirty}");
            return isDirty;
        }

        /// <summary>
        /// Returns true is ok to exit the platform, the people in the client don't want us to interrupt users anymore
        /// so they are responsible for ensuring documents are checked in and saved etc.
        /// </summary>
        public override bool OnIsOkToExit()
        {
            LogDebug("WordClass.OnIsOkToExit Begin");
            bool okToExit = true;
            // _document is read directly, with no re-binding. Only read-only documents hold up an
            // exit, and only while they have unsaved changes.
            if (_document.ReadOnly)
            {
                okToExit = _document.Saved;
            }
            LogDebug($"WordClass.OnIsOkToExit End, returning {okToExit}");
            return okToExit; 
        }

        public override bool OnRemoveHyperlink(string linkGuid)
        {
            bool success = true;
            try
            {
                LogDebug("WordClass.OnRemoveHyperlink Begin");
                lock (AccessLock)
                {
                    // Select the hyperlink and delete the selection
                    if (SelectHyperlinkBookmark(linkGuid))
                    {
                        document.Application.Selection.Delete();
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("WordClass.OnRemoveHyperlink caught an exception", ex);
                success = false;
            }
            LogDebug("WordClass.OnRemoveHyperlink End");
            return success;
        }

        /// <summary>
        /// The guid of the BriroVan link on the selected picture, or empty when none is selected.
        /// </summary>
        public override string IsHyperlinkSelected()
        {
            Hyperlink hyperlink = SelectedHyperlink();
            return hyperlink == null ? string.Empty : GetGuidFromLinkAddress(document.Name, hyperlink.Address);
        }

        /// <summary>
        /// As in Excel, true unless the selected picture holds a link without "NotVisible".
        /// </summary>
        public override bool DoesSelectedHyperlinkContainNotVisible()
        {
            Hyperlink hyperlink = SelectedHyperlink();
            return hyperlink == null || hyperlink.Address.Contains(BriroVanLinkNotVisible);
        }

        private Hyperlink SelectedHyperlink()
        {
            InlineShapes selected = document.Application.Selection.Range.InlineShapes;
            return selected.Count == 1 ? selected[1].Hyperlink : null;
        }

        /// <summary>
        /// Returns true of Word is blocked and can't navigate to a particular item.  i.e., a model dialog 
        /// is open that causes the UI to be unavailable
        /// </summary>
        public override bool IsBlocked()
        {
            LogDebug("WordClass.IsBlocked Begin");
            bool blocked = false;

            try
            {
                // No document counts as blocked, so callers defer instead of touching a null
                // reference.
                if (_document == null)
                {
                    return true;
                }
                _ = _document.Name; //// document closed, we won't have a valid object
                                 //// keeping the reference alive until it's closed keeps the
                                 //// Name - will come across a null pointer exception when calling document.Name 
                                 //// after it's closed
                                 ////
            }
            catch (COMException ex)
            {
                // RPC_E_SERVERCALL_RETRYLATER is COM's busy reply, typically while a modal dialog
                // is open, so it means blocked. Any other COM error counts as not blocked.
                if (ex.ErrorCode == unchecked((int)RPC_E_SERVERCALL_RETRYLATER))
                {
                    this.LogInformation("WordClass.IsBlocked caught RPC_E_SERVERCALL_RETRYLATER it is blocked");
                    blocked = true;
                }
            }
            catch (Exception ex)
            {
                LogError("WordClass.IsBlocked caught exception", ex);
                // One retry through the re-binding getter. Blocked is reported only if that also
                // fails.
                try
                {
                    _ = document.Name;
                }
                catch (Exception ex2)
                {
                    LogError("WordClass.IsBlocked caught exception again", ex2);
                    blocked = true;
                }
            }
            finally
            {
                LogDebug($"{MethodInfo.GetCurrentMethod().Name}() returning {blocked}");
            }
            return blocked;
        }

        public override void OnPasteOffice()
        {
            LogDebug("WordClass.OnPasteOffice Begin");
            try
            {
                if(document == null)
                {
                    return;
                }
                var curSelection = document.Application.Selection;

                // Inside a table the paste is repeated into every cell of the selected rectangle;
                // outside a table it is a single inline paste.
                if (curSelection.Information[WdInformation.wdWithInTable] == true) // we're in a table
                {
                    // All of these values are zero based. In our example the Table looks like this:
                    // row 1: [0][0], [0][1], [0][2]
                    // row 2: [1][0], [1][1], [1][2]
                    // row 3: [2][0], [2][1], [2][2]

                    var endRow = (int)curSelection.Information[WdInformation.wdEndOfRangeRowNumber];
                    var endColumn = (int)curSelection.Information[WdInformation.wdEndOfRangeColumnNumber];
                    var startRow = (int)curSelection.Information[WdInformation.wdStartOfRangeRowNumber];
                    var startColumn = (int)curSelection.Information[WdInformation.wdStartOfRangeColumnNumber];

                    var curTable = curSelection.Tables[1];

                    for (int r = startRow; r <= endRow; r++)
                    {
                        for (int c = startColumn; c <= endColumn; c++)
                        {
                            var cellRange = curTable.Cell(r, c).Range;
                            // The cell range is collapsed to its start so that the paste lands in
                            // front of the content rather than replacing it.
                            cellRange.Collapse(Microsoft.Office.Interop.Word.WdCollapseDirection.wdCollapseStart);
                            cellRange.Select();
                            cellRange.PasteSpecial(
                                Placement: Microsoft.Office.Interop.Word.WdOLEPlacement.wdInLine);
                        }
                    }

                }
                else
                {
                    curSelection.PasteSpecial(
                                Placement: Microsoft.Office.Interop.Word.WdOLEPlacement.wdInLine);
                }
            }
            catch(Exception ex)
            {
                LogError("WordClass.OnPasteOffice caught exception", ex);
            }
            LogDebug("WordClass.OnPasteOffice end");
        }
        /// <summary>
        /// Checks the document out to the database with BriroVan and sets the protection with BriroVan as the protection mode
        /// </summary>
        public override void OnCheckOut()
        {
            try
            {
                LogDebug("WordClass.OnCheckOut Begin");
                // In agent mode the wait overlay is skipped, because the agent drives the checkout
                // outside Word.
                if (!BriroVan.Web.Interfaces.IntegrationHelper.IsUsingIntegrationAgent(document.Path + @"\" + document.Name))
                {
                    PleaseWaitWord();
                }

                base.CheckOutDocument(document.Path + @"\" + document.Name);
            }
            catch (Exception ex)
            {
                LogError("WordClass.OnCheckOut caught an exception: ", ex);
            }
            LogDebug("WordClass.OnCheckOut End");
        }
        /// <summary>
        /// Checks the document in to the database with BriroVan and sets the protection with BriroVan as the protection mode.
        /// When checking in we let Word save before checking in.  When REW is done reading from the document the checkin takes place.
        /// </summary>

        public override void OnCheckIn()
        {
            LogDebug("WordClass.OnCheckIn Begin");
            try
            {
                string linkedWorkpaper = document.Path + @"\" + document.Name;

                if (BriroVan.Web.Interfaces.IntegrationHelper.IsUsingIntegrationAgent(linkedWorkpaper))
                {
                    // No edits at all, in Word or on disk since download: the user may clear the
                    // checkout instead. The document is closed either way, and only Yes writes the
                    // clear request to the metadata.
                    if (document.Saved && !ModifiedSinceCheckout && !base.ModifiedSinceDownload(linkedWorkpaper))
                    {
                        //No changes to document in Word since we were checked out and client is agent enabled, prompt client to see if they really want to check in.
                        if (ShowMessageBox(GetLabelEx("NoChangesClearCheckout"), BriroVan.OfficeCommon.Resources.Resources.LocalizedResources.ConfirmationTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            //Change the metadata to cause the document to clear checkout and close.
                            var md = FileMetadataHelper.LoadMetadata(linkedWorkpaper + ".json");
                            md.CheckInRequested = false;
                            md.ClearCheckOutRequested = true;
                            md.Status = FileEventStatus.Complete;
                            FileMetadataHelper.SaveMetadata(md);
                        }
                        // Set before Close so that close handling sees a deferred agent check-in
                        // under way and SaveAsCompleted leaves the metadata alone.
                        _agentDeferredCheckInInProgress = true;

                        //Close document in Word to cause it to clear checkout
                        document.Close();
                        return;
                    }
                    else
                    {
                        //Changes were made, save, close and enter agent deferred checkin mode
                        _agentDeferredCheckInInProgress = true;

                        //Save the document
                        document.Save();

                        //Close the document
                        document.Close();

                        //Show comments check-in form
                        CheckInCommentForm checkInCommentForm = new CheckInCommentForm(linkedWorkpaper);
                        checkInCommentForm.ShowDialog();
                        checkInCommentForm.Dispose();

                    }

                    LogDebug("WordClass.OnCheckIn Agent End");

                    return;
                }

                LogDebug($"WordClass.OnCheckIn ServerSendsSaveAck {ServerSendsSaveAck} IsSaveAckPending {IsSaveAckPending}");
                // An immediate check-in needs a clean document and no server save acknowledgement
                // still outstanding.
                if ((ServerSendsSaveAck && !IsSaveAckPending) || !ServerSendsSaveAck)
                {
                    if (document.Saved)
                    {
                        // _checkInAlreadyPerformed is set before the check-in, presumably so close
                        // and save handlers do not start a second one.
                        _checkInAlreadyPerformed = true;
                        CheckInDocument(path: null);
                        return;
                    }
                }

                if (ServerSendsSaveAck)
                {
                    PleaseWaitWord();
                    // When the server acknowledges saves, the check-in waits for that
                    // acknowledgement, via CheckInAfterSave, instead of polling.
                    CheckInAfterSave = true;
                }
                // The save is skipped while an acknowledgement is pending, so Word is not asked to
                // save twice.
                if (!IsSaveAckPending)
                {
                    document.Save();
                }
                // Without server acknowledgements, Saved is polled once a second. A timer that
                // already exists is reused, so repeated clicks do not stack timers.
                if (!ServerSendsSaveAck && AfterSaveTimer == null)
                {
                    LogDebug("Starting afterSaveTimerElapsed timer");
                    AfterSaveTimerEscapeCounter = 0;
                    AfterSaveTimer = new System.Timers.Timer
                    {
                        Interval = 1000,
                        Enabled = true
                    };
                    AfterSaveTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.afterSaveTimerElapsed);
                }
            }
            catch (Exception ex)
            {
                if (AfterSaveTimer != null)
                {
                    // The timer is stopped before its reference is dropped, so it no longer fires.
                    AfterSaveTimer.Enabled = false;
                    AfterSaveTimer = null;
                }
                _checkInAlreadyPerformed = false;
                LogError("WordClass.OnCheckIn caught an exception: ", ex);
            }
            LogDebug("WordClass.OnCheckIn End");
        }

        public override void PleaseWaitOfficeApp()
        {
            PleaseWaitWord();
        }

        private void PleaseWaitWord()
        {
            IntPtr handle = IntPtr.Zero;

            try
            {
                // A marker is added to Word's caption so that this instance's main window can be
                // picked out from other winword processes by title.
                _addInInst.Application.Caption += "{TM}";
                foreach (var p in Process.GetProcessesByName("winword"))
                {
                    // Mono gives no window title (null) for another process.
                    if (p.MainWindowTitle?.Contains("{TM}") == true)
                    {
                        handle = p.MainWindowHandle;
                        break;
                    }
                }

                if (handle != IntPtr.Zero)
                {
                    LogDebug($"PleaseWait.ShowWindow: {handle}");
                    OfficeCommon.PleaseWait.ShowWindow(handle, lpClassName: null, lpWindowName: null);
                }
                else
                {
                    LogDebug("PleaseWait.ShowWindow: OpusApp");
                    // When no marked window is found, the overlay falls back to looking up Word's
                    // main window class, OpusApp.
                    OfficeCommon.PleaseWait.ShowWindow(IntPtr.Zero, lpClassName: "OpusApp", lpWindowName: null);
                }
            }
            catch (Exception ex)
            {
                LogError("PleaseWait.ShowWindow caught an exception, ", ex);
            }
            finally
            {
                // The marker is always removed, even on failure, so the caption the user sees is
                // left unchanged.
                _addInInst.Application.Caption = _addInInst.Application.Caption.Replace("{TM}", "");
            }
        }

        //Handles retry for after save timer in case interface gets a save before covering view or in case a save fails to
        //propagate to the _document object, which happens more frequently than one might expect.
        private void afterSaveTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            LogDebug($"afterSaveTimerElapsed, saved = {document.Saved}");
            if (document.Saved)
            {
                LogDebug($"afterSaveTimerElapsed, inside [if (Saved)] saved = {document.Saved}");
                AfterSaveTimer.Enabled = false;
                AfterSaveTimer = null;
                _checkInAlreadyPerformed = true;
                CheckInDocument(path: null);
            }
            else
            {
                // This gives up after about 62 one-second ticks without a clean Saved flag. The
                // check-in is then abandoned silently, apart from the log.
                if (AfterSaveTimerEscapeCounter++ > 60)
                {
                    AfterSaveTimer.Enabled = false;
                    AfterSaveTimer = null;
                    LogDebug($"AfterSaveTimerEscapeCounter exceeded, save timer stopped");
                }
            }
        }

        public override void OnShowHideLinksBtn(bool hideLinks)
        {
            try
            {
                // InlineShapes is 1-based. Counting by index covers the main story; endnotes,
                // footnotes and comments are separate stories, so each is walked on its own.
                for (int i = 1; i <= document.InlineShapes.Count; ++i)
                {
                    Microsoft.Office.Interop.Word.InlineShape inlineShape = document.InlineShapes[i];
                    HideInlineShape(inlineShape, hideLinks);
                }

                if (document.Endnotes != null)
                {
                    foreach (Microsoft.Office.Interop.Word.Endnote endnote in document.Endnotes)
                    {
                        // Each note or comment has its own try, so one bad item does not stop the
                        // rest from being processed.
                        try
                        {
                            for (int i = 1; i <= endnote.Range.InlineShapes.Count; ++i)
                            {
                                Microsoft.Office.Interop.Word.InlineShape inlineShape = endnote.Range.InlineShapes[i];
                                HideInlineShape(inlineShape, hideLinks);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogError("OnShowHideLinksBtn, searching through Endnotes caught an exception", ex);
                        }
                    }
                }

                if (document.Footnotes != null)
                {
                    foreach (Microsoft.Office.Interop.Word.Footnote footnote in document.Footnotes)
                    {
                        try
                        {
                            for (int i = 1; i <= footnote.Range.InlineShapes.Count; ++i)
                            {
                                Microsoft.Office.Interop.Word.InlineShape inlineShape = footnote.Range.InlineShapes[i];
                                HideInlineShape(inlineShape, hideLinks);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogError("OnShowHideLinksBtn, searching through Footnotes caught an exception", ex);
                        }
                    }
                }

                if (document.Comments != null)
                {
                    foreach (Microsoft.Office.Interop.Word.Comment comment in document.Comments)
                    {
                        try
                        {
                            for (int i = 1; i <= comment.Range.InlineShapes.Count; ++i)
                            {
                                Microsoft.Office.Interop.Word.InlineShape inlineShape = comment.Range.InlineShapes[i];
                                HideInlineShape(inlineShape, hideLinks);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogError("OnShowHideLinksBtn, searching through comments caught an exception", ex);
                        }
                    }
                }

            }
            catch(Exception ex)
            {
                LogError("OnHideLinksBtn caught an exception", ex);
            }
        }

        private void HideInlineShape(Microsoft.Office.Interop.Word.InlineShape inlineShape, bool hideLinks)
        {
            // Only images whose hyperlink address is a brirovanlink are touched; ordinary pictures
            // and links are left alone.
            if (inlineShape != null
                && inlineShape.Hyperlink != null
                && inlineShape.Hyperlink.Address != null
                && inlineShape.AlternativeText != null
                && inlineShape.Hyperlink.Address.Contains(TMLinkPrefix))
            {
                // in case the image is replaced
                inlineShape.Range.Font.Hidden = (hideLinks == true) ? -1 : 0;
            }
        }

        /// <summary>
        /// Converts the Word font to System.Drawing.Font so TE Labels can be created with the same font, size and attributes
        /// </summary>
        /// <param name="wordFont">The Word font to convert to System.Drawing.Font</param>
        internal System.Drawing.Font ConvertWordFontToSysFont(Microsoft.Office.Interop.Word.Font wordFont)
        {
            LogDebug("Application Word Document Before ConvertWordFontToSysFont -- Beging");
            FontFamily fontFamily = new FontFamily(wordFont.Name);
            FontStyle fontStyle = FontStyle.Regular;
            // Word reports True as -1; the styles found are combined.
            if (wordFont.Bold == -1)
            {
                fontStyle |= FontStyle.Bold;
            }
            if (wordFont.Underline != WdUnderline.wdUnderlineNone)
            {
                fontStyle |= FontStyle.Underline;
            }
            if (wordFont.Italic == -1)
            {
                fontStyle |= FontStyle.Italic;
            }

            System.Drawing.Font newFont = new System.Drawing.Font(fontFamily, wordFont.Size, fontStyle);
            LogDebug("Application Word Document Before ConvertWordFontToSysFont -- End");
            return newFont;
        }

        /// <summary>
        /// Function to hack Word as it doesn't work with the DocumentBefore Copy and Delete Commands
        /// </summary>
        public void TempCopyPasteHyperlinks()
        {
            document.Application.Selection.Copy();

            //// this is a hack... we need to collapse the selection at the end... after we paste the data
            document.Application.Selection.Collapse(WdCollapseDirection.wdCollapseEnd);
            // Pastes the copied selection 500 times, each into a new paragraph, so the document
            // grows by 500 copies.
            for (int i = 0; i < 500; i++)
            {
                document.Application.Selection.Paragraphs.Add(document.Application.Selection.Range);
                document.Application.Selection.Paste();

            }   //// end-for loop
        }

        internal bool ChangeFromReadingView()
        {
            bool viewChanged = false;
            try
            {
                LogDebug("WordClass.ChangeFromReadingView begin");
                // Word 2010 (14.0) and 2007 (12.0) are skipped. Version is read before Application
                // is null-checked, so that null check never guards these comparisons.
                if (document.Application.Version != "14.0"
                && document.Application.Version != "12.0"
                && document.Application != null
                && document.Application.ActiveWindow != null
                && document.Application.ActiveWindow.View != null
                && document.Application.ActiveWindow.View.Type == Microsoft.Office.Interop.Word.WdViewType.wdReadingView)
                {
                    document.Application.ActiveWindow.View.Type = Microsoft.Office.Interop.Word.WdViewType.wdPrintView;
                    viewChanged = true;
                }
            }
            catch(Exception ex)
            {
                LogError("WordClass.ChangeFromReadingView caught an exception: " + ex.Message);
            }
            LogDebug("WordClass.ChangeFromReadingView end");
            return viewChanged;
        }

        private List<Microsoft.Office.Interop.Word.Hyperlink> GetAllHyperlinksFromDocument()
        {
            List<Microsoft.Office.Interop.Word.Hyperlink> hyperlinks = new List<Hyperlink>();
            try
            {
                LogDebug("WordClass.GetAllHyperlinksFromDocument begin");
                // The main-story Hyperlinks collection misses links inside endnotes, footnotes and
                // comments, so those stories are gathered separately below.
                if (document.Hyperlinks != null)
                {
                    try
                    {
                        foreach (Microsoft.Office.Interop.Word.Hyperlink hyperlink in document.Hyperlinks)
                        {
                            hyperlinks.Add(hyperlink);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogError("GetAllHyperlinksFromDocument, searching through document caught an exception", ex);
                    }
                }

                if (document.Endnotes != null)
                {
                    foreach (Microsoft.Office.Interop.Word.Endnote endnote in document.Endnotes)
                    {
                        try
                        {
                            if (endnote.Range != null && endnote.Range.Hyperlinks != null)
                            {
                                foreach (Microsoft.Office.Interop.Word.Hyperlink hyperlink in endnote.Range.Hyperlinks)
                                {
                                    hyperlinks.Add(hyperlink);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogError("GetAllHyperlinksFromDocument, searching through Endnotes caught an exception", ex);
                        }
                    }
                }

                if (document.Footnotes != null)
                {
                    foreach (Microsoft.Office.Interop.Word.Footnote footnote in document.Footnotes)
                    {
                        try
                        {
                            if (footnote.Range != null && footnote.Range.Hyperlinks != null)
                            {
                                foreach (Microsoft.Office.Interop.Word.Hyperlink hyperlink in footnote.Range.Hyperlinks)
                                {
                                    hyperlinks.Add(hyperlink);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogError("GetAllHyperlinksFromDocument, searching through Footnotes caught an exception", ex);
                        }
                    }
                }

                if (document.Comments != null)
                {
                    foreach (Microsoft.Office.Interop.Word.Comment comment in document.Comments)
                    {
                        try
                        {
                            if(comment.Range != null && comment.Range.Hyperlinks != null)
                            {
                                foreach (Microsoft.Office.Interop.Word.Hyperlink hyperlink in comment.Range.Hyperlinks)
                                {
                                    hyperlinks.Add(hyperlink);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogError("GetAllHyperlinksFromDocument, searching through comments caught an exception", ex);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                LogError("WordClass.GetAllHyperlinksFromDocument caught an exception: " + ex.Message);
            }
            LogDebug("WordClass.GetAllHyperlinksFromDocument end hyperlink total count = " + hyperlinks.Count);
            return hyperlinks;
        }

        /// <summary>
        /// The doc is opened read/write - but it is read only from a usage perspective, so first protect the document to prevent any mistakes
        /// </summary>
        public void MakeNonEditable()
        {
            try
            {
                LogDebug("WordClass.MakeNonEditable - Begin");
                if (document.ProtectionType == WdProtectionType.wdNoProtection)
                {
                    document.Protect(WdProtectionType.wdAllowOnlyReading, Type.Missing, "TMPassword", Type.Missing, Type.Missing);
                }
                else
                {
                    try
                    {
                        docProtectionType = document.ProtectionType;
                        document.Protect(WdProtectionType.wdNoProtection, Type.Missing, "", Type.Missing, Type.Missing);
                    }
                    catch (Exception)
                    {
                        try
                        {
                            document.Protect(WdProtectionType.wdNoProtection, Type.Missing, "TMPassword", Type.Missing, Type.Missing);
                        }
                        catch (Exception)
                        {
                            ShowMessage("Document is protected, you will need to remove the protection to add hyperlinks to the document", "", true, true);
                            docProtectionType = WdProtectionType.wdNoProtection;
                        }
                    }
                }

                DocIsNonEditable = true;
            }
            catch (Exception ex)
            {
                LogError("WordClass.MakeNonEditable caught an exception", ex);
            }
            LogDebug("WordClass.MakeNonEditable - End");
        }


        /// <summary>
        /// Remove the protection that MakeNonEditable set from the document, or set back the
        /// protection that it removed (previously set)
        /// </summary>
        public void RemoveNonEditable()
        {
            try
            {
                LogDebug("WordClass.RemoveNonEditable - Begin");
                if (document.ProtectionType != WdProtectionType.wdNoProtection)
                {
                    document.Unprotect("TMPassword");
                }
                else
                {
                    document.Protect(docProtectionType, Type.Missing, "TMPassword", Type.Missing, Type.Missing);
                }
            }
            catch (Exception ex)
            {
                LogError("WordClass.RemoveNonEditable caught an exception", ex);
            }
            LogDebug("WordClass.RemoveNonEditable - End");

        }

        /// <summary>
        /// Hack mostly, tries to catch URLs that maybe hovered wrong, plus flips from the reading window
        /// to the online print window so we can copy/past hyperlinks properly - flips back to the reading window
        /// if we were there originally.
        /// </summary>
        public override void UpdateHyperlinkLabels()
        {
            bool viewChanged = false;
            WdViewType viewType = WdViewType.wdPrintView;
            try
            {
                LogDebug("WordClass.UpdateHyperlinkLabels Begin");
                // Screen updating is turned off and Print view forced so that the select and
                // delete work is neither drawn nor done in Reading view. The finally block
                // restores both on every exit, including the early returns.
                document.Application.ScreenUpdating = false;
                viewType = document.Application.ActiveWindow.View.Type;
                document.Application.ActiveWindow.View.Type = WdViewType.wdPrintView;

                List<Microsoft.Office.Interop.Word.Hyperlink> hyperlinks = GetAllHyperlinksFromDocument();
                // With no links in the document, or no link data from the server, there is nothing
                // to reconcile and the document is left untouched.
                if (hyperlinks.Count == 0)
                {
                    return;
                }

                List<HyperlinkData> hyperlinkData = GetHyperlinksForWP();
                if (hyperlinkData == null)
                {
                    return;
                }

                //// for every link that exist in the document, update the action. Since this has to happen 
                //// anyway we'll rebuild the label and update that too because we need to iterate through
                //// all the links in the DB anyway.
                for (int i = 0; i < hyperlinks.Count; ++i)
                {
                    try
                    {
                        Microsoft.Office.Interop.Word.Hyperlink hyperlink = hyperlinks[i];

                        if (hyperlink == null || hyperlink.Address == null)
                        {
                            continue; // a marker inside the document, not a link
                        }

                        // Addresses are upper-cased only to detect the old TMLINK form. The
                        // upper-cased copy also feeds tokens, so the guid taken from it is upper
                        // case.
                        string linkAddress = hyperlink.Address.ToUpper();
                        if (linkAddress.Contains("TMLINK"))
                        {
                            // Only the first link in the list switches the view, which assumes
                            // that link is an old-style one.
                            if (i == 0)// always at least one link that get reformatted, so only check for the view on the first link
                            {   //// ChangeFromReadingView allows us to use the Word coping template mode, so disable the form delete and clipboard paste
                                viewChanged = ChangeFromReadingView();
                            }
                            string[] tokens = linkAddress.Split('/');
                            // An old address with a third '/' segment carries the guid there, at
                            // tokens[2]. Otherwise the workpaper id sits in SubAddress and the
                            // address is rebuilt around this document's _guid.
                            if (tokens.Length > 2)
                            {
                                string newFormatAddress = OfficeBaseClass.GetUrlForHyperlink(document.Path + "\\" + document.Name, tokens[2], WorkpaperId, GroupId, true);
                                hyperlink.Address = newFormatAddress;
                                hyperlink.SubAddress = string.Empty;
                            }
                            else
                            {
                                string workpaperid = hyperlink.SubAddress;
                                string newFormatAddress = $"{TMLinkPrefix}{workpaperid}/{_guid}/";
                                hyperlink.Address = newFormatAddress;
                                hyperlink.SubAddress = string.Empty;
                            }
                        }

                        // Links rewritten above fall through to here too, so they are reconciled
                        // in the same pass.
                        if (hyperlink.Address != null && hyperlink.Address.Contains(TMLinkPrefix))
                        {
                                string linkGuid = OfficeBaseClass.GetGuidFromLinkAddress(document.Name, hyperlink.Address);
                                if (string.IsNullOrWhiteSpace(linkGuid))
                                {
                                    continue;
                                }

                                bool linkFoundInDb = false;
                                bool loopingThroughDbLinksException = false;
                                bool labelChanged = false;
                                Microsoft.Office.Interop.Word.Shape hyperlinkImage = null;
                                Microsoft.Office.Interop.Word.InlineShape hyperlinkInlineImage = null;

                                // A link may be anchored to a floating Shape or to an InlineShape;
                                // at most one of the two out values is expected to be set.
                                GetLinkImageOrInlineImage(linkGuid, hyperlink, out hyperlinkImage, out hyperlinkInlineImage);

                                //// find the associated link and compare the link/dropped image and change the label (for the new first two links)
                                linkGuid = GetTmPlusLinkFromAmLink(linkGuid, hyperlinkData);
                                foreach (HyperlinkData linkData in hyperlinkData)
                                {
                                    try
                                    {
                                        if (linkData.Bookmark.Equals(linkGuid, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            linkFoundInDb = true;
                                            string altText = GetAltTextForImage(linkData);

                                            if (hyperlinkImage != null && hyperlinkImage.AlternativeText != null)
                                            {
                                                // Differing alt text means the label or state
                                                // changed on the server, so the image is rebuilt;
                                                // matching alt text only needs the address
                                                // refreshed.
                                                if (hyperlinkImage.AlternativeText != altText)
                                                {
                                                    labelChanged = true;
                                                    hyperlinkImage.Select(Replace: Type.Missing);
                                                }
                                            }
                                            else if (hyperlinkInlineImage != null
                                                && hyperlinkInlineImage.AlternativeText != null
                                                && hyperlinkInlineImage.AlternativeText != altText)
                                            {
                                                labelChanged = true;
                                                hyperlinkInlineImage.Select();
                                            }
                                            if (labelChanged)
                                            {
                                                if (i == 0)// always at least one link that gets reformatted, so only check for the view on the first link
                                                {   //// ChangeFromReadingView allows us to use the Word coping template mode, so disable the form delete and clipboard paste
                                                    viewChanged = ChangeFromReadingView();
                                                }
                                                //// we collapse the selection at the start
                                                document.Application.Selection.Collapse(WdCollapseDirection.wdCollapseStart);
                                                // The new image is dropped with bookmark "0", so no
                                                // bookmark is moved, and at the start of the old
                                                // one. The old image is then re-selected and
                                                // deleted, so the replacement ends up in its place.
                                                bool dropped = DropHyperlinkObject(linkData.TargetObjectType, linkData.WorkflowStateIcon, linkData.Label, "0", linkData.Bookmark, linkData.DocumentExt, linkData.IsVisible, updatingExistingLink: true);
                                                if (dropped)
                                                {
                                                    if (hyperlinkImage != null)
                                                    {
                                                        hyperlinkImage.Select(Replace: Type.Missing);
                                                    }
                                                    else if (hyperlinkInlineImage != null)
                                                    {
                                                        hyperlinkInlineImage.Select();
                                                    }
                                                    document.Application.Selection.Delete(Type.Missing, Type.Missing);
                                                }
                                                if (!dropped)
                                                {
                                                    LogError("WordClass.UpdateHyperlinkLabels didn't drop the new hyperlink, pasting and re-hyperlinking the image from the clipboard");
                                                    string newFormatAddress = OfficeBaseClass.GetUrlForHyperlink(document.Path + "\\" + document.Name, linkGuid, WorkpaperId, GroupId, linkData.IsVisible);
                                                    // Fallback: re-link whatever is selected to the
                                                    // current address, so the link still works with its
                                                    // old image.
                                                    document.Hyperlinks.Add(document.Application.Selection, newFormatAddress, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                                                }
                                            }
                                            else
                                            {
                                                string newFormatAddress = OfficeBaseClass.GetUrlForHyperlink(document.Path + "\\" + document.Name, linkGuid, WorkpaperId, GroupId, linkData.IsVisible);

                                                if (hyperlink.Address != null && hyperlink.Address != newFormatAddress)
                                                {
                                                    hyperlink.Address = newFormatAddress;
                                                }
                                            }
                                            break;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        loopingThroughDbLinksException = true;
                                        LogError("WordClass.UpdateHyperlinkLabels caught an exception looping through DB links, ex: " + ex.Message);
                                    }
                                }

                                //// if the dropped image cannot be found in the db, delete the orphaned image
                                if (!linkFoundInDb && !loopingThroughDbLinksException)
                                {
                                    if (hyperlinkImage != null)
                                    {
                                        Microsoft.Office.Interop.Word.Range curImageRange = hyperlinkImage.Anchor;
                                        if (curImageRange != null)
                                        {
                                            curImageRange.Select();
                                            document.Application.Selection.Delete(Type.Missing, Type.Missing);
                                        }
                                    }
                                    else if (hyperlinkInlineImage != null && hyperlinkInlineImage.Range != null)
                                    {
                                        hyperlinkInlineImage.Range.Select();
                                        document.Application.Selection.Delete(Type.Missing, Type.Missing);
                                    }
                                }
                            }
                    }
                    catch (Exception ex)
                    {
                        LogError("WordClass.UpdateHyperlinkLabels caught an exception looping through document links " + ex.Message);
                    }
                }

                if (viewChanged)
                {
                    document.Application.ActiveWindow.View.Type = WdViewType.wdReadingView;
                }

                // These edits are housekeeping, so the document is marked saved to keep them from
                // showing as user changes or triggering save tracking.
                document.Saved = true;
                document.Range(0, 0).Select();
            }
            catch (Exception ex)
            {
                LogError("WordClass.UpdateHyperlinkLabels caught an exception " + ex.Message);
            }
            finally
            {
                try
                {
                    document.Application.ScreenUpdating = true;
                    document.Application.ActiveWindow.View.Type = viewType; 
                }
                catch(Exception)
                {
                    LogError("WordClass.UpdateHyperlinkLabels caught an exception in the finally trying to reset");
                }
            }
            LogDebug("WordClass.UpdateHyperlinkLabels End");
        }

        /// <summary>
        /// Pass in a a hyperlink get the Shape object with the imageIndex AlternateText=Guid and a Hyperlink/Address = a valid link guid
        /// </summary>
        /// <param name="wordLink"></param> Required, the Word Hyperlink object get the shape from
        /// <param name="hyperlinkImage"></param> OUT param, will come back either null or the pasted image
        /// <param name="linkGuid"></param> the hyperlink guid to find the object from
        /// <param name="hyperlinkInlineImage"></param> Out param for when the hyperlink is within an inline image
        private void GetLinkImageOrInlineImage(string linkGuid, 
            Microsoft.Office.Interop.Word.Hyperlink wordLink, 
            out Microsoft.Office.Interop.Word.Shape hyperlinkImage,
            out Microsoft.Office.Interop.Word.InlineShape hyperlinkInlineImage)
        {
            hyperlinkImage = null;
            hyperlinkInlineImage = null;
            bool exceptionAccessingShapeObject = false;
            try
            {
                hyperlinkImage = wordLink.Shape;
            }
            catch (Exception)
            {
                exceptionAccessingShapeObject = true;
                LogInformation("WordClass.GetLinkImageOrInlineImage - caught an exception accessing the Shape property of the link");
            }

            // wordLink.Shape throws or returns null when the link is on an inline picture, so the
            // inline image is then looked up by guid.
            if (exceptionAccessingShapeObject
                || (hyperlinkImage == null))
            {
                wordHelpers.GetHyperlinkInlineImage(document, linkGuid, out hyperlinkInlineImage);
            }
        }

        public static bool IsOpenInCompatibiltyMode(Microsoft.Office.Interop.Word.Document doc)
        {
            return WordClassHelpers.IsOpenInCompatibiltyMode(doc);
        }

    }
}
