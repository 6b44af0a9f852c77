/*
 * Connects one open Excel workbook to the add-in. It inserts, finds, selects, hides, refreshes and
 * deletes picture or text hyperlinks whose addresses carry a link GUID, and it turns temporary
 * named cells into confirmed bookmarks. It also drives check-out, check-in and closing. The
 * Workbook property re-binds a stale COM reference by matching path and name, and most Excel calls
 * go through it. Several timers poll workbook state and retry work while Excel is blocked or still
 * saving: save tracking, deferred jumps, browser focus and after-save check-in. A static
 * AccessLock serializes hyperlink insertion and removal across instances, and
 * OriginalHyperlinkCount is the baseline that shows whether an insert really added a hyperlink.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using BriroVan.Models;
using System.Threading;
using Microsoft.Office.Interop.Excel;
using BriroVan.OI.OfficeCommon;
using BriroVan.OfficeCommon.Resources;
using BriroVan.OfficeCommon.Resources.Resources;
using BriroVan.Web.Interfaces;
using System.Timers;

namespace BriroVan.OI.ExcelAddIn
{
    public partial class ExcelClass : OfficeBaseClass
    {
        /// <summary>
        /// True while UpdateHyperlinkLabels redraws links. DropHyperlinkObject reads it to skip the
        /// check that the hyperlink total grew, because during a redraw the count was seeded
        /// differently and the old shape is deleted afterwards.
        /// </summary>
        private bool _isUpdatingHyperlinkLabels;
        public bool IsUpdatingHyperlinkLabels
        {
            get { return _isUpdatingHyperlinkLabels; }
            set { _isUpdatingHyperlinkLabels = value; }
        }

        /// <summary>
        /// Running total of hyperlinks across all worksheets. HyperlinkPastedInDocument raises it
        /// when the total grows, OnRemoveHyperlink lowers it by one per deleted shape, and
        /// UpdateHyperlinkLabels adds each sheet's count to it.
        /// </summary>
        private int _originalHyperlinkCount;
        public int OriginalHyperlinkCount
        {
            get { return _originalHyperlinkCount; }
            set { _originalHyperlinkCount = value; }
        }

        /// The setter of this property can be used to act like assigning a new workbook
        public Workbook Workbook
        {
            // Probes the cached reference by reading its Name on the UI thread. If the COM call
            // throws, it scans the open workbooks for one whose Path+Name equals TMDocPath+Name
            // and re-binds _workbook to it. Send is synchronous, so the re-bind finishes before
            // the return. If no workbook matches, the old reference is returned unchanged.
            get
            {
                TheWindowsFormsSynchronizationContext.Send(d =>
                    {
                        try
                        {
                            _ = _workbook.Name;
                        }
                        catch (Exception e)
                        {
                            LogInformation("ExcelClass.Workbook_get caught exception, getting a new workbook reference from Excel", e);

                            if (_addInInst != null)
                            {
                                foreach (Workbook wb in _addInInst.Application.Workbooks)
                                {
                                    // Both sides are raw concatenations with no separator added,
                                    // so they must be built the same way to match. If several
                                    // workbooks match, the last one enumerated wins.
                                    if (wb.Path + wb.Name == TMDocPath + Name)
                                    {
                                        _workbook = wb;
                                    }
                                }
                            }
                        }
                    }, null);

                return _workbook;
            }

            // Replaces the reference without probing it; the next get checks it.
            set
            {
                _workbook = value;
            }
        }

        /// <summary>
        /// The base class receives the ribbon, GUID, display name, folder and display language. Any
        /// failure in the body disables the add-in buttons and shows a localized error. The label
        /// lookup falls back to the resource string when GetLabelEx returns empty.
        /// </summary>
        public ExcelClass(ThisAddIn addin, Workbook workbook, string guid, string name)
                : base(addin.ExcelRibbon.OfficeRibbon, guid, name, workbook.Path, addin.LanguageToDisplay)
        {
            LogDebug("ExcelClass.ctor for workbook " + name);

            try
            {
                _addInInst = addin;
                _workbook = workbook;
                _excelHelpers = new ExcelClassHelpers();

                // An absent registry value becomes false, so inserted pictures default to xlMove
                // placement in InsertHyperlinkObject.
                UseLinkPropMoveAndSize = GetExcelLinkMoveAndSizeRegValue()
                    .GetValueOrDefault(); /* non-nullable boolean: if GetExcelLinkMoveAndSizeRegValue() = null then 0, if = false is 0, if = true then 1 */

                // the vstoWorkbook_Shutdown event is not fired be any exception for that event.  The Workbook Shutdown
                // event is fired after the Office object model is destroyed which prevents all our calls to it.  The event
                // VstoWorkbook_Shutdown occurs before such that we have a chance to clean up all the Office references.
                try
                {
                    // If this subscription fails, only an error is logged and construction still
                    // succeeds. In that case CloseWorkbook is not reached through this event.
                    Globals.Factory.GetVstoObject(workbook).Shutdown += vstoWorkbook_Shutdown;
                }
                catch (Exception)
                {
                    LogError(
                        "ExcelClass call to GetVstoObject() caught an exception, this may be caused by the GPO Office policy Automation Security with the setting of Disable all macros, User Configuration -> Administrative Templates -> Microsoft Office 20XX -> Security -> Automation Security set to Disable all macros.  This is a known defect by Microsoft.  BriroVan's recommendation is to change the setting to 'Use application macro security level'");
                }
            }
            catch (Exception e)
            {
                BriroVanButtonsEnable = false;
                // A label from GetLabelEx takes precedence; the compiled resource text is used
                // only when the lookup gives null or empty.
                string msgToShow = GetLabelEx("MessageBoxErrorInitializingExcel");
                if (string.IsNullOrEmpty(msgToShow))
                {
                    msgToShow = LocalizedResources.MessageBoxErrorInitializingExcel;
                }

                ShowException(e, msgToShow, LocalizedResources.ConfirmationTitle, true, true, true);
            }
        }

        // ctor for special cases at the moment we aren't using the Addin feature and ...rely on the SAM processing.
        public ExcelClass(Workbook workbook, string guid, string name)
            : base(guid, name, workbook.Path)
        {
            // This constructor leaves _addInInst null. As a result the Workbook getter cannot
            // re-bind a stale reference, and CloseWorkbook skips task-pane closing and the add-in
            // notification.
            _workbook = workbook;
            _excelHelpers = new ExcelClassHelpers();
        }

        /// <summary>
        /// Runs the add-in cleanup before Excel tears down its object model. The ribbon is
        /// invalidated when at most one workbook is open, counting the one now closing, so the
        /// ribbon controls requery their state.
        /// </summary>
        private void vstoWorkbook_Shutdown(object sender, System.EventArgs e)
        {
            try
            {
                CloseWorkbook();

                if (_addInInst != null && _addInInst.Application.Workbooks.Count <= 1)
                {
                    _addInInst.ExcelRibbon.OfficeRibbon.Invalidate();
                }
            }
            catch (Exception ex)
            {
                LogError("ExcelClass.vstoWorkbook_Shutdown caught an exception, ex: " + ex.Message);
            }
        }

        /// <summary>
        /// Dirty means Excel's Saved flag is false. If the COM read throws, the error is logged and
        /// the document is reported clean.
        /// </summary>
        public override bool OnIsDirtyDocument()
        {
            LogDebug("ExcelClass.OnIsDirtyDocument Begin");

            bool isDirty = false;

            try
            {
                isDirty = !Workbook.Saved;
            }
            catch (Exception e)
            {
                LogError("ExcelClass.OnIsDirtyDocument caught exception", e);
            }

            LogDebug("ExcelClass.OnIsDirtyDocument End, return isDirty = " + isDirty);

            return isDirty;
        }

        /// <summary>
        /// Only a read-only workbook can block exit, and then only while unsaved. An editable
        /// workbook returns true. This reads _workbook directly, so the stale-reference recovery in
        /// Workbook is not applied.
        /// </summary>
        public override bool OnIsOkToExit()
        {
            LogDebug("ExcelClass.OnIsOkToExit Begin");
            bool isOkToExit = true;

            if (_workbook.ReadOnly)
            {
                isOkToExit = _workbook.Saved;
            }
            LogDebug("ExcelClass.OnIsOkToExit End, returning " + isOkToExit);
            return isOkToExit;
        }

        public partial struct POINT
        {
            /// <summary>
            /// Screen coordinates as filled by GetCursorPos and passed on to RangeFromPoint.
            /// </summary>
            public POINT(int x, int y)
            {
                X = x;
                Y = y;
            }

            /// <summary>
            /// Converts a System.Drawing.Point by delegating to the integer constructor.
            /// </summary>
            public POINT(System.Drawing.Point pt)
                : this(pt.X, pt.Y)
            {
            }
        }

        /// <summary>
        /// Reads the cursor's screen position and asks the active window which object lies there.
        /// It takes a hyperlink address from a shape, from the first hyperlink of a range, or from
        /// the first shape of a picture. The result is true only when GetGuidFromLinkAddress
        /// extracts a non-blank GUID for this workbook from that address. Any COM failure is logged
        /// and yields false.
        /// </summary>
        public bool IsTMHyperlinkUnderCursor()
        {
            bool isHyperlink = false;

            try
            {
                LogDebug("ExcelClass.IsTMHyperlinkUnderCursor begin");

                POINT p;
                string linkAddress = String.Empty;
                if (GetCursorPos(out p))
                {
                    Window win = Workbook.Application.ActiveWindow;
                    object objOfInterest = null;
                    if (win != null)
                    {
                        // RangeFromPoint takes screen pixel coordinates and returns null when
                        // nothing lies under them, which leaves the result false.
                        objOfInterest = win.RangeFromPoint(p.X, p.Y);
                    }
                    if (objOfInterest != null)
                    {
                        if (objOfInterest is Microsoft.Office.Interop.Excel.Shape)
                        {
                            Microsoft.Office.Interop.Excel.Shape shape = (Microsoft.Office.Interop.Excel.Shape)objOfInterest;
                            if (shape != null)
                            {
                                Microsoft.Office.Interop.Excel.Hyperlink hyperlink = shape.Hyperlink;
                                if (hyperlink != null)
                                {
                                    linkAddress = hyperlink.Address;
                                }
                            }
                        }
                        else if (objOfInterest is Microsoft.Office.Interop.Excel.Range)
                        {
                            Microsoft.Office.Interop.Excel.Range rangeObj = (Microsoft.Office.Interop.Excel.Range)objOfInterest;
                            if (rangeObj != null && rangeObj.Hyperlinks != null && rangeObj.Hyperlinks.Count > 0)
                            {
                                // Excel COM collections are 1-based, so index 1 is the first
                                // hyperlink in the range.
                                Microsoft.Office.Interop.Excel.Hyperlink hyperlink = rangeObj.Hyperlinks[1];
                                if (hyperlink != null)
                                {
                                    linkAddress = hyperlink.Address;
                                }
                            }
                        }
                        else if (objOfInterest is Microsoft.Office.Interop.Excel.Picture)
                        {
                            Microsoft.Office.Interop.Excel.Picture picture = (Microsoft.Office.Interop.Excel.Picture)objOfInterest;
                            if (picture != null && picture.ShapeRange != null && picture.ShapeRange.Count > 0)
                            {
                                // ShapeRange.Item is also 1-based; only the picture's first shape
                                // is examined.
                                Microsoft.Office.Interop.Excel.Shape shape = picture.ShapeRange.Item(1);
                                if (shape != null && shape.Hyperlink != null)
                                {
                                    linkAddress = shape.Hyperlink.Address;
                                }
                            }
                        }
                        if (! string.IsNullOrWhiteSpace(GetGuidFromLinkAddress(Workbook.Name, linkAddress)))
                        {
                            isHyperlink = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogError("ExcelClass.IsTMHyperlinkUnderCursor caught an exception, ", e);
            }

            LogDebug("ExcelClass.IsTMHyperlinkUnderCursor end returning " + isHyperlink);
            return isHyperlink;
        }

        /// <summary>
        /// A polling state machine. The timer is stopped at entry so a slow COM call cannot overlap
        /// the next tick, and each branch either restarts it or hands off. Dirty with the cursor on
        /// an add-in link restarts it. Dirty otherwise reports through TrackSavedWentDirty and
        /// leaves the timer stopped. Dirty while a checkout prompt is pending restarts it. Saved
        /// with no prompt pending restarts it. Saved while a prompt is pending finishes through
        /// SaveAsCompleted. Exceptions restart it too.
        /// </summary>
        protected override void TrackSavedFlagTimer_Elapsed(object sender, System.EventArgs e)
        {
            try
            {
                if (TrackSavedFlagTimer != null)
                {
                    TrackSavedFlagTimer.Stop();

                    // A null Tag makes the ?. chain yield null, and null >= 0 is false, so no Tag
                    // means no prompt pending.
                    bool isPromptingForCheckout = TrackSavedFlagTimer.Tag?.ToString().IndexOf("PromptForCheckOut") >= 0;

                    if (!Workbook.Saved)
                    {
                        TrackSavedFlagTimer.Stop();

                        // check to see if the user is trying to modify a hyperlink
                        if (IsTMHyperlinkUnderCursor())
                        {
                            // Hovering over or clicking a link can clear Saved without a real
                            // edit, but so can a real edit made while the cursor rests there.
                            // Saved is left as it is and the report waits until the cursor has
                            // left the link.
                            TrackSavedFlagTimer.Start();
                        }
                        else if (!isPromptingForCheckout)
                        {
                            // The timer is not restarted on this path, so dirtiness is reported
                            // once until something restarts polling.
                            TrackSavedWentDirty();
                        }
                        else
                        {
                            TrackSavedFlagTimer.Start();
                        }
                    }
                    else if (!isPromptingForCheckout) // been saved, need to restart the timer
                    {
                        TrackSavedFlagTimer.Start();
                    }
                    else
                    {
                        // Reached only when the workbook is saved while the Tag still marks a
                        // checkout prompt.
                        SaveAsCompleted();
                    }
                }
            }
            catch (Exception ex)
            {
                LogInformation("ExcelClass.TrackSavedFlagTimer_Elapsed caught an exception, ", ex);
                TrackSavedFlagTimer?.Start();
            }
        }

        /// <summary>
        /// The work happens at most once, guarded by CompletedSaveAs. If the workbook's current
        /// Path+Name differs from OriginalDictKey, the copy was saved somewhere else: the method
        /// marks completion, clears the timer Tag so later ticks stop treating a prompt as pending,
        /// and, for an agent-managed original with no deferred check-in, sets that file's metadata
        /// back to Downloaded. The workbook is closed whether or not the location changed.
        /// </summary>
        private void SaveAsCompleted()
        {
            if (CompletedSaveAs == false)
            {
                // Documents saved to a different TM Document and a different location.
                if (OriginalDictKey != Workbook.Path + Workbook.Name)
                {
                    CompletedSaveAs = true;

                    TrackSavedFlagTimer.Tag = null;

                    // OriginalDictKey uses the same Path+Name concatenation, so removing the name
                    // leaves the folder. For example "C:\Docsa.xlsx" minus "a.xlsx" gives
                    // "C:\Docs", and Path.Combine rebuilds "C:\Docs\a.xlsx". The metadata sidecar
                    // is that path plus ".json".
                    string orgDocPath = OriginalDictKey.Replace(OriginalName, "");
                    if (!AgentDeferredCheckInInProgress && IntegrationHelper.IsUsingIntegrationAgent(Path.Combine(orgDocPath, OriginalName)))
                    {
                        FileMetadata md = FileMetadataHelper.LoadMetadata(Path.Combine(orgDocPath, OriginalName) + ".json");
                        md.Status = FileEventStatus.Downloaded;
                        FileMetadataHelper.SaveMetadata(md, false);
                    }
                }

                Workbook.Close();
            }
        }

        /// <summary>
        /// Setting Application.Interactive throws while a cell is being edited, so a throw is read
        /// as edit mode. Any other failure here is also reported as edit mode. On the success path
        /// Interactive is left true.
        /// </summary>
        public bool IsCellInEditMode()
        {
            // it is very difficult to know if a cell is in edit mode... and the code below came from the internet
            // it works but not sure if it is the "correct" way to do this.
            bool isInCellEditMode;

            try
            {
                Workbook.Application.Interactive = false;
                Workbook.Application.Interactive = true;
                isInCellEditMode = false;
            }
            catch (Exception)
            {
                // cell is in edit mode
                isInCellEditMode = true;
            }

            LogDebug("ExcelClass.IsCellInEditMode, returning " + isInCellEditMode);
            return isInCellEditMode;
        }

        /// <summary>
        /// Tick handler for the deferred jump. While Excel is still blocked it returns with the
        /// timer enabled, so the next tick retries. Once unblocked it selects the stored GUID and
        /// disposes the timer whether or not the selection succeeded.
        /// </summary>
        protected override void OnJumpToItemTimer_Elapsed(Object sender, System.EventArgs e)
        {

            LogDebug("ExcelClass.OnJumpToItemTimer_Elapsed Begin");

            try
            {
                if (IsBlocked())
                {
                    return;
                }

                SelectHyperlinkNamedCell(delayedLinkGuid);

                if (jumpToItemTimer != null)
                {
                    jumpToItemTimer.Enabled = false;
                    jumpToItemTimer.Dispose();
                    jumpToItemTimer = null;
                }
            }
            catch (Exception ex)
            {
                LogError("ExcelClass.OnJumpToItemTimer_Elapsed caught exception", ex);
            }

            LogDebug("ExcelClass.OnJumpToItemTimer_Elapsed End");
        }

        /// <summary>
        /// drop a hyper link
        /// </summary>
        public override bool DropHyperlinkObject(TmObjectType objectType, string workflowIcon, string label, string location, string linkGuid, string documentExt, bool isVisible = true, bool updatingExistingLink = false, string tooltip = "")
        {
            // Top and left of 0 tell InsertHyperlinkObject to place the link at the selected cell.
            return DropHyperlinkObject(objectType, workflowIcon, label, location, linkGuid, documentExt, 0, 0, isVisible, updatingExistingLink, tooltip);
        }
        /// <summary>
        /// Refuses read-only workbooks unless an existing link is being redrawn. It renders the
        /// link image to a temporary file and inserts it under the shared lock. Outside label
        /// updates it confirms that the hyperlink total grew, then deletes the temp file and
        /// re-activates the workbook. It returns InsertHyperlinkObject's result, or false when no
        /// image could be made.
        /// </summary>
        public bool DropHyperlinkObject(TmObjectType objectType, string workflowIcon, string label, string location, string linkGuid, 
            string documentExt, float top, float left, bool isVisible = true, bool updatingExistingLink = false, string tooltip = "")
        {
            LogDebug("ExcelClass.DropHyperlinkObject Begin");

            bool retValue = false;

            try
            {
                if (Workbook.ReadOnly &&
                    !updatingExistingLink)
                {
                    return false;
                }

                // create the hyperlink image
                string hyperlinkImagePath = "";

                // Normalizes a null icon so CreateHyperlinkImage always receives a string.
                if (workflowIcon == null)
                {
                    workflowIcon = "";
                }

                // Invisible links discard the caller's label and tooltip and use the generic
                // localized ones, each falling back to the resource string.
                if (!isVisible)
                {
                    label = GetLabelEx("BriroVanHyperlink");
                    if (string.IsNullOrEmpty(label))
                    {
                        label = LocalizedResources.BriroVanHyperlink;
                    }

                    tooltip = GetLabelEx("BriroVanHyperlinkProtectedToolTip");
                    if (string.IsNullOrEmpty(tooltip))
                    {
                        tooltip = LocalizedResources.BriroVanHyperlinkProtectedToolTip;
                    }
                }

                hyperlinkImagePath = CreateHyperlinkImage(objectType, workflowIcon, label, documentExt, linkGuid, isVisible);

                if (String.IsNullOrWhiteSpace(hyperlinkImagePath))
                {
                    return false;
                }

                // inserting objects in Word can sometimes cause RPC_E_CALL_REJECTED til Word catches up with
                //        the rest of the world...
                lock (AccessLock)
                {
                    // AccessLock is static, so inserts from every workbook instance and the
                    // removals in OnRemoveHyperlink are serialized on one lock.
                    retValue = InsertHyperlinkObject(linkGuid, hyperlinkImagePath, label, location, objectType, workflowIcon, documentExt, isVisible, top, left, tooltip);
                }

                // check to see the hyperlink was successfully pasted in the document
                if (!IsUpdatingHyperlinkLabels && !HyperlinkPastedInDocument())
                {
                    LogHyperlinkNotPastedInDocumentError();
                }

                // get rid of the temp image file
                if (!String.IsNullOrEmpty(hyperlinkImagePath))
                {
                    // The picture was inserted with SaveWithDocument, so the workbook holds its
                    // own copy and the temp file is no longer needed.
                    System.IO.File.Delete(hyperlinkImagePath);
                }

                Workbook.Activate();
            }
            catch (Exception e)
            {
                LogError("ExcelClass.DropHyperlinkObject caught exception ", e);
            }

            LogDebug("ExcelClass.DropHyperlinkObject end");
            return retValue;
        }

        /// <summary>
        /// Sums Hyperlinks.Count over every worksheet and compares the sum with the baseline. For
        /// example, with a baseline of 4 and a new total of 5 it returns true and the baseline
        /// becomes 5; a total of 4 returns false. If counting throws, it returns true and nothing
        /// is logged.
        /// </summary>
        private bool HyperlinkPastedInDocument()
        {
            bool retValue = true;

            try
            {
                int hyperlinkCount = 0;

                foreach (Worksheet ws in Workbook.Worksheets)
                {
                    hyperlinkCount += ws.Hyperlinks.Count;
                }

                if (hyperlinkCount > OriginalHyperlinkCount)
                {
                    OriginalHyperlinkCount = hyperlinkCount;
                }
                else
                {
                    retValue = false;
                }
            }
            catch (Exception) { }

            return retValue;
        }

        /// <summary>
        /// Builds a diagnostic entry with the Excel version, the blocked state and each open
        /// workbook's path and name. Failures while gathering it are swallowed so logging cannot
        /// break the drop.
        /// </summary>
        private void LogHyperlinkNotPastedInDocumentError()
        {
            string openDocs = string.Empty;

            try
            {
                foreach (Workbook wb in Workbook.Application.Workbooks)
                {
                    openDocs += "\r\n\t" + wb.Path + wb.Name + " ";
                }
                LogError(@"
ExcelClass.DropHyperlinkObject instance in which pasting 2-way hyperlinks fails to create/paste the second half in Excel...
Excel Version: " + Workbook.Application.Version + @"
IsBlocked Value: " + (IsBlocked() ? "true" : "false") + @"
List of open documents: " +
Workbook.Application.Workbooks.Count + " total" + openDocs);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Builds the link URL from the workbook's full path, the GUID, workpaper, group and
        /// visibility. It ends copy/cut mode and cell editing, optionally promotes and selects the
        /// bookmark cell, and computes the anchor position. It then adds either a picture or the
        /// selected range as the anchor and attaches the hyperlink. It returns true only when
        /// Hyperlinks.Add gives back an object. Protection-style COM errors are shown to the user;
        /// others are logged.
        /// </summary>
        internal bool InsertHyperlinkObject(string linkGuid, string imagePath, string hyperlinkText, string bookmarkId, TmObjectType objType, string workflowIcon, string appExt, bool isVisible, float top, float left, string tooltip = "")
        {
            bool retValue = false;

            try
            {
                LogDebug("ExcelClass.InsertHyperlinkObject -- Begin");

                bool isImageLink = !String.IsNullOrEmpty(imagePath);

                // for excel we need it in the format of;
                // brirovanlink://?documentId=3e4f356e6b794b11878571e5a18201b2/workpaper=WPABC/bookmark=tick0001
                string hyperlinkAddr = GetUrlForHyperlink((Workbook.Path + "\\" + Workbook.Name), linkGuid, WorkpaperId, GroupId, isVisible);

                // find the top and left of the currently selected cell, that's where the image will go...
                double cellTop = 0;
                double cellLeft = 0;

                if (Workbook.Application.CutCopyMode == XlCutCopyMode.xlCopy || Workbook.Application.CutCopyMode == XlCutCopyMode.xlCut)
                {
                    // stop the Copy Mode or Else the Hyperlink GUID won't get inserted.
                    Workbook.Application.CutCopyMode = 0;
                }

                // Ends any in-cell edit first, because object-model changes such as adding a
                // hyperlink can fail while a cell is being edited.
                RemoveFocusFromFormulaBar();

                // select the cell being referenced by the target name (bookmarkId)
                if (!String.IsNullOrEmpty(bookmarkId) && bookmarkId != "0")
                {
                    // Promotes a temporary name before selecting it. SelectNamedCell accepts both
                    // prefixes, so selection works whether or not a temporary name existed.
                    ChangeTempBookmark(bookmarkId);
                    SelectNamedCell(bookmarkId);
                }

                // If a shape rather than cells is selected, this cast fails, the general catch
                // logs it and the method returns false.
                Range selectionRange = (Range)Workbook.Application.Selection;
                if (selectionRange != null)
                {
                    if (selectionRange.Cells.Count == 1)
                    {
                        LogDebug("only 1 cell selected");
                    }

                    // The coordinates are truncated to int before testing, so values under 1 count
                    // as unset. For example, top 0.4 and left 0.7 both truncate to 0, and the
                    // selection's position is used instead.
                    if ((int)top == 0 && (int)left == 0)
                    {
                        cellTop = selectionRange.Top;
                        cellLeft = selectionRange.Left;
                    }
                    else
                    {
                        cellTop = top;
                        cellLeft = left;
                    }
                }

                object hyperlinkObject = null;

                // insert the object...
                Worksheet ws = Workbook.ActiveSheet;
                // Without an active worksheet there is nowhere to add the shape or hyperlink.
                if (ws == null)
                {
                    return false;
                }

                // DropHyperlinkObject returns before calling here when the image path is blank, so
                // its calls take this picture branch.
                if (isImageLink)
                {
                    // determine height and width of original image
                    int width = 100;
                    int height = 20;

                    // The picture is added at the image file's own pixel size; the using block
                    // releases the file so it can be deleted later.
                    using (Image image = Bitmap.FromFile(imagePath))
                    {
                        if (image != null)
                        {
                            width = image.Width;
                            height = image.Height;
                        }
                    }

                    if (hyperlinkText == null)
                    {
                        hyperlinkText = string.Empty;
                    }

                    // LinkToFile false and SaveWithDocument true embed the picture, which is why
                    // the temporary image file can be deleted afterwards.
                    Microsoft.Office.Interop.Excel.Shape shape = ws.Shapes.AddPicture(imagePath, Microsoft.Office.Core.MsoTriState.msoFalse,
                        Microsoft.Office.Core.MsoTriState.msoTrue, (float)cellLeft, (float)cellTop, width, height);

                    // The alt text encodes label, GUID, extension, object type, icon and
                    // visibility. UpdateHyperlinkLabels compares it with alt text built from
                    // server data to decide whether a redraw is needed.
                    shape.AlternativeText = GetAltTextForImage(hyperlinkText, linkGuid, appExt, (int)objType, workflowIcon, isVisible);
                    // Move-and-size placement comes from the registry option; otherwise the
                    // picture moves with its cells but keeps its size.
                    shape.Placement = (UseLinkPropMoveAndSize) ? XlPlacement.xlMoveAndSize : XlPlacement.xlMove;

                    shape.Fill.Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
                    shape.PictureFormat.TransparentBackground = Microsoft.Office.Core.MsoTriState.msoTrue;
                    // The image background in this colour is made transparent so the cell shows
                    // through.
                    shape.PictureFormat.TransparencyColor = 0xffffff;
                    // Scaling to 1.0 relative to the original size resets the picture to its
                    // native dimensions.
                    shape.ScaleHeight(1.0f, Microsoft.Office.Core.MsoTriState.msoTrue, Type.Missing);
                    shape.ScaleWidth(1.0f, Microsoft.Office.Core.MsoTriState.msoTrue, Type.Missing);

                    hyperlinkObject = shape;
                }
                else
                {
                    // it's a text link
                    Range textObj = Workbook.Application.Selection.Range;
                    // Text links anchor the hyperlink to the current selection range instead of a
                    // picture.
                    if (selectionRange != null)
                    {
                        hyperlinkObject = textObj;
                    }
                }

                // create the hyperlink
                Hyperlink hyperlink = ws.Hyperlinks.Add(hyperlinkObject, hyperlinkAddr, Type.Missing, String.IsNullOrWhiteSpace(tooltip) ? hyperlinkText : tooltip, isImageLink ? Type.Missing : hyperlinkText);
                if (hyperlink != null)
                {
                    retValue = true;
                }
            }
            catch (COMException comEx)
            {
                // This error code is handled as a protected worksheet and shown to the user. Other
                // COM errors are logged.
                if (comEx.ErrorCode == -2146827284)
                {
                    LogInformation("ExcelClass.InsertHyperlinkObject caught " + comEx + ". Is your worksheet protected?");
                    // The user sees the localized message, falling back to the resource string.
                    // The method still returns false.
                    string msgToShow = GetLabelEx("IsYourWorksheetProtected");
                    if (string.IsNullOrEmpty(msgToShow))
                    {
                        msgToShow = LocalizedResources.MessageBoxErrorInitializingExcel;
                    }
                    ShowMessageBox(msgToShow, LocalizedResources.ConfirmationTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    LogError("ExcelClass.InsertHyperlinkObject caught exception " + comEx);
                }
            }
            catch (Exception e)
            {
                LogError("ExcelClass.InsertHyperlinkObject caught exception " + e);
            }

            LogDebug("ExcelClass.InsertHyperlinkObject -- End, returning " + retValue);
            return retValue;
        }

        /// <summary>
        /// Stops timers and callbacks first so no tick touches a workbook being torn down. It then
        /// closes this workbook's task panes unless the add-in shares one pane for all workbooks,
        /// tells the add-in that the workbook closed, and unhides links if they were hidden. On
        /// failure it disables the buttons, shows the error and returns false.
        /// </summary>
        internal bool CloseWorkbook()
        {
            bool success = true;
            try
            {
                LogDebug("ExcelClass.CloseWorkbook Begin " + TMDocPath + @"\" + Name);

                StopTimers();
                RemoveCallbackEvents();

                if (_addInInst != null)
                {
                    if (!_addInInst.UseOneTaskPaneForAllWorkbooks())
                    {
                        CloseTaskPanes(_addInInst.CustomTaskPanes);
                    }

                    _addInInst.WorkbookHasClosed(TMDocPath, Name);
                }

                if (areLinksHidden)
                {
                    // Passing false makes every add-in link shape visible again before the
                    // workbook goes away.
                    OnShowHideLinksBtn(/*hideLinks:*/ false);
                }

            }
            catch (Exception e)
            {
                BriroVanButtonsEnable = false;
                ShowException(e, string.Empty, string.Empty, true, true, true);
                success = false;
            }
            finally
            {
                LogDebug("ExcelClass.CloseWorkbook End, success == " + success);
            }
            return success;
        }

        /// <summary>
        /// The workbook is closed only after the browser-focus flag has been set. Until then a 250
        /// ms Windows Forms timer is created once, on the UI thread, and its tick calls this method
        /// again when the flag turns true. A leftover timer is disabled before closing.
        /// </summary>
        public override void OnDocumentCheckedIn()
        {
            try
            {
                LogDebug("ExcelClass.OnDocumentCheckedIn Begin");

                if (setBrowserFocusReceived == false)
                {
                    if (BrowserFocusReceivedTimer == null)
                    {
                        TheWindowsFormsSynchronizationContext.Send(d => 
                        {
                            BrowserFocusReceivedTimer = new System.Windows.Forms.Timer();
                            BrowserFocusReceivedTimer.Interval = 250;
                            BrowserFocusReceivedTimer.Enabled = true;
                            BrowserFocusReceivedTimer.Tick += BrowserFocusTimerTick;
                        }, null);
                    }

                    // Returns without closing; the timer tick re-enters this method later.
                    return;
                }
                else if (BrowserFocusReceivedTimer != null)
                {
                    BrowserFocusReceivedTimer.Enabled = false;
                    BrowserFocusReceivedTimer = null;
                }

                Workbook.Close();
            }
            catch (Exception e)
            {
                LogError("ExcelClass.OnDocumentCheckedIn caught an exception: ", e);
            }

            LogDebug("ExcelClass.OnDocumentCheckedIn End");
        }

        /// <summary>
        /// The timer is cleared before re-entering OnDocumentCheckedIn, so the call takes the
        /// closing path and does not create a new timer.
        /// </summary>
        private void BrowserFocusTimerTick(object sender, System.EventArgs e)
        {
            if (setBrowserFocusReceived)
            {
                if (BrowserFocusReceivedTimer != null)
                {
                    BrowserFocusReceivedTimer.Stop();
                    BrowserFocusReceivedTimer = null;
                }

                OnDocumentCheckedIn();
            }
        }

        /// <summary>
        /// Asks the base class whether a link is waiting to be scrolled to for this workbook's full
        /// path and jumps to it. It returns false when nothing is pending, the id is blank or a
        /// call throws.
        /// </summary>
        public override bool OnJumpToItemInDocument()
        {
            string itemToSelect = null;

            try
            {
                LogDebug("ExcelClass.OnJumpToItemInDocument start");

                if (GetLinkToScroll(Workbook.Path + "\\" + Workbook.Name, out itemToSelect))
                {
                    if (!string.IsNullOrWhiteSpace(itemToSelect))
                    {
                        return OnJumpToItemInDocument(itemToSelect);
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("ExcelClass.OnJumpToItemInDocument() caught an exception ex: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// When Excel is blocked or jumps are delayed, the GUID is stored and a 100 ms Windows
        /// Forms timer is started on the UI thread. The method returns true at once even though the
        /// jump happens later. A later call overwrites the stored GUID, so only the latest pending
        /// jump is made.
        /// </summary>
        public override bool OnJumpToItemInDocument(string linkGuid)
        {
            LogDebug("ExcelClass.OnJumpToItemInDocument Begin, linkGuid = " + linkGuid);

            bool isSuccess = true;

            try
            {
                if (String.IsNullOrEmpty(linkGuid))
                {
                    return false;
                }

                if (this.IsBlocked() || this.DelayJumpToItem)
                {
                    LogDebug("ExcelClass.OnJumpToItemInDocument is blocked setting delayed navigation timer");
                    // this will get fired every second until the on timer event exits, 
                    // which will only happen when the doc is not blocked
                    delayedLinkGuid = linkGuid;
                    TheWindowsFormsSynchronizationContext.Send(d => 
                        {
                            if (jumpToItemTimer == null)
                            {
                                jumpToItemTimer = new System.Windows.Forms.Timer();
                                jumpToItemTimer.Tick += this.OnJumpToItemTimer_Elapsed;
                            }
                            jumpToItemTimer.Enabled = true;
                            jumpToItemTimer.Interval = 100; // move a little faster...
                        }, null);
                }
                else
                {
                    isSuccess = SelectHyperlinkNamedCell(linkGuid);
                }
            }
            catch (Exception e)
            {
                LogError("ExcelClass.OnJumpToItemInDocument caught exception", e);
            }
            finally
            {
                LogDebug("ExcelClass.OnJumpToItemInDocument End returning " + isSuccess);
            }

            return isSuccess;
        }

        /// <summary>
        /// Brings Excel and this workbook to the foreground, builds the visible-form URL for the
        /// GUID and lets the helper find and select the cell it refers to. It returns the helper's
        /// result, or false on exceptions.
        /// </summary>
        public bool SelectHyperlinkNamedCell(string linkGuid)
        {
            bool retValue = false;
            try
            {
                Workbook.Activate();

                if (!Workbook.Application.Visible)
                {
                    Workbook.Application.Visible = true;
                }

                OfficeBaseClass.SetForegroundWindow(Workbook.Application.Hwnd); //also sets focus

                // for excel we need it in the format of;
                // brirovanlink://?documentId=3e4f356e6b794b11878571e5a18201b2/workpaper=WPABC/bookmark=tick0001
                string hyperlinkAddr = GetUrlForHyperlink(Workbook.Path + "\\" + Workbook.Name, linkGuid, WorkpaperId, GroupId, /*isVisible:*/ true);
                retValue = _excelHelpers.SelectHyperlinkNamedCell(Workbook, hyperlinkAddr);
            }
            catch (Exception e)
            {
                LogError("ExcelClass.SelectHyper.,inkNamedCell caught an exception: ", e);
            }

            return retValue;
        }

        /// <summary>
        /// Success means a temporary name for this bookmark was found and renamed to its confirmed
        /// form.
        /// </summary>
        public override bool OnUpdatedBookmarkInDocument(string bookmark)
        {
            LogDebug("ExcelClass.OnUpdatedBookmarkInDocument Begin");

            bool isSuccess = false;

            try
            {
                isSuccess = !string.IsNullOrEmpty(ChangeTempBookmark(bookmark));
            }
            catch (Exception e)
            {
                LogError("ExcelClass.OnUpdatedBookmarkInDocument caught exception", e);
            }

            LogDebug("ExcelClass.OnUpdatedBookmarkInDocument End");

            return isSuccess;
        }
        /// <summary>
        /// Finds the first workbook name equal to either the confirmed or the temporary prefix plus
        /// the id. It activates that name's worksheet before selecting the range, because
        /// Range.Select fails on a sheet that is not active. Names whose range parent is not a
        /// worksheet are passed over. An exception from a matching name ends the whole search with
        /// false.
        /// </summary>
        internal bool SelectNamedCell(string namedCell)
        {
            LogDebug("ExcelClass.SelectNamedCell Begin");

            bool success = false;

            try
            {
                if (String.IsNullOrEmpty(namedCell))
                {
                    return false;
                }

                foreach (Name nameObj in Workbook.Names)
                {
                    if (nameObj != null)
                    {
                        if (nameObj.Name == TMBookmarkPrefix + namedCell || nameObj.Name == TMTempBookmarkPrefix + namedCell)
                        {
                            if (nameObj.RefersToRange.Parent is Worksheet)
                            {
                                ((Worksheet)(nameObj.RefersToRange.Parent)).Activate();
                                nameObj.RefersToRange.Select();
                                success = true;
                                break;
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                LogError("ExcelClass.SelectNamedCell caught exception, namedCell = " + namedCell, e);
            }

            LogDebug("ExcelClass.SelectNamedCell End returning " + success);
            return success;
        }

        /// <summary>
        /// A null workbook counts as blocked. The test reads InactiveListBorderVisible and writes
        /// the same value back on the UI thread. The write changes nothing visible but fails while
        /// Excel rejects object-model calls. Control.Invoke-based Send rethrows that failure here,
        /// and any exception makes the result true.
        /// </summary>
        public override bool IsBlocked()
        {
            bool retValue = false;
            try
            {
                LogDebug("ExcelClass.IsBlocked Begin");
                Workbook wb = Workbook;
                if (wb == null)
                {
                    return true;
                }
                TheWindowsFormsSynchronizationContext.Send(d =>
                  {
                      bool isInactiveListBorderVisible = wb.InactiveListBorderVisible;
                      wb.InactiveListBorderVisible = isInactiveListBorderVisible;
                  }, null);

                // if we get here things must not be blocked
            }
            catch (Exception e)
            {
                // COMException -2146777998 if blocked.
                retValue = true;
                LogInformation("ExcelClass.IsBlocked caught exception", e);
            }
            finally
            {
                LogDebug("ExcelClass.IsBlocked() returning " + retValue);
            }
            return retValue;
        }

        /// <summary>
        /// The base check can veto. Only a writable workbook gets a new named cell; a read-only one
        /// sends an empty id. After the base check it returns true even when a later step threw.
        /// </summary>
        public override bool OnCopyForHyperlinkBtn()
        {
            try
            {
                if (!base.OnCopyForHyperlinkBtn())
                {
                    return false;
                }

                LogDebug("ExcelClass.OnCopyForHyperlinkBtn Begin");

                string cellId = string.Empty;

                if (!Workbook.ReadOnly)
                {
                    cellId = _excelHelpers.CreateNamedCell(Workbook);
                }

                SendCopyLinkBtnToServer(cellId);
            }
            catch (Exception e)
            {
                LogError("ExcelClass.OnCopyForHyperlinkBt caught exception", e);
            }

            LogDebug("ExcelClass.OnCopyForHyperlinkBtn End");

            return true;
        }

        /// <summary>
        /// Same pattern as the copy button: base veto, a named cell only when writable, and true
        /// once past the base check.
        /// </summary>
        public override bool OnAddIssueBtn()
        {
            try
            {
                if (!base.OnAddIssueBtn())
                {
                    return false;
                }

                LogDebug("ExcelClass.OnAddIssueBtn Begin");

                LogDebug("ExcelClass.OnAddIssueBtn reentrant code detected, Attach and Debug");

                string cellId = string.Empty;

                if (!Workbook.ReadOnly)
                {
                    cellId = _excelHelpers.CreateNamedCell(Workbook);
                }

                AddIssue(cellId);
            }
            catch (Exception e)
            {
                LogError("ExcelClass.OnAddIssueBtn caught exception", e);
            }

            LogDebug("ExcelClass.OnAddIssueBtn End");

            return true;
        }

        /// <summary>
        /// Same pattern: the named cell is created only when writable, and the note is added
        /// against it or against an empty id.
        /// </summary>
        public override bool OnAddNoteBtn()
        {
            try
            {
                if (!base.OnAddNoteBtn())
                {
                    return false;
                }

                LogDebug("ExcelClass.OnAddNoteBtn Begin");

                string cellId = string.Empty;

                if (!Workbook.ReadOnly)
                {
                    cellId = _excelHelpers.CreateNamedCell(Workbook);
                }

                AddNote(cellId);
            }
            catch (Exception e)
            {
                LogError("ExcelClass.OnAddNoteBtn caught exception", e);
            }

            LogDebug("ExcelClass.OnAddNoteBtn End");
            return true;
        }

        /// <summary>
        /// Under the shared lock the baseline is lowered only when a shape was actually deleted, so
        /// HyperlinkPastedInDocument keeps comparing against the real total. It returns true unless
        /// an exception occurred, even if nothing matched.
        /// </summary>
        public override bool OnRemoveHyperlink(string linkGuid)
        {
            bool isSuccessful = true;

            try
            {
                LogDebug("ExcelClass.OnRemoveHyperlink Begin");

                lock (AccessLock)
                {
                    if (SelectThenDeleteHyperlink(linkGuid))
                    {
                        OriginalHyperlinkCount--;
                    }
                }
            }
            catch (Exception e)
            {
                LogError("ExcelClass.OnRemoveHyperlink caught an exception", e);
                isSuccessful = false;
            }

            LogDebug("ExcelClass.OnRemoveHyperlink End");

            return isSuccessful;
        }


        /// Used by the diagnostic utility to know which hyperlink is currently selected.
        public override string IsHyperlinkSelected()
        {
            LogDebug("ExcelClass.IsHyperlinkSelected Begin");

            string retValue = string.Empty;

            try
            {

                dynamic selection = Workbook.Application.Selection;
                if (selection != null && selection is Microsoft.Office.Interop.Excel.Picture)
                {
                    Microsoft.Office.Interop.Excel.Picture shapeSelected = (Microsoft.Office.Interop.Excel.Picture)selection;
                    if (shapeSelected != null)
                    {
                        string selectedName = shapeSelected.Name;
                        Microsoft.Office.Core.MsoShapeType selectedType = shapeSelected.ShapeRange.Type;
                        Worksheet worksheet = Workbook.ActiveSheet;
                        if (worksheet != null)
                        {
                            foreach (Microsoft.Office.Interop.Excel.Shape shape in worksheet.Shapes)
                            {
                                if (shape != null)
                                {
                                    if (shape.Type == selectedType && shape.Name == selectedName)
                                    {
                                        Microsoft.Office.Interop.Excel.Hyperlink shapeHyperlink = shape.Hyperlink;
                                        if (shapeHyperlink != null)
                                        {
                                            retValue = GetGuidFromLinkAddress(Workbook.Name, shapeHyperlink.Address);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogError("ExcelClass.IsHyperlinkSelected caught exception", e);
            }

            LogDebug("ExcelClass.IsHyperlinkSelected End, returning " + (retValue.Length == 0 ? "(Empty)" : retValue));

            return retValue;
        }

        /// <summary>
        /// Starts true and becomes false only when a matching shape on the active sheet has a
        /// hyperlink whose address lacks the not-visible marker. A selection that is not a picture,
        /// or a picture with no hyperlink, therefore yields true.
        /// </summary>
        public override bool DoesSelectedHyperlinkContainNotVisible()
        {
            bool retValue = true;

            try
            {

                dynamic selection = Workbook.Application.Selection;
                if (selection != null && selection is Microsoft.Office.Interop.Excel.Picture)
                {
                    Microsoft.Office.Interop.Excel.Picture shapeSelected = (Microsoft.Office.Interop.Excel.Picture)selection;
                    if (shapeSelected != null)
                    {
                        string selectedName = shapeSelected.Name;
                        Microsoft.Office.Core.MsoShapeType selectedType = shapeSelected.ShapeRange.Type;
                        Worksheet worksheet = Workbook.ActiveSheet;
                        if (worksheet != null)
                        {
                            foreach (Microsoft.Office.Interop.Excel.Shape shape in worksheet.Shapes)
                            {
                                if (shape != null)
                                {
                                    if (shape.Type == selectedType && shape.Name == selectedName)
                                    {
                                        Microsoft.Office.Interop.Excel.Hyperlink shapeHyperlink = shape.Hyperlink;
                                        if (shapeHyperlink != null && !shapeHyperlink.Address.Contains(BriroVanLinkNotVisible))
                                        {
                                            retValue = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogError("ExcelClass.DoesSelectedHyperlinkContainNotVisible caught exception", e);
            }

            return retValue;
        }

        /// <summary>
        /// Walks every worksheet's shapes from the highest index down to 1. It compares the
        /// visible-form URL for the GUID with each shape hyperlink's Name. The first match is
        /// selected on its activated sheet, deleted, and reported at once, so at most one shape is
        /// removed per call.
        /// </summary>
        internal bool SelectThenDeleteHyperlink(string linkGuid)
        {
            LogDebug("ExcelClass.SelectThenDeleteHyperlink Begin");

            bool isRemoved = false;
            try
            {
                foreach (Worksheet wsh in Workbook.Worksheets)
                {
                    if (wsh.Shapes != null)
                    {
                        for (int i = wsh.Shapes.Count; i > 0; i--)
                        {
                            Microsoft.Office.Interop.Excel.Shape shape = wsh.Shapes.Item(i);
                            if (shape != null && shape.Hyperlink != null)
                            {
                                Microsoft.Office.Interop.Excel.Hyperlink shapeHyperlink = shape.Hyperlink;
                                if (shapeHyperlink != null)
                                {
                                    if (GetUrlForHyperlink(Workbook.Path + "\\" + Workbook.Name, linkGuid, WorkpaperId, GroupId, /*isVisible:*/ true) == shapeHyperlink.Name)
                                    {
                                        wsh.Activate();
                                        shape.Select();
                                        shape.Delete();
                                        isRemoved = true;
                                        return isRemoved;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogError("ExcelClass.SelectThenDeleteHyperlink caught exception", e);
            }
            finally
            {
                LogDebug("ExcelClass.SelectThenDeleteHyperlink End, returning " + isRemoved);
            }

            return isRemoved;
        }

        /// <summary>
        /// Renames every name equal to the temporary prefix plus the id to the confirmed prefix
        /// plus the id. It returns the confirmed name, or empty when none matched or renaming
        /// threw.
        /// </summary>
        internal string ChangeTempBookmark(string tempBookmarkId)
        {
            LogDebug("ExcelClass.ChangeTempBookmark Begin");
            string bookmark = string.Empty;
            try
            {
                foreach (Name nameObj in Workbook.Names)
                {
                    // Renames temporary names to confirmed ones and returns the new name. Names
                    // already prefixed TMB are left alone.
                    if (nameObj != null && nameObj.Name == TMTempBookmarkPrefix + tempBookmarkId)
                    {
                        nameObj.Name = TMBookmarkPrefix + tempBookmarkId;
                        bookmark = TMBookmarkPrefix + tempBookmarkId;
                    }
                }

            }
            catch (Exception e)
            {
                LogError("ExcelClass.ChangeTempBookmark caught exception", e);
            }

            LogDebug("ExcelClass.ChangeTempBookmark End, returning " + bookmark);

            return bookmark;
        }

        /// <summary>
        /// Base veto first. A writable workbook gets a fresh named cell, whose id, or empty for
        /// read-only, is sent to the server for the paste. It returns true past the base check.
        /// </summary>
        public override bool OnPasteHyperlinkBtn()
        {
            try
            {
                if (!base.OnPasteHyperlinkBtn())
                {
                    return false;
                }

                string namedCell = string.Empty;

                if (!Workbook.ReadOnly)
                {
                    namedCell = _excelHelpers.CreateNamedCell(Workbook);
                }

                base.SendPasteLinkBtnToServer(namedCell);
            }
            catch (Exception e)
            {
                LogError("ExcelClass.OnPasteHyperlinkBtn caught an exception: ", e);
            }

            return true;
        }

        /// <summary>
        /// The wait window appears only when the integration agent does not manage this file.
        /// Checkout is requested by full path in both cases.
        /// </summary>
        public override void OnCheckOut()
        {
            try
            {
                LogDebug("ExcelClass.OnCheckOut Begin");

                if (!IntegrationHelper.IsUsingIntegrationAgent(Workbook.Path + "\\" + Workbook.Name))
                {
                    PleaseWaitExcel();
                }

                CheckOutDocument(Workbook.Path + "\\" + Workbook.Name);
            }
            catch (Exception e)
            {
                LogError("ExcelClass.OnCheckOut caught an exception: ", e);
            }

            LogDebug("ExcelClass.OnCheckOut End");
        }

        /// <summary>
        /// Agent-managed files: if the workbook is saved and unchanged since checkout and download,
        /// the user may clear the checkout, and the workbook closes either way. Otherwise it is
        /// saved, closed, and a check-in comment form is shown. Other files check in at once when
        /// nothing blocks it. If not, they save first and check in later, either through the
        /// server's save acknowledgement (CheckInAfterSave) or through a one-second polling timer
        /// when the server sends none.
        /// </summary>
        public override void OnCheckIn()
        {
            LogDebug("ExcelClass.OnCheckIn Begin");

            try
            {
                string linkedDoc = Workbook.Path + "\\" + Workbook.Name;
                if (IntegrationHelper.IsUsingIntegrationAgent(linkedDoc))
                {
                    if (Workbook.Saved && !ModifiedSinceCheckout && !ModifiedSinceDownload(linkedDoc))
                    {
                        if (ShowMessageBox(GetLabelEx("NoChangesClearCheckout"), LocalizedResources.ConfirmationTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            var md = FileMetadataHelper.LoadMetadata(linkedDoc + ".json");
                            md.CheckInRequested = false;
                            md.ClearCheckOutRequested = true;
                            md.Status = FileEventStatus.Downloaded;
                            FileMetadataHelper.SaveMetadata(md, false);
                        }

                        // Set before Close so code running during the close sees that a deferred
                        // check-in is in progress.
                        _agentDeferredCheckInInProgress = true;
                        Workbook.Close();
                        return;
                    }
                    else
                    {
                        _agentDeferredCheckInInProgress = true;
                        Workbook.Save();
                        Workbook.Close();
                        // The form gets the path captured before Close, because the closed
                        // Workbook object can no longer be used.
                        CheckInCommentForm checkInCommentForm = new CheckInCommentForm(linkedDoc);
                        checkInCommentForm.ShowDialog();
                        checkInCommentForm.Dispose();
                    }

                    LogDebug("ExcelClass.OnCheckIn Agent End");
                    return;
                }
                else
                {
                    LogDebug(string.Format("ExcelClass.OnCheckIn Begin ServerSendsSaveAck {0} IsSaveAckPending {1}", ServerSendsSaveAck, IsSaveAckPending));

                    // Equivalent to !ServerSendsSaveAck || !IsSaveAckPending: the immediate
                    // check-in is skipped only while an expected acknowledgement is still
                    // outstanding.
                    if ((ServerSendsSaveAck && !IsSaveAckPending) || !ServerSendsSaveAck)
                    {
                        // Both conditions are needed: a cell being edited holds typed text that is
                        // not yet part of the saved workbook.
                        if (Workbook.Saved && !IsCellInEditMode())
                        {
                            _checkInAlreadyPerformed = true;
                            CheckInDocument();
                            return;
                        }
                    }

                    if (ServerSendsSaveAck)
                    {
                        PleaseWaitExcel();
                        CheckInAfterSave = true;
                    }

                    // If an acknowledgement is already pending, a save is in flight and is not
                    // started again.
                    if (!IsSaveAckPending)
                    {
                        Workbook.Save();
                    }

                    if (!ServerSendsSaveAck)
                    {
                        // Created only once. The System.Timers.Timer raises Elapsed on a
                        // thread-pool thread, and afterSaveTimerElapsed polls Saved every 1000 ms.
                        if (AfterSaveTimer == null)
                        {
                            LogDebug("Starting afterSaveTimerElapsed timer");
                            AfterSaveTimerEscapeCounter = 0;
                            AfterSaveTimer = new System.Timers.Timer();
                            AfterSaveTimer.Interval = 1000;
                            AfterSaveTimer.Enabled = true;
                            AfterSaveTimer.Elapsed += new ElapsedEventHandler(afterSaveTimerElapsed);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Dropping the reference does not stop a System.Timers.Timer, so it is stopped
                // first.
                if (AfterSaveTimer != null)
                {
                    AfterSaveTimer.Enabled = false;
                    AfterSaveTimer = null;
                }

                // Clearing this flag marks that no check-in was carried out on this attempt.
                _checkInAlreadyPerformed = false;

                LogError("ExcelClass.OnCheckIn caught an exception: ", e);
            }

            LogDebug("ExcelClass.OnCheckIn End");
        }

        public override void PleaseWaitOfficeApp()
        {
            PleaseWaitExcel();
        }

        /// <summary>
        /// Sets a marker caption on this Excel instance so its main window can be told apart from
        /// other Excel processes by title. The wait window is shown over the first process whose
        /// title contains the marker, or over the window class "XLMAIN" when none does. The finally
        /// block always resets the caption to empty.
        /// </summary>
        private void PleaseWaitExcel()
        {
            IntPtr winToShowOnTop = IntPtr.Zero;

            try
            {
                // We should be able to assume that we are in a valid state,
                // as this is invoked only directly by the _proxy side.
                _addInInst.Application.Caption = "{TM}";
                // GetProcessesByName takes the name without ".exe"; a fresh Process object is
                // created for each process, so MainWindowTitle reflects the caption just set.
                foreach (Process process in Process.GetProcessesByName("excel"))
                {
                    if ((process.MainWindowTitle ?? "").Contains("{TM}"))
                    {
                        winToShowOnTop = process.MainWindowHandle;
                        break;
                    }
                }

                if (winToShowOnTop != IntPtr.Zero)
                {
                    LogDebug(String.Format("PleaseWait.ShowWindow: {0}", winToShowOnTop));
                    PleaseWait.ShowWindow(winToShowOnTop, null, null);
                }
                else
                {
                    LogDebug(String.Format("PleaseWait.ShowWindow: XLMAIN"));
                    PleaseWait.ShowWindow(IntPtr.Zero, "XLMAIN", null);
                }
            }
            catch (Exception e)
            {
                LogError("PleaseWait.ShowWindow caught an exception, ", e);
            }
            finally
            {
                _addInInst.Application.Caption = "";
            }
        }

        /// <summary>
        /// Each tick checks in as soon as the workbook reports saved. Otherwise it counts. The
        /// post-increment compares the old value, so with the counter starting at 0 the test first
        /// passes on the 62nd unsaved tick, about 62 seconds, and the timer is then dropped without
        /// a check-in.
        /// </summary>
        private void afterSaveTimerElapsed(object sender, ElapsedEventArgs e)
        {
            LogDebug("afterSaveTimerElapsed, saved = " + Workbook.Saved);

            if (Workbook.Saved == true)
            {
                AfterSaveTimer.Enabled = false;
                AfterSaveTimer = null;
                _checkInAlreadyPerformed = true;
                CheckInDocument();
            }
            else
            {
                if (AfterSaveTimerEscapeCounter++ > 60)
                {
                    AfterSaveTimer.Enabled = false;
                    AfterSaveTimer = null;
                    LogDebug("AfterSaveTimerEscapeCounter exceeded, save timer stopped");
                }
            }
        }

        /// <summary>
        /// Only hyperlinks whose address contains the add-in prefix are touched. Their shapes are
        /// hidden or shown, and text links and other hyperlinks keep their state. A failure partway
        /// is logged and leaves the earlier sheets already changed.
        /// </summary>
        public override void OnShowHideLinksBtn(bool hideLinks)
        {
            try
            {
                foreach (Worksheet sheet in Workbook.Worksheets)
                {
                    // I could do .Shapes.SelectAll() and based on how many shapes are selected determine if particular ones are TM's
                    // but I decided that the SelectAll approach could run into something that is currently selected that isn't a shape
                    // and could mess things up.
                    foreach (Hyperlink link in sheet.Hyperlinks)
                    {
                        if (link != null && (link.Address != null) && link.Address.Contains(TMLinkPrefix))
                        {
                            Shape shape = link.Shape;
                            if (shape != null && link.Address.Contains(TMLinkPrefix))
                            {
                                shape.Visible = (hideLinks) ? Microsoft.Office.Core.MsoTriState.msoFalse : Microsoft.Office.Core.MsoTriState.msoTrue;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogError("OnHideLinksBtn caught an exception", e);
            }
        }

        /// <summary>
        /// Ends cell editing, then pastes the clipboard into each cell of every area separately.
        /// Multi-cell and multi-area selections therefore receive one paste per cell, each anchored
        /// at that cell. If the selection is not a range, the cast throws and is logged.
        /// </summary>
        public override void OnPasteOffice()
        {
            LogDebug("ExcelClass.OnPasteOffice Begin");

            try
            {
                Range selectionRange = (Range)Workbook.Application.Selection;
                // kill edit mode... else the paste does not happen
                RemoveFocusFromFormulaBar();

                foreach (Range area in selectionRange.Areas)
                {
                    foreach (Range cell in area.Cells)
                    {
                        if (cell != null)
                        {
                            cell.PasteSpecial(XlPasteType.xlPasteAll, XlPasteSpecialOperation.xlPasteSpecialOperationNone);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogError("ExcelClass.OnPasteOffice caught exception", e);
            }

            LogDebug("ExcelClass.OnPasteOffice End");
        }

        /// <summary>
        /// Does nothing unless a cell is being edited. It posts an Enter key-down to Excel's main
        /// window to commit the edit. PostMessage only queues the message and returns without
        /// waiting for Excel to handle it.
        /// </summary>
        protected void RemoveFocusFromFormulaBar()
        {
            if (!IsCellInEditMode())
            {
                // cell is not in edit mode
                return;
            }

            PostMessage(
                new IntPtr(Workbook.Application.Hwnd),
                (UInt32)NativeMethods.WindowMessages.WM_KEYDOWN,
                13, // ENTER key.
                0);
        }

        /// <summary>
        /// Makes the application visible, restores it from minimized, and activates this workbook
        /// if another one is active. It then makes the active window visible and restored, and
        /// finally brings Excel to the foreground. The active-workbook test compares names only, so
        /// a same-named workbook from another folder counts as already active.
        /// </summary>
        protected override void OnSetAddinFocus()
        {
            if (!Workbook.Application.Visible)
            {
                Workbook.Application.Visible = true;
            }

            if (Workbook.Application.WindowState == XlWindowState.xlMinimized)
            {
                Workbook.Application.WindowState = XlWindowState.xlNormal;
            }

            if (Workbook.Application.ActiveWorkbook.Name != Workbook.Name)
            {
                Workbook.Activate();
            }

            if (!Workbook.Application.ActiveWindow.Visible)
            {
                Workbook.Application.ActiveWindow.Visible = true;
            }

            if (Workbook.Application.ActiveWindow.WindowState == XlWindowState.xlMinimized)
            {
                Workbook.Application.ActiveWindow.WindowState = XlWindowState.xlNormal;
            }

            OfficeBaseClass.SetForegroundWindow(Workbook.Application.Hwnd);
        }

        /// <summary>
        /// Returns null when the value is missing or is not a DWORD, because the as-int? cast gives
        /// null for other types. It returns true only for 1; any other integer, for example 2 or 0,
        /// gives false.
        /// </summary>
        public bool? GetExcelLinkMoveAndSizeRegValue()
        {
            bool? retVal = null;
            try
            {
                LogDebug("ExcelClass.GetExcelLinkMoveAndSizeRegValue Begin");
                string regPath = @"HKEY_CURRENT_USER\Software\MELRILIX\BriroVan\AdvancedIntegration\";
                string regValue = "ExcelLinkMoveAndSize";

                int? moveAndSize = Microsoft.Win32.Registry.GetValue(regPath, regValue, null) as int?;
                if (moveAndSize.HasValue)
                {
                    retVal = false;
                    if (moveAndSize == 1)
                    {
                        retVal = true;
                    }
                }
            }
            catch (Exception e)
            {
                LogError("ExcelClass.GetExcelLinkMoveAndSizeRegValue caught an exception: ", e);
            }
            LogDebug("ExcelClass.GetExcelLinkMoveAndSizeRegValue End, value = " + (retVal.HasValue ? retVal.ToString() : "no entry"));
            return retVal;
        }

        /// <summary>
        /// Refreshes every add-in link from server data with screen updating off. Old-format
        /// addresses are rewritten. Links whose alt text differs from the server's are redrawn at
        /// the same spot, links with stale addresses are corrected, and links missing from the
        /// server list are deleted. At the end the workbook is marked saved, and the user's
        /// original active cell is restored. Screen updating is turned back on in the finally block
        /// even when something fails.
        /// </summary>
        public override void UpdateHyperlinkLabels()
        {
            this.IsUpdatingHyperlinkLabels = true;

            Range wasActiveCell = null;
            Range actualCell = null;

            try
            {
                LogDebug("ExcelClass.UpdateHyperlinkLabels Begin");

                // selecting objects while screen updates activated army-crawls the display updates.
                // therefore we want screen updating off during this procedure.
                Workbook.Application.ScreenUpdating = false;

                // When this returns null, the loop below neither redraws nor deletes anything;
                // only old-format addresses are rewritten.
                List<HyperlinkData> linksFromServer = GetHyperlinksForWP();

                Guid docIdGuid = Guid.NewGuid();
                docIdGuid.ToString("N");

                foreach (Worksheet ws in Workbook.Worksheets)
                {
                    // Adds to the current baseline rather than replacing it.
                    this.OriginalHyperlinkCount += ws.Hyperlinks.Count;
                }

                // look through all the Hyperlinks
                foreach (Worksheet sheet in Workbook.Worksheets)
                {
                    // A copy of the sheet's links: redrawing or deleting a link's shape below
                    // changes sheet.Hyperlinks, whose enumeration would then skip the next link.
                    foreach (Hyperlink link in sheet.Hyperlinks.Cast<Hyperlink>().ToList())
                    {
                        try
                        {
                            if (link == null)
                            {
                                continue;
                            }

                            string linkAddress = link.Address.ToUpper();

                            // See TMD-3782, TMD-3785
                            // older doc's with TMLINK in the URL, change to BRIROVANLINK.
                            if (linkAddress.Contains("TMLINK"))
                            {
                                string[] tokens = linkAddress.Split(new[] { '/' });

                                // make sure there are are least 3 tokens; skip index 0, 1, get the guid in UPPERCASE
                                if (tokens.Length > 2)
                                {
                                    string newFormatAddress = GetUrlForHyperlink((Workbook.Path + "\\" + Workbook.Name), tokens[2], WorkpaperId, GroupId, /*isVisible:*/ true);
                                    link.Address = newFormatAddress;
                                    // The sub-address is cleared because the new-format URL
                                    // carries the whole target.
                                    link.SubAddress = string.Empty;
                                }
                            }

                            if ((link.Address != null) && link.Address.Contains(TMLinkPrefix) &&
                                linksFromServer != null)
                            {
                                Shape shape = link.Shape;
                                if (shape != null)
                                {
                                    // get the bookmark id of the hyperlink the user clicked on.
                                    string bookmarkId = GetGuidFromLinkAddress(Workbook.Name, link.Address);
                                    // An address with no GUID for this workbook is left untouched.
                                    if (String.IsNullOrWhiteSpace(bookmarkId))
                                    {
                                        continue;
                                    }
                                    bool foundBm = false;
                                    bool errOccured = false;
                                    // The id may be replaced by the one used in the server list
                                    // before matching against it.
                                    bookmarkId = GetTmPlusLinkFromAmLink(bookmarkId, linksFromServer); // check for AM link.

                                    foreach (HyperlinkData linkitem in linksFromServer)
                                    {
                                        try
                                        {
                                            // The match is case-insensitive, so an upper-cased
                                            // GUID from the address still matches the server's
                                            // bookmark.
                                            if (linkitem.Bookmark.Equals(bookmarkId, StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                /// compare ALTERNATIVE TEXT in the link in the document to what is in the database
                                                /// if the alternate text does not match update the alternate text.

                                                foundBm = true;
                                                string newImageAltText = GetAltTextForImage(linkitem);
                                                if (shape.AlternativeText != newImageAltText)
                                                {
                                                    // The first active cell seen is remembered so it can
                                                    // be restored after all sheets are done.
                                                    if (wasActiveCell == null && Workbook.Application.ActiveCell != null)
                                                    {
                                                        wasActiveCell = Workbook.Application.ActiveCell;
                                                    }

                                                    if (Workbook.ActiveSheet != sheet)
                                                    {
                                                        sheet.Activate();
                                                    }

                                                    // why not re-use the same shape we already have?
                                                    // Apparently BriroVan originally did it this way because
                                                    // of limitations in the OOM, but no big deal.

                                                    if (actualCell == null && Workbook.Application.ActiveCell != null)
                                                    {
                                                        actualCell = Workbook.Application.ActiveCell;
                                                    }
                                                    /// if selected thumbprint was moved by a completely separate app testing it wont go back
                                                    /// it would seem that editlabel isnt supported in excel
                                                    shape.Select();
                                                    float newShapeLeft = shape.Left;
                                                    float newShapeTop = shape.Top;
                                                    shape.TopLeftCell.Select();
                                                    if (this.DropHyperlinkObject(linkitem.TargetObjectType, linkitem.WorkflowStateIcon, linkitem.Label, "0", 
                                                        linkitem.Bookmark, linkitem.DocumentExt, newShapeTop, newShapeLeft, linkitem.IsVisible, true, ""))
                                                    {
                                                        // The old shape is deleted only when the replacement
                                                        // was inserted. updatingExistingLink true lets this
                                                        // happen even in a read-only workbook.
                                                        shape.Delete();
                                                    }
                                                }
                                                else
                                                {
                                                    // ...else url changed. correct it 
                                                    string url = OfficeBaseClass.GetUrlForHyperlink((Workbook.Path + "\\" + Workbook.Name), bookmarkId, WorkpaperId, GroupId, linkitem.IsVisible);
                                                    // Compare Hyperlink address ignoring case(Since Excel adds links with Lowercase guids)
                                                    if (link.Address != null && link.Address != url)
                                                    {
                                                        // The address is rebuilt with the server item's
                                                        // visibility, so a visibility change is also written
                                                        // back here.
                                                        link.Address = url;
                                                    }
                                                }
                                                // Only the first server item matching the bookmark
                                                // is used.
                                                break;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            LogError("ExcelClass.UpdateHyperlinkLabels caught an exception while updating a specific link: " + ex.Message);
                                            errOccured = true;
                                        }
                                    } /// foreach HyperlinkData

                                    // A link is deleted only when no server item matched and no
                                    // comparison threw, so an error never leads to a deletion.
                                    if (!foundBm && !errOccured)
                                    {
                                        // if the hyperlink has been deleted from the workpaper...
                                        if (Workbook.ActiveSheet != sheet)
                                        {
                                            sheet.Activate();
                                        }

                                        shape.Delete();
                                    }


                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogError("ExcelClass.UpdateHyperlinkLabels caught an exception looping through workbook links: " + ex.Message);
                        }
                    }

                    try
                    {
                        if (actualCell != null)
                        {
                            // Range.Select fails on a sheet that is not active; such failures are
                            // logged, and processing continues with the next sheet.
                            actualCell.Select();
                        }
                    }
                    catch (Exception e)
                    {
                        LogError("ExcelClass.UpdateHyperlinkLabels caught an exception when trying to set cell selection in Worksheet "
                            + (sheet is null ? "-- " + e.Message : sheet.Name));
                    }
                }

                // prevent the workbook save people from having to save the workbook when they make a modification.
                //   the shapes are an exception (the shape will not update.) but all other links update

                Workbook.Saved = true;
                // Cleared only after all sheets were processed, together with marking the workbook
                // saved above.
                this.IsUpdatingHyperlinkLabels = false;

                if (wasActiveCell != null)
                {
                    wasActiveCell.Worksheet.Activate();
                    wasActiveCell.Select();
                }
            }
            catch (Exception e)
            {
                LogError("ExcelClass.UpdateHyperlinkLabels caught an exception " + e.Message);
            }
            finally
            {
                try
                {
                    // Kept in its own try so a failure here cannot escape the finally block.
                    Workbook.Application.ScreenUpdating = true;
                }
                catch (Exception)
                {
                    LogError("ExcelClass.UpdateHyperlinkLabels caught exception resetting ScreenUpdating");
                }
            }

            LogDebug("ExcelClass.UpdateHyperlinkLabels End");
        }

        public static bool IsOpenInCompatibiltyMode(Workbook workbook)
        {
            // Static pass-through so callers can test a workbook without an ExcelClass instance.
            return ExcelClassHelpers.IsOpenInCompatibiltyMode(workbook);
        }

        static ExcelClass()
        {
            // Creates the lock shared by every instance before any instance can insert or remove
            // links.
            AccessLock = new object();
        }
    }
}
