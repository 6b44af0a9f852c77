/*
 * Provides the shared base for the add-in's server messaging: it holds the session and ribbon
 * state that a concrete transport fills in, exposes events that subclasses fire through protected
 * Raise helpers, and runs the add-in self-update. Initialize, InitializeSignalR and both send
 * methods are abstract, so every wire-level detail lives in subclasses. The update path runs
 * RunAutoUpdateAddInProcess, then the overridable GetAddInUpdateZipFile, then
 * CreateEmptyTempFolder, ExtractZipFiles, IsZipContentSigned and RenameFolderVersionDeleteZip.
 * These steps share the _rootAutoUpdatePath and _tempFolderPath fields, so they must run in that
 * order. The registry checks and the metadata and message-box helpers stand on their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.IO;
using System.IO.Compression;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.Win32;
using BriroVan.Models;
using BriroVan.Web.Interfaces;
using BriroVan.LoggerAddInLite;
using BriroVan.OfficeCommon.Resources;

namespace BriroVan.ServerCommunication
{
    /// <summary>
    /// Each Raise helper copies its event into a local before the null check, so a handler removed
    /// on another thread between the check and the call can't make the call hit null.
    /// </summary>
    public abstract class IntegrationMessagingBase : IIntegrationMessaging, IDisposable
    {
        #region IIntegrationMessaging implementation

        /// <summary>
        /// Root folder for versioned add-in updates, fetched once from UpdateAddInZipHelper on
        /// first use and then reused for every later update run.
        /// </summary>
        private string _rootAutoUpdatePath;
        /// <summary>
        /// Scratch folder "&lt;root&gt;\Temp" that receives the extracted zip; it is set only after
        /// a zip is fetched, and later steps read it.
        /// </summary>
        private string _tempFolderPath;
        public abstract void Initialize(string url);
        public abstract void InitializeSignalR();

        public string RealmId { get; set; }
        public string UserId { get; set; }
        public string AssessmentId { get; set; }
        public string ProjectId { get; set; }
        public string ObjectTypeId { get; set; }
        public string WorkpaperId { get; set; }
        public string TerminologyIssue { get; set; }
        public string TerminologyNote { get; set; }
        public List<HyperlinkData> HyperlinksForWP { get; set; }
        public List<AmHyperlinkData> AmHyperlinksForWP { get; set; }
        public string VersionMessage { get; set; }
        public bool AddIssueBtnEnabled { get; set; }
        public bool AddIssueBtnVisible { get; set; }
        public bool AddNoteBtnVisible { get; set; }
        public bool HyperlinkBtnsVisible { get; set; }
        public bool CheckInOutBtnsVisible { get; set; }
        public bool CheckInBtnVisible { get; set; }
        public bool CheckOutBtnVisible { get; set; }
        public bool IHaveDocCheckedOut { get; set; }
        public bool IsSampleDocument { get; set; }
        public bool ServerSendsSaveAck { get; set; }
        public System.Globalization.CultureInfo Culture { get; set; }
        /// <summary>
        /// Version string from the server, parsed with System.Version by RunAutoUpdateAddInProcess;
        /// blank means no update is attempted.
        /// </summary>
        public string UpdateToServerVersion { get; set; }
        public bool CanCheckIn { get; set; }
        public bool ModifiedSinceCheckout { get; set; }
        public string Host { get; set; }
        /// <summary>
        /// Joins the three ids with dashes, so RealmId "r1", UserId "u2" and WorkpaperId "7" give
        /// "r1-u2-7"; a null id joins as an empty segment.
        /// </summary>
        public string GroupId
        {
            get { return RealmId + "-" + UserId + "-" + WorkpaperId; }
        }

        /// <summary>
        /// Same shape as GroupId but with a fixed "0" as the last segment, so "r1" and "u2" give
        /// "r1-u2-0" whatever document is open.
        /// </summary>
        public string WhoIsAliveGroupId
        {
            get { return RealmId + "-" + UserId + "-" + "0"; }
        }

        public abstract void SendMessage(string message, params object[] args);
        public abstract void SendMessageWithAcknowledgement(string message, string acknowledgementMessage, params object[] args);
        /// <summary>
        /// No-op by default; subclasses override it to end their connection.
        /// </summary>
        public virtual void Shutdown()
        {
        }

        /// <summary>
        /// The base returns false, so RunAutoUpdateAddInProcess stops before touching the disk
        /// unless a subclass overrides this to fetch the zip into the update root.
        /// </summary>
        public virtual bool GetAddInUpdateZipFile()
        {
            return false;
        }
        /// <summary>
        /// Default reports no checkout and an empty message; subclasses override to do the real
        /// request.
        /// </summary>
        public virtual bool PostCheckoutDocument(out string message)
        {
            message = string.Empty;
            return false;
        }

        /// <summary>
        /// Only this class can fire these events, through the protected Raise helpers below;
        /// NotifyUserOfAutoUpdateCB is the one event invoked directly, from the update path.
        /// </summary>
        public event CopyReceivedEventDelegate CopyReceived;
        public event CopyAckReceivedEventDelegate CopyAckReceived;
        public event CanPasteReceivedEventDelegate CanPasteReceived;
        public event LinkCreatedReceivedEventDelegate LinkCreatedReceived;
        public event NavigateLinkReceivedEventDelegate NavigateLinkReceived;
        public event PasteAckReceivedEventDelegate PasteAckReceived;
        public event ClientNotRespondingEventDelegate ClientNotRespondingEvent;
        public event CanDeleteReceivedEventDelegate CanDeleteReceived;
        public event LinkDeletedReceivedEventDelegate LinkDeletedReceived;
        public event DeleteLinkReceivedEventDelegate DeleteLinkReceived;
        public event AddIssueAckReceivedEventDelegate AddIssueAckReceived;
        public event AddNoteAckReceivedEventDelegate AddNoteAckReceived;
        public event CheckInDocumnetAckReceivedEventDelegate CheckInDocumentAckReceived;
        public event CheckedOutDocumentReceivedEventDelegate CheckedOutDocumentReceived;
        public event SetBrowserFocusReceivedEventDelegate SetBrowserFocusReceived;
        public event SetAddinFocusReceivedEventDelegate SetAddinFocusReceived;
        public event DisplayServerMessageEventDelegate ServerMessageEvent;
        public event SaveAckRecievedEventDelegate SaveAckReceived;
        public event NotifyUserOfAutoUpdateDelegate NotifyUserOfAutoUpdateCB;
        public event MessagingConnectStatusEventDelegate MessagingConnectStatus;

        protected void RaiseCopyReceived(int workpaperId, ClipboardData clipboardData)
        {
            var handler = CopyReceived;
            if (handler == null) return;
            handler(workpaperId, clipboardData);
        }

        protected void RaiseCopyAckReceived(int workpaperId)
        {
            var handler = CopyAckReceived;
            if (handler == null) return;
            handler(workpaperId);
        }

        protected void RaiseCanPasteReceived(int workpaperId, int targetWorkpaperId, ClipboardData targetClipboardData)
        {
            var handler = CanPasteReceived;
            if (handler == null) return;
            handler(workpaperId, targetWorkpaperId, targetClipboardData);
        }

        protected void RaiseLinkCreatedReceived(int workpaperId,  IList<HyperlinkData> linklist)
        {
            var handler = LinkCreatedReceived;
            if (handler == null) return;
            handler(workpaperId, linklist);
        }

        /// <summary>
        /// Returns true only when the server version is newer than this assembly, a fresh zip was
        /// fetched, and its contents were extracted, signature-checked and moved into place. Any
        /// exception, including a malformed version string, is logged and yields false.
        /// </summary>
        public bool RunAutoUpdateAddInProcess()
        {
            Version newVersion = null;
            // A blank server version returns before the try block, so the finally log line isn't
            // written for this case.
            if (string.IsNullOrWhiteSpace(UpdateToServerVersion))
            {
                return false;
            }

            bool result = false;
            try
            {
                // The Version constructor throws on text such as "abc"; the catch below turns that
                // into false, and newVersion stays null in the log.
                newVersion = new Version(UpdateToServerVersion);
                if (DoesAddInNeedUpdate(newVersion) == false)
                {
                    return false;
                }

                // Cached after the first call, so later update runs reuse the same root folder.
                if (string.IsNullOrWhiteSpace(_rootAutoUpdatePath))
                {
                    _rootAutoUpdatePath = UpdateAddInZipHelper.GetTargetDirectoryAutoUpdate();
                }

                var directoryInfo = new DirectoryInfo(Path.Combine(_rootAutoUpdatePath, newVersion.ToString()));
                // A versioned folder with fewer than five files is treated as incomplete and
                // prepared again, the same as a missing folder; one with five or more is taken as
                // already installed, and result stays false.
                var onlyReleaseZipExists = directoryInfo.Exists && directoryInfo.GetFiles().Length < 5;
                if (!directoryInfo.Exists || onlyReleaseZipExists)
                {
                    if (GetAddInUpdateZipFile())
                    {
                        _tempFolderPath = Path.Combine(_rootAutoUpdatePath, "Temp");
                        string zipPath = Path.Combine(_rootAutoUpdatePath, string.Concat("BriroVan_Integration.", newVersion, ".zip"));
                        if(!File.Exists(zipPath))
                        {
                            // Tells subscribers the update didn't happen before giving up.
                            this.NotifyUserOfAutoUpdateCB?.Invoke(false);
                            return false;
                        }
                        // The && chain short-circuits, so extraction runs only into a freshly
                        // emptied folder and the signature check runs only on a complete
                        // extraction.
                        result = CreateEmptyTempFolder() && ExtractZipFiles(zipPath) && IsZipContentSigned();
                        if (result)
                        {
                            // Only reached when result is true, so this is the same as assigning
                            // the move's outcome.
                            result &= RenameFolderVersionDeleteZip(newVersion, zipPath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = false;
                LoggingImpl.LogError("IntegrationMessaging.RunAutoUpdateAddInProcess", $"caught exception: {ex.Message}");
            }
            finally
            {
                // The finally block also runs for the early returns inside the try, so every
                // parsed attempt logs its version and result.
                LoggingImpl.LogInformation("IntegrationMessaging.RunAutoUpdateAddInProcess", $"Update Add-In version: {newVersion}, result: {result}");
            }
            return result;
        }

        /// <summary>
        /// Creates the empty temporary folder.
        /// </summary>
        /// <returns>returns result of the operation</returns>
        private bool CreateEmptyTempFolder()
        {
            var result = false;
            try
            {
                // Emptying the folder first matters: ExtractToFile throws when a file already
                // exists, and leftovers from an earlier failed run would otherwise be checked and
                // moved with the new content.
                if (Directory.Exists(_tempFolderPath))
                {
                    Directory.Delete(_tempFolderPath, true);
                }
                Directory.CreateDirectory(_tempFolderPath);
                // Success is confirmed by checking the folder exists, not just by the absence of
                // an exception.
                result = Directory.Exists(_tempFolderPath);
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("IntegrationMessaging.CreateEmptyTempFolder", $"caught exception: {ex.Message}");
            }
            return result;
        }

        /// <summary>
        /// Extracts the zip files.
        /// </summary>
        /// <param name="zipPath">The zip path.</param>
        /// <returns>returns result of the operation</returns>
        private bool ExtractZipFiles(string zipPath)
        {
            var result = false;
            try
            {
                var extractFolder = Path.GetFullPath(_tempFolderPath);
                if (!extractFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    extractFolder += Path.DirectorySeparatorChar;
                }

                using (ZipArchive zipToOpen = ZipFile.OpenRead(zipPath))
                {
                    foreach (var entry in zipToOpen.Entries)
                    {
                        // Combines and normalizes each entry name; a name such as "..\..\x.dll"
                        // resolves outside the temp folder and is skipped by the next check.
                        var pathWithEntry = Path.GetFullPath(Path.Combine(_tempFolderPath, entry.FullName));
                        if(pathWithEntry.StartsWith(extractFolder, StringComparison.OrdinalIgnoreCase))
                        {
                            //extract with directory; a folder's own entry (no name) only makes the folder
                            var fileInfo = new FileInfo(pathWithEntry);
                            // Creates any missing parent folders first, since ExtractToFile
                            // doesn't create them.
                            fileInfo.Directory.Create();
                            if (entry.Name.Length > 0)
                            {
                                // Overwrite isn't requested, so a duplicate entry name throws and
                                // the whole extraction returns false.
                                entry.ExtractToFile(pathWithEntry);
                            }
                        }
                    }
                }

                // Reached only after every entry was handled; a failure partway through leaves
                // partial files in Temp, which the next CreateEmptyTempFolder removes.
                result = true;
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("IntegrationMessaging.ExtractZipFiles", $"caught exception: {ex.Message}");
            }
            return result;
        }

        /// <summary>
        /// Does the Addin require update?
        /// </summary>
        /// <param name="newVersion">The new version.</param>
        /// <returns>return true if the Addin doesn't have the current version otherwise false</returns>
        private bool DoesAddInNeedUpdate(Version newVersion)
        {
            var result = false;
            Version oldVersion = null;
            try
            {
                oldVersion = Assembly.GetExecutingAssembly().GetName().Version;
                result = oldVersion < newVersion;
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("IntegrationMessaging.DoesAddInNeedUpdate", $"caught exception: {ex.Message}");
            }
            finally
            {
                LoggingImpl.LogDebug("IntegrationMessaging.DoesAddInNeedUpdate",
                    $"returning {result}, Current Version {oldVersion}, Server Version {newVersion}");
            }
            return result;
        }

        /// <summary>
        /// Ensure that all exes and dlls contents are SignCode
        /// </summary>
        /// <returns>true if all the files are valid</returns>
        private bool IsZipContentSigned()
        {
            // Checks every .exe and .dll under the temp folder at any depth and stops at the first
            // one that fails.
            var result = false;
            try
            {
                var files = GetFiles(_tempFolderPath, "*.exe|*.dll", SearchOption.AllDirectories);
                var fileCount = files.Length;
                string file;
                // Starts as true, so a zip with no .exe or .dll files passes this check.
                var retStatus = true;
                for (var i = 0; i < fileCount; i++)
                {
                    file = files[i];
                    retStatus = IsFileSigned(file);
                    if (!retStatus)
                    {
                        break;
                    }
                }

                // An exception while listing files leaves result false.
                result = retStatus;
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("IntegrationMessaging.IsZipContentSigned", $"caught exception: {ex.Message}");
            }
            return result;
        }

        /// <summary>
        /// Is the VSTO manifest Registry key already set for both  Word and Excel???
        /// </summary>
        /// <returns>true if the key is valid and set</returns>
        private bool IsOfficeVstoInstalled()
        {
            // True only when both the Word and Excel add-in keys under HKCU hold a non-blank
            // Manifest value. A missing key or value ends in the catch, so result stays false.
            var result = false;
            try
            {

                var hkcu = Registry.CurrentUser;
                var wordKeyPath = @"Software\Microsoft\Office\Word\Addins\BriroVan.OI.WordAddIn";
                var regWordKey = hkcu.OpenSubKey(wordKeyPath);
                var vstoPathWordResult = !string.IsNullOrWhiteSpace(regWordKey.GetValue("Manifest").ToString());

                //******************Excel
                var excelKeyPath = @"Software\Microsoft\Office\Excel\Addins\BriroVan.OI.ExcelAddIn";
                var regExcelKey = hkcu.OpenSubKey(excelKeyPath);
                var vstoPathExcelResult = !string.IsNullOrWhiteSpace(regExcelKey.GetValue("Manifest").ToString());
                result = vstoPathWordResult && vstoPathExcelResult;
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("IntegrationMessaging.IsOfficeVstoInstalled", $"caught exception: {ex.Message}");
            }
            return result;
        }

        /// <summary>
        /// Do we need to change the Vsto Registry key?
        /// </summary>
        /// <param name="newVersion">The new version.</param>
        /// <returns>returns true if the manefist key already matches</returns>
        private bool IsOfficeVstoUpdated(Version newVersion)
        {
            // A blank Manifest counts as up to date; otherwise the version taken from the manifest
            // path by UpdateAddInZipHelper must equal newVersion. Word and Excel must both pass,
            // and a missing key or value yields false through the catch.
            var result = false;
            try
            {
                var hkcu = Registry.CurrentUser;
                var wordKeyPath = @"Software\Microsoft\Office\Word\Addins\BriroVan.OI.WordAddIn";
                var regWordKey = hkcu.OpenSubKey(wordKeyPath);
                var vstoPathWord = regWordKey.GetValue("Manifest").ToString();
                var vstoPathWordResult = false;
                if (string.IsNullOrWhiteSpace(vstoPathWord))
                {
                    vstoPathWordResult = true;
                }
                else
                {

                    vstoPathWordResult = (UpdateAddInZipHelper.GetVersionNumberFromRegistryPath(vstoPathWord) == newVersion);
                }
                //******************Excel
                var excelKeyPath = @"Software\Microsoft\Office\Excel\Addins\BriroVan.OI.ExcelAddIn";
                var regExcelKey = hkcu.OpenSubKey(excelKeyPath);
                var vstoPathExcel = regExcelKey.GetValue("Manifest").ToString();
                var vstoPathExcelResult = false;
                if (string.IsNullOrWhiteSpace(vstoPathExcel))
                {
                    vstoPathExcelResult = true;
                }
                else
                {
                    vstoPathExcelResult = (UpdateAddInZipHelper.GetVersionNumberFromRegistryPath(vstoPathExcel) == newVersion);
                }
                result = vstoPathWordResult && vstoPathExcelResult;
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("IntegrationMessaging.IsOfficeVstoUpdated", $"caught exception: {ex.Message}");
            }
            return result;
        }


        /// <summary>
        /// Are the protocol handler paths updated?
        /// </summary>
        /// <param name="newVersion">The new version.</param>
        /// <returns>return true if the version key and the zip version match otherwise false</returns>
        private bool IsLinkProtocolHandlerUpdated(Version newVersion)
        {
            // Reads the default (unnamed) value of the brirovanlink open command under
            // HKEY_CLASSES_ROOT; a blank value counts as updated, otherwise the version taken from
            // that path must equal newVersion.
            var result = false;
            try
            {
                var keyProtocolhandler = @"brirovanlink\shell\open\command";
                var regProtocolHandlerKey = Registry.ClassesRoot.OpenSubKey(keyProtocolhandler);
                // ReSharper disable once PossibleNullReferenceException
                var handlerPath = regProtocolHandlerKey.GetValue("").ToString();
                if (string.IsNullOrWhiteSpace(handlerPath))
                {
                    result = true;
                }
                else
                {
                    result = (UpdateAddInZipHelper.GetVersionNumberFromRegistryPath(handlerPath) == newVersion);
                }
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("IntegrationMessaging.IsLinkProtocolHandlerUpdated", $"caught exception: {ex.Message}");
            }
            return result;
        }

        /// <summary>
        /// Gets the files.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="searchPattern">The search pattern e.g. "*.txt|*.text".</param>
        /// <param name="searchOption">The search option.</param>
        /// <returns>file collection</returns>
        private string[] GetFiles(string path, string searchPattern,
        SearchOption searchOption)
        {
            // Splits the pattern on '|' and runs one directory search per piece, so "*.exe|*.dll"
            // returns all .exe matches followed by all .dll matches.
            return searchPattern.Split('|').SelectMany(filter => Directory.GetFiles(path, filter, searchOption)).ToArray();
        }

        /// <summary>
        /// Determines whether [is file sigend].
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>
        ///   <c>true</c> if [is file sigend] otherwise, <c>false</c>.
        /// </returns>
        private bool IsFileSigned(string filePath)
        {
            // A file passes only if it exists, AuthenticodeTools.IsTrusted accepts it, and a
            // certificate can be read from its signature.
            bool result = false;
            try
            {
                result = System.IO.File.Exists(filePath) ;
                if(result)
                {
                    result = AuthenticodeTools.IsTrusted(filePath);
                    if (result)
                    {
                        try
                        {
                            // CreateFromSignedFile throws for an unsigned file; the inner catch
                            // turns that into false and logs it.
                            X509Certificate x509Cert = X509Certificate.CreateFromSignedFile(filePath);
                            var certificate2 = new X509Certificate2(x509Cert);
                            result = (certificate2 != null);
                        }
                        catch (Exception er)
                        {
                            result = false;
                            LoggingImpl.LogError("IntegrationMessaging.IsFileSigned", $"caught exception: {er.Message}");
                        }
                    }
                    // Any failed check is logged with the file path, so the file that blocked an
                    // update can be found in the log.
                    if (!result)
                    {
                        LoggingImpl.LogInformation("IntegrationMessaging.IsFileSigned", $"Failed trust verification: {filePath}");
                    }
                }
            }
            catch (Exception ex)
            {
                result = false;
                LoggingImpl.LogError("IntegrationMessaging.IsFileSigned", $"File: {filePath}, caught exception: {ex.Message}");
            }
            return result;
        }

        /// <summary>
        /// Moves the temporary folder to versioned folder. Delete the zip
        /// </summary>
        /// <param name="productVersion">The product version.</param>
        /// <param name="zipPath">The zip path.</param>
        /// <returns>returns result of the operation</returns>
        private bool RenameFolderVersionDeleteZip(Version productVersion, string zipPath)
        {
            // Moves Temp to "<root>\<version>", replacing any earlier folder for that version,
            // then deletes the zip.
            var result = false;
            try
            {
                var sourceDir = _tempFolderPath;
                var destDir = Path.Combine(_rootAutoUpdatePath, productVersion.ToString());
                // Directory.Move throws when the target exists, so an earlier incomplete folder
                // for this version is deleted first.
                if (Directory.Exists(destDir))
                {
                    Directory.Delete(destDir, true);
                }
                // Source and target both sit under the update root, so they share a volume, which
                // Directory.Move requires.
                Directory.Move(sourceDir, destDir);
                // If deleting the zip fails after a successful move, the method still returns
                // false, though the new folder is already in place.
                File.Delete(zipPath);
                result = true;
            }
            catch (Exception ex)
            {
                LoggingImpl.LogError("IntegrationMessaging.RenameFolderVersion", $"caught exception: {ex.Message}");
            }
            return result;
        }

        protected void RaiseDeleteLinkReceived(string workpaperId, string temporaryBookmarkId)
        {
            var handler = DeleteLinkReceived;
            if (handler == null) return;
            handler(workpaperId, temporaryBookmarkId);
        }

        protected void RaiseLinkDeletedReceived(int workpaperId, string bookmarkGuid)
        {
            var handler = LinkDeletedReceived;
            if (handler == null) return;
            handler(workpaperId, bookmarkGuid);
        }

        protected void RaiseNavigateLinkReceived(int workpaperId, string bookmarkGuid)
        {
            var handler = NavigateLinkReceived;
            if (handler == null) return;
            handler(workpaperId, bookmarkGuid);
        }

        protected void RaiseCheckedOutDocumentReturn(int workpaperId, bool docWasCheckedOut, string failureMessage)
        {
            var handler = CheckedOutDocumentReceived;
            if (handler == null) return;
            handler(workpaperId, docWasCheckedOut, failureMessage);
        }

        protected void RaiseAddIssueReceived(int workpaperId)
        {
            var handler = AddIssueAckReceived;
            if (handler == null) return;
            handler(workpaperId);
        }

        protected void RaiseAddNoteReceived(int workpaperId)
        {
            var handler = AddNoteAckReceived;
            if (handler == null) return;
            handler(workpaperId);
        }

        protected void RaiseCheckInDocumentReceived(int workpaperId)
        {
            var handler = CheckInDocumentAckReceived;
            if (handler == null) return;
            handler(workpaperId);
        }

        protected void RaiseSetBrowserFocusReceived()
        {
            var handler = SetBrowserFocusReceived;
            if (handler == null) return;
            handler();
        }

        protected void RaiseSetAddinFocusReceived()
        {
            var handler = SetAddinFocusReceived;
            if (handler == null) return;
            handler();
        }

        protected void RaisePasteAckReceived(int workpaperId, bool canPaste)
        {
            var handler = PasteAckReceived;
            if (handler == null) return;
            handler(workpaperId, canPaste);
        }

        protected void RaiseClientNotRespondingEvent()
        {
            var handler = ClientNotRespondingEvent;
            if (handler == null) return;
            handler();
        }

        /// <summary>
        /// errorMsg defaults to an empty string, so callers can raise a code and level without a
        /// text.
        /// </summary>
        protected void RaiseServerMessageEvent(ServerMessageCode messageCode, ServerMessageLevel msgLevel, string errorMsg = "")
        {
            var handler = ServerMessageEvent;
            if (handler == null) return;
            handler(messageCode, msgLevel, errorMsg);
        }

        protected void RaiseCanDeleteReceived(int workpaperId, string bookmarkGuid)
        {
            var handler = CanDeleteReceived;
            if (handler == null) return;
            handler(workpaperId, bookmarkGuid);
        }

        protected void RaiseSaveAckReceived(int workpaperId)
        {
            var handler = SaveAckReceived;
            if (handler == null) return;
            handler(workpaperId);
        }

        /// <summary>
        /// Passes the connection outcome, the protocol name and a millisecond figure straight
        /// through to subscribers.
        /// </summary>
        protected void RaiseMessagingConnectStatus(bool connected, string protocol, int connectionms)
        {
            var handler = MessagingConnectStatus;
            if (handler == null) return;
            handler(connected, protocol, connectionms);
        }
        #endregion

        #region Implementation

        /// <summary>
        /// Compare file with metadata downloaded date time
        /// </summary>
        public bool ModifiedSinceDownload(string filepath)
        {
            var modifiedSinceDownload = false;
            if (System.IO.File.Exists(filepath + ".json"))
            {
                var loadMetadata = FileMetadataHelper.LoadMetadata(filepath + ".json");

                var fileInfo = new System.IO.FileInfo(filepath);

                // Exact equality: any difference between the recorded download time and the file's
                // UTC last-write time, even a smaller one, counts as modified.
                if (loadMetadata.Downloaded != fileInfo.LastWriteTimeUtc)
                {
                    modifiedSinceDownload = true;
                }
            }

            return modifiedSinceDownload;
        }

        /// <summary>
        /// Defaults to an OK button and a warning icon. ServiceNotification shows the box without
        /// an owner window, on the active desktop.
        /// </summary>
        public DialogResult ShowMessageBox(string message, string title, MessageBoxButtons messageBoxButtons = MessageBoxButtons.OK, MessageBoxIcon messageBoxIcon = MessageBoxIcon.Warning)
        {
            return MessageBox.Show(
                message,
                title,
                messageBoxButtons,
                messageBoxIcon,
                MessageBoxDefaultButton.Button1,
                MessageBoxOptions.ServiceNotification);
        }

        #endregion


        /// <summary>
        /// No-op by default; subclasses override it to release their own resources.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
