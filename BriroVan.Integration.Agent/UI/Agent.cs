/*
 * Runs one document agent per process. Requests arrive either at creation or as trigger files that
 * later launches drop into the storage folder. Each request goes to a background task that
 * downloads the file with the shared HttpClient and cookie container, writes its .json, starts
 * watching both files, and launches the registered program. File events restart a per-document
 * one-second timer, whose callback syncs under a single semaphore: it uploads saves, check-ins or
 * check-out clears, and on 401 or 403 asks for sign-in on the window thread. A transfer counter
 * and a last-activity time feed a one-second timer that raises ShutDownEvent once the agent is
 * idle. Start must run on the window thread before anything else, because it builds the client and
 * captures the context used for sign-in.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BriroVan.Helpers;
using BriroVan.OfficeCommon.Resources.Resources;
using BriroVan.Web.Interfaces;
using Microsoft.Win32;

namespace BriroVan.Integration.Agent.UI
{
    /// <summary>
    /// The agent behind the window. It takes document requests (the one given at start, then
    /// the .new trigger files that later launches write into the storage folder), downloads each
    /// document into the storage folder, opens it in the program associated with its type,
    /// watches it and its .json, and sends saves, check-ins and check-out clears back to the
    /// server. One instance per process, created by Program and started by MainForm.
    /// </summary>
    public class Agent
    {
        /// <summary>
        /// The single instance, set by CreateAgentInstance and returned by GetAgent; it stays null
        /// until CreateAgentInstance runs.
        /// </summary>
        private static Agent agent;

        /// <summary>
        /// Handed to HandleRequest at the end of Start when not null.
        /// </summary>
        private readonly FileMetadata firstRequest;
        /// <summary>
        /// Keyed by the document's full path, ignoring case. An entry means the document was
        /// downloaded here and is being watched. OpenDocumentAsync skips the download for a path
        /// already present, and CanShutdown needs the dictionary empty.
        /// </summary>
        private readonly ConcurrentDictionary<string, TrackedDocument> documents = new ConcurrentDictionary<string, TrackedDocument>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Shared with the HttpClient's handler, so cookies that Reauthenticate adds after a
        /// sign-in go out with the next upload attempt.
        /// </summary>
        private readonly CookieContainer cookies = new CookieContainer();
        /// <summary>
        /// One permit, so at most one SyncDocumentAsync runs at a time across all documents. The
        /// timers fire on thread-pool threads and would otherwise overlap reads and writes of the
        /// same .json.
        /// </summary>
        private readonly SemaphoreSlim syncLock = new SemaphoreSlim(1);
        /// <summary>
        /// Created and Changed for one trigger file can arrive on different threads. This lock lets
        /// only one of them read and delete the file; the others then find it gone.
        /// </summary>
        private readonly object triggerLock = new object();
        /// <summary>
        /// Cancelled by Stop; every transfer links its own token to this one, so Stop cancels
        /// downloads and uploads that are running.
        /// </summary>
        private CancellationTokenSource stopping = new CancellationTokenSource();
        /// <summary>
        /// Captured in Start; Reauthenticate raises the sign-in event through it.
        /// </summary>
        private SynchronizationContext uiContext;
        private HttpClient client;
        private FileSystemWatcher triggerWatcher;
        private System.Windows.Forms.Timer inactivityTimer;
        private TimeSpan inactivityTime;
        /// <summary>
        /// Refreshed by new requests, document file events and the end of each transfer;
        /// InactivityTimer_Tick measures idleness from it.
        /// </summary>
        private DateTime lastActivity = DateTime.Now;
        /// <summary>
        /// Set by HandleRequest; GetLastRequest falls back to the newest .json while it is null.
        /// </summary>
        private FileMetadata lastRequest;
        /// <summary>
        /// Number of downloads and uploads in progress, changed with Interlocked in TransferAsync;
        /// any value above zero blocks shutdown.
        /// </summary>
        private int transfers;

        /// <summary>
        /// All events except ShutDownEvent are raised through Raise, so an exception in a window
        /// handler is logged instead of reaching the agent's threads.
        /// </summary>
        public event EventHandler LogEvent;
        public event EventHandler FileEvent;
        public event EventHandler MonitorFileEvent;
        public event EventHandler ProgressBarEvent;
        public event EventHandler MessageBoxEvent;
        public event EventHandler ReauthenticateEvent;
        public event EventHandler ShutDownEvent;

        /// <summary>
        /// Private, so instances come only from CreateAgentInstance.
        /// </summary>
        private Agent(string storageFolder, FileMetadata metadata)
        {
            this.StorageFolder = storageFolder;
            this.firstRequest = metadata;
        }

        /// <summary>
        /// True when the program was started without a document request, so the window is shown.
        /// </summary>
        public static bool IsAgentRunningWithoutParams { get; set; }

        public string StorageFolder { get; private set; }

        public static string GetStorageFolder(string appName)
        {
            return CommandHelper.GetStorageFolder(appName);
        }

        public static Agent GetAgent()
        {
            return agent;
        }

        /// <summary>
        /// The request, or null, is handled when the agent starts.
        /// </summary>
        public static void CreateAgentInstance(string storageFolder, FileMetadata metadata)
        {
            // A second call replaces the instance that GetAgent returns.
            agent = new Agent(storageFolder, metadata);
        }

        /// <summary>
        /// Called on the window's thread: the shutdown timer ticks there, and the sign-in dialog
        /// is shown there.
        /// </summary>
        public void Start()
        {
            // Holds the window's context only when called on its thread. If it is null,
            // Reauthenticate falls back to a plain SynchronizationContext, whose Send runs the
            // handler on the calling thread.
            this.uiContext = SynchronizationContext.Current;
            TlsSecurityProtocol.TlsInitialize();
            // With automatic redirects off, a 3xx answer comes back to the caller as its status
            // code. SyncDocumentAsync then counts it as FileSubmissionError because it is not 2xx.
            HttpClientHandler handler = new HttpClientHandler { CookieContainer = this.cookies, AllowAutoRedirect = false };
            // The handler keeps its default proxy settings when no proxy instance is returned.
            WebProxy proxy = CommandHelper.GetProxyInstance();
            if (proxy != null)
            {
                handler.Proxy = proxy;
            }
            this.client = new HttpClient(handler);

            // Watches only files with the .new extension directly in the storage folder;
            // subfolders are not included by default.
            this.triggerWatcher = new FileSystemWatcher(this.StorageFolder, "*" + FileMetadataHelper.newext);
            this.triggerWatcher.Created += this.TriggerWatcher_Event;
            this.triggerWatcher.Changed += this.TriggerWatcher_Event;
            this.triggerWatcher.EnableRaisingEvents = true;

            // The setting is parsed as TimeSpan text, so "00:05:00" means five minutes. A missing
            // or unparsable value gives 20 minutes.
            if (!TimeSpan.TryParse(ConfigurationManager.AppSettings["InactivityShutdownTime"], out this.inactivityTime))
            {
                this.inactivityTime = TimeSpan.FromMinutes(20);
            }
            // Ticks every second on the window thread, so shutdown is raised at most about a
            // second after the limit is reached.
            this.inactivityTimer = new System.Windows.Forms.Timer { Interval = 1000 };
            this.inactivityTimer.Tick += this.InactivityTimer_Tick;
            this.inactivityTimer.Start();

            this.LogDebug("Agent started, storage folder " + this.StorageFolder, "Start");
            // Handled only after the trigger watcher and the timer exist.
            if (this.firstRequest != null)
            {
                this.HandleRequest(this.firstRequest);
            }
        }

        /// <summary>
        /// Ends the watchers, the timer and any transfer; safe to call more than once.
        /// </summary>
        public void Stop()
        {
            // The timer and the trigger watcher go first, so no shutdown or new request starts
            // while transfers are being cancelled and documents untracked.
            this.inactivityTimer?.Dispose();
            this.triggerWatcher?.Dispose();
            this.stopping.Cancel();
            // ConcurrentDictionary.Keys returns a snapshot, so Untrack can remove entries while
            // this loop runs.
            foreach (string filepath in this.documents.Keys)
            {
                this.Untrack(filepath);
            }
            this.LogDebug("Agent stopped", "Stop");
        }

        public void LogDebug(string message, string source)
        {
            Logger.LogDebug(source + ": " + message);
            this.Raise(this.LogEvent, new LogEventArgs(message));
        }

        /// <summary>
        /// False while a document is open or a transfer runs.
        /// </summary>
        public bool CanShutdown()
        {
            // Both checks are needed: a document being downloaded is not yet in documents, and
            // only the transfer count keeps the agent alive until Track adds it.
            return this.documents.IsEmpty && this.transfers == 0;
        }

        /// <summary>
        /// Logs the Internet zone entries (per user and per machine) that cover the server's host.
        /// </summary>
        public void GetTrustedZones()
        {
            FileMetadata request = this.GetLastRequest();
            if (request == null)
            {
                this.LogDebug("No server is known yet: open a document first.", "GetTrustedZones");
                return;
            }
            // Only the host name of the request's Host URL is compared against the zone keys.
            string host = new Uri(request.Host).Host;
            int found = 0;
            const string zoneMap = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\";
            // The current user's keys are searched first, then the machine's; the count covers
            // both.
            foreach (RegistryKey root in new[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                using (RegistryKey domains = root.OpenSubKey(zoneMap + "Domains"))
                {
                    // A Domains key is null when it does not exist, and the empty fallback skips
                    // it. A subkey matches when it equals the host or is a dot-separated suffix of
                    // it: host "a.b.com" matches both "b.com" and "a.b.com".
                    foreach (string domain in domains?.GetSubKeyNames().Where(d => host.Equals(d, StringComparison.OrdinalIgnoreCase) || host.EndsWith("." + d, StringComparison.OrdinalIgnoreCase)) ?? Enumerable.Empty<string>())
                    {
                        using (RegistryKey key = domains.OpenSubKey(domain))
                        {
                            found += this.LogZone(key);
                            // Under a domain key, subkeys name the labels in front of the domain:
                            // for host "a.b.com" under "b.com", subkey "a" matches because the
                            // host starts with "a.".
                            foreach (string sub in key.GetSubKeyNames().Where(s => host.StartsWith(s + ".", StringComparison.OrdinalIgnoreCase)))
                            {
                                using (RegistryKey subKey = key.OpenSubKey(sub))
                                {
                                    found += this.LogZone(subKey);
                                }
                            }
                        }
                    }
                }
                // A Ranges entry counts only when its ":Range" text equals the host, ignoring
                // case; no pattern in the value is expanded.
                using (RegistryKey ranges = root.OpenSubKey(zoneMap + "Ranges"))
                {
                    foreach (string range in ranges?.GetSubKeyNames() ?? new string[0])
                    {
                        using (RegistryKey key = ranges.OpenSubKey(range))
                        {
                            if (host.Equals(key.GetValue(":Range") as string, StringComparison.OrdinalIgnoreCase))
                            {
                                found += this.LogZone(key);
                            }
                        }
                    }
                }
            }
            // found counts keys that hold at least one value, not the number of values logged.
            this.LogDebug(string.Format("{0} trusted zone entries for {1}", found, host), "GetTrustedZones");
        }

        /// <summary>
        /// Runs curl against the server in the background and logs what it prints, which shows
        /// the connection and the TLS handshake.
        /// </summary>
        public void RunTLSTestCurl()
        {
            FileMetadata request = this.GetLastRequest();
            if (request == null)
            {
                this.LogDebug("No server is known yet: open a document first.", "RunTLSTestCurl");
                return;
            }
            // Runs on a thread-pool task so the caller returns at once. -v writes connection and
            // handshake details to stderr, -I asks for headers only, -sS hides progress but keeps
            // errors, and --max-time stops curl after 30 seconds.
            Task.Run(() =>
            {
                try
                {
                    ProcessStartInfo info = new ProcessStartInfo("curl", "-sS -v -I --max-time 30 \"" + request.Host + "\"")
                    {
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true
                    };
                    using (Process curl = new Process { StartInfo = info })
                    {
                        // Both redirected streams are read asynchronously line by line, so a full
                        // pipe cannot stall curl; each line is logged from the process's reader
                        // thread.
                        curl.OutputDataReceived += (s, e) => { if (e.Data != null) this.LogDebug(e.Data, "RunTLSTestCurl"); };
                        curl.ErrorDataReceived += (s, e) => { if (e.Data != null) this.LogDebug(e.Data, "RunTLSTestCurl"); };
                        curl.Start();
                        curl.BeginOutputReadLine();
                        curl.BeginErrorReadLine();
                        // With asynchronous readers attached, the parameterless WaitForExit also
                        // waits for both streams to end, so the exit-code line is logged after all
                        // output.
                        curl.WaitForExit();
                        this.LogDebug("curl exit code " + curl.ExitCode, "RunTLSTestCurl");
                    }
                }
                catch (Exception ex)
                {
                    // Reached when curl cannot be started, for example when it is not found on the
                    // path.
                    this.LogDebug("curl could not run: " + ex.Message, "RunTLSTestCurl");
                }
            });
        }

        /// <summary>
        /// The last request handled, or else the newest document in the storage folder: the server
        /// that the troubleshooting tools test.
        /// </summary>
        internal FileMetadata GetLastRequest()
        {
            // Also returns null when the storage folder does not exist and no request has been
            // handled.
            if (this.lastRequest != null || !Directory.Exists(this.StorageFolder))
            {
                return this.lastRequest;
            }
            // Searches every subfolder and sorts by last write time in UTC, so LastOrDefault gives
            // the most recently written .json.
            string newest = Directory.GetFiles(this.StorageFolder, "*" + FileMetadataHelper.jsonext, SearchOption.AllDirectories).OrderBy(File.GetLastWriteTimeUtc).LastOrDefault();
            return newest == null ? null : FileMetadataHelper.LoadMetadata(newest);
        }

        /// <summary>
        /// Null until Start has run.
        /// </summary>
        internal HttpClient Client
        {
            get { return this.client; }
        }

        /// <summary>
        /// Logs every value of the key and returns 1 if it has any, 0 otherwise, so GetTrustedZones
        /// counts keys.
        /// </summary>
        private int LogZone(RegistryKey key)
        {
            foreach (string name in key.GetValueNames())
            {
                this.LogDebug(string.Format("{0}: {1} = {2}", key.Name, name, key.GetValue(name)), "GetTrustedZones");
            }
            return key.ValueCount > 0 ? 1 : 0;
        }

        private void InactivityTimer_Tick(object sender, EventArgs e)
        {
            // Needs no open documents, no running transfer and, with the default setting, 20
            // minutes since the last activity.
            if (this.CanShutdown() && DateTime.Now - this.lastActivity >= this.inactivityTime)
            {
                // Resetting the time means that if the window keeps running, the event repeats
                // only after another full idle period, not on every tick.
                this.lastActivity = DateTime.Now;
                this.ShutDownEvent?.Invoke(this, new ShutdownEventArgs(this.inactivityTime));
            }
        }

        /// <summary>
        /// A later launch writes its request as a .new file. The file may still be empty or half
        /// written when Created arrives; the Changed events that follow read it again.
        /// </summary>
        private void TriggerWatcher_Event(object sender, FileSystemEventArgs e)
        {
            FileMetadata metadata = null;
            lock (this.triggerLock)
            {
                try
                {
                    // A file that is empty or half written fails to load; the exception is
                    // swallowed and treated as not ready yet.
                    metadata = File.Exists(e.FullPath) ? FileMetadataHelper.LoadMetadata(e.FullPath) : null;
                }
                catch (Exception)
                {
                }
                if (metadata == null)
                {
                    // Returning inside the lock leaves the file in place for the next Changed
                    // event to read again.
                    return;
                }
                // Deleting under the lock makes later events for the same file find it gone, so
                // each request is handled once.
                File.Delete(e.FullPath);
            }
            this.LogDebug("Trigger file " + e.Name + " for " + metadata.Filepath, "TriggerWatcher");
            // A request that fails validation is logged and dropped; its trigger file is already
            // deleted.
            if (FileMetadataHelper.ValidateRequest(metadata))
            {
                this.HandleRequest(metadata);
            }
        }

        private void HandleRequest(FileMetadata metadata)
        {
            // Set before the task starts, so the troubleshooting tools use this server even when
            // the download fails.
            this.lastRequest = metadata;
            this.lastActivity = DateTime.Now;
            // Not awaited; OpenDocumentAsync catches its own exceptions and reports them.
            Task.Run(() => this.OpenDocumentAsync(metadata));
        }

        /// <summary>
        /// Downloads the document unless it is already open here, then opens it.
        /// </summary>
        private async Task OpenDocumentAsync(FileMetadata metadata)
        {
            try
            {
                // A document already tracked is not downloaded again; its local copy, with any
                // edits, is opened as it is.
                if (!this.documents.ContainsKey(metadata.Filepath))
                {
                    this.RaiseFileEvent(metadata.Filepath, FileEventStatus.Downloading);
                    Directory.CreateDirectory(Path.GetDirectoryName(metadata.Filepath));
                    try
                    {
                        // TransferAsync counts the download as a transfer. The lambda returns 0
                        // because only uploads report a server status.
                        await this.TransferAsync(metadata.Filepath, string.Format(LocalizedResources.DownloadingFile, metadata.DocumentName), async (progress, token) =>
                        {
                            // FileMode.Create overwrites a copy left from an earlier session.
                            using (FileStream file = new FileStream(metadata.Filepath, FileMode.Create, FileAccess.Write))
                            {
                                await this.client.DownloadAsync(metadata.Url, file, progress, token);
                            }
                            return 0;
                        });
                    }
                    catch (Exception)
                    {
                        // Removes the partial file. The rethrow reaches the outer catch, which
                        // logs the error and shows the message.
                        File.Delete(metadata.Filepath);
                        this.RaiseFileEvent(metadata.Filepath, FileEventStatus.ErrorDownloading);
                        throw;
                    }
                    // The add-ins tell a changed document by its write time differing from this one.
                    metadata.Downloaded = File.GetLastWriteTimeUtc(metadata.Filepath);
                    metadata.FileSize = new FileInfo(metadata.Filepath).Length;
                    metadata.Status = FileEventStatus.Downloaded;
                    FileMetadataHelper.SaveMetadata(metadata, true);
                    this.RaiseFileEvent(metadata.Filepath, FileEventStatus.Downloaded);
                    // Tracking starts only after the download and the .json are written, so the
                    // agent's own writes do not start a sync.
                    this.Track(metadata.Filepath);
                }
                this.OpenInProgram(metadata);
            }
            catch (Exception ex)
            {
                this.LogDebug(metadata.Filepath + ": " + ex.Message, "OpenDocument");
                this.ShowMessage(string.Format(LocalizedResources.DocumentNotOpened, metadata.DocumentName, ex.Message), MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Starts the program registered for the document's type (or the PDF program chosen in
        /// the configuration) with the command's switch and the document.
        /// </summary>
        private void OpenInProgram(FileMetadata metadata)
        {
            string command = CommandHelper.FindAssociatedCommand(metadata.Filepath, CommandHelper.GetApplicationDictionary());
            if (string.IsNullOrEmpty(command))
            {
                // Marks the .json Error, if it exists, before the exception reaches
                // OpenDocumentAsync's catch.
                this.SetStatus(metadata.Filepath, FileEventStatus.Error);
                throw new InvalidOperationException(string.Format(LocalizedResources.NoAssociatedProgram, Path.GetExtension(metadata.Filepath)));
            }
            bool quoted = command.StartsWith("\"");
            // For a quoted command such as "C:\Prog\app.exe" /x "%1", program is the text inside
            // the first pair of quotes, and the rest after program length plus 2, " /x "%1"", goes
            // to GetCommandSwitch. Unquoted, "app.exe /x %1" gives program "app.exe" and the rest
            // " /x %1".
            string program = quoted ? command.Substring(1, command.IndexOf('"', 1) - 1) : command.Split(' ')[0];
            string commandSwitch = CommandHelper.GetCommandSwitch(command.Substring(program.Length + (quoted ? 2 : 0)));
            // Trim drops the leading space when the switch is empty, leaving just the quoted path.
            string arguments = (commandSwitch + " \"" + metadata.Filepath + "\"").Trim();
            this.LogDebug("Starting " + program + " " + arguments, "OpenInProgram");
            // UseShellExecute is false, so the program must be an executable path, and variables
            // such as %ProgramFiles% in the registered command are expanded first. The Process
            // object is disposed at once; the agent follows the document through its watcher, not
            // the process.
            Process.Start(new ProcessStartInfo(Environment.ExpandEnvironmentVariables(program), arguments)
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(metadata.Filepath)
            })?.Dispose();
            // Raised as soon as the program is started, not when it has opened the document.
            this.RaiseFileEvent(metadata.Filepath, FileEventStatus.Editing);
        }

        private void Track(string filepath)
        {
            TrackedDocument document = new TrackedDocument();
            // The filter name plus "*" catches the document, its .json and any other file in that
            // folder whose name starts with the document's name.
            document.Watcher = new FileSystemWatcher(Path.GetDirectoryName(filepath), Path.GetFileName(filepath) + "*");
            document.Watcher.Changed += this.DocumentWatcher_Event;
            document.Watcher.Created += this.DocumentWatcher_Event;
            document.Watcher.Renamed += this.DocumentWatcher_Event;
            // Programs write a save in several steps: act once the document has been quiet a second.
            document.Timer = new System.Threading.Timer(_ => { _ = this.SyncDocumentAsync(filepath); });
            // Stored before events are enabled, so the first event finds the entry.
            this.documents[filepath] = document;
            document.Watcher.EnableRaisingEvents = true;
        }

        private void Untrack(string filepath)
        {
            // TryRemove lets Stop and a sync both call this; only the caller that removes the
            // entry disposes the watcher and the timer.
            if (this.documents.TryRemove(filepath, out TrackedDocument document))
            {
                document.Watcher.Dispose();
                document.Timer.Dispose();
            }
        }

        private void DocumentWatcher_Event(object sender, FileSystemEventArgs e)
        {
            // Every event from the watcher goes to the monitor view, including events for files
            // that map to no tracked document.
            this.Raise(this.MonitorFileEvent, new MonitorFileEventArgs(e));
            this.lastActivity = DateTime.Now;
            // Maps "doc.docx.json" back to "doc.docx". Other names matched by the watcher's filter
            // find no key and only reach the monitor view.
            string filepath = e.FullPath.EndsWith(FileMetadataHelper.jsonext) ? e.FullPath.Substring(0, e.FullPath.Length - FileMetadataHelper.jsonext.Length) : e.FullPath;
            if (this.documents.TryGetValue(filepath, out TrackedDocument document))
            {
                // Restarts a one-shot countdown on each event. Events at 0, 300 and 800 ms give
                // one sync at about 1800 ms.
                document.Timer.Change(1000, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Acts on what changed since the agent last acted: a check-in or check-out clear that an
        /// add-in requested in the .json, or else a save of the document. A check-in or a clear
        /// that the server accepts ends the tracking of the document, and so does a Complete or
        /// Closed status that an add-in writes.
        /// </summary>
        private async Task SyncDocumentAsync(string filepath)
        {
            await this.syncLock.WaitAsync();
            try
            {
                string json = filepath + FileMetadataHelper.jsonext;
                // Skips documents no longer tracked and cases where either file is missing, such
                // as a save that replaces the file by renaming; a later event starts another sync.
                if (!this.documents.TryGetValue(filepath, out TrackedDocument document) || !File.Exists(json) || !File.Exists(filepath))
                {
                    return;
                }
                DateTime written = File.GetLastWriteTimeUtc(filepath);
                // Nothing has changed since the agent last acted, for example the event caused by
                // its own .json write at the end of a sync.
                if (written == document.DocumentSeen && File.GetLastWriteTimeUtc(json) == document.JsonSeen)
                {
                    return;
                }
                FileMetadata metadata = FileMetadataHelper.LoadMetadata(json);
                // An add-in marks a document it no longer edits here (saved elsewhere, or closed).
                if (metadata.Status == FileEventStatus.Complete || metadata.Status == FileEventStatus.Closed)
                {
                    this.Untrack(filepath);
                    this.RaiseFileEvent(filepath, metadata.Status);
                    return;
                }
                bool checkIn = metadata.CheckInRequested;
                // When both flags are set, the check-in wins and the clear is not sent.
                bool clearCheckOut = metadata.ClearCheckOutRequested && !checkIn;
                // Recorded before the upload, so events raised during the upload compare against
                // these times.
                document.DocumentSeen = written;
                document.JsonSeen = File.GetLastWriteTimeUtc(json);
                // A plain save is sent only when the document's write time differs from both the
                // download time and the last upload time. A .json change that requests nothing
                // stops here.
                if (!checkIn && !clearCheckOut && (written == metadata.Downloaded || written == metadata.Uploaded))
                {
                    return;
                }

                this.RaiseFileEvent(filepath, FileEventStatus.Uploading);
                int statusCode = 0;
                try
                {
                    // If an exception occurs, statusCode stays 0, which maps to
                    // FileSubmissionError below.
                    statusCode = await this.UploadAsync(metadata, clearCheckOut ? "" : filepath, checkIn, metadata.CheckInComment, clearCheckOut);
                }
                catch (Exception ex)
                {
                    this.LogDebug(filepath + ": " + ex.Message, "SyncDocument");
                }
                // 200 to 299 gives FileSaved and 503 gives ServiceUnavailable; anything else,
                // including 0, 3xx, or a 401 after a cancelled sign-in, gives FileSubmissionError.
                FileEventStatus status = statusCode >= 200 && statusCode < 300 ? FileEventStatus.FileSaved
                    : statusCode == (int)HttpStatusCode.ServiceUnavailable ? FileEventStatus.ServiceUnavailable : FileEventStatus.FileSubmissionError;
                this.LogDebug(string.Format("{0}: server answered {1} ({2})", filepath, statusCode, status), "SyncDocument");

                // Reloaded because an add-in may have written the .json during the upload; only
                // the fields set below change on the fresh copy.
                metadata = FileMetadataHelper.LoadMetadata(json);
                metadata.Status = status;
                if (status == FileEventStatus.FileSaved)
                {
                    // A clear sends no document, so Uploaded is kept. Otherwise it takes the write
                    // time read before the upload, so a save made during the upload looks newer
                    // and is sent by the next sync.
                    metadata.Uploaded = clearCheckOut ? metadata.Uploaded : written;
                    metadata.CheckInRequested = metadata.ClearCheckOutRequested = false;
                }
                FileMetadataHelper.SaveMetadata(metadata, false);
                // Records the agent's own write, so the watcher event it causes finds nothing new.
                document.JsonSeen = File.GetLastWriteTimeUtc(json);
                this.RaiseFileEvent(filepath, status);
                // On failure the request flags stay set in the .json, so the next sync that finds
                // a change sends the request again.
                if (status != FileEventStatus.FileSaved)
                {
                    this.ShowMessage(string.Format(status == FileEventStatus.ServiceUnavailable ? LocalizedResources.ServiceUnavailableFileNotSent : LocalizedResources.FileNotSent, metadata.DocumentName), MessageBoxIcon.Error);
                }
                else if (checkIn || clearCheckOut)
                {
                    // Only an accepted check-in or clear ends tracking; after a plain save the
                    // document stays watched.
                    this.Untrack(filepath);
                }
            }
            catch (Exception ex)
            {
                this.LogDebug(filepath + ": " + ex.Message, "SyncDocument");
            }
            finally
            {
                // Runs on every path, including the early returns, so the next sync is never
                // blocked.
                this.syncLock.Release();
            }
        }

        /// <summary>
        /// Sends the file (none for a check-out clear) to the document's address. A 401 or 403
        /// asks the user to sign in again, and the upload is tried again with the new cookies.
        /// </summary>
        private async Task<int> UploadAsync(FileMetadata metadata, string filepath, bool checkIn, string comment, bool clearCheckOut)
        {
            // Repeats as long as each answer is 401 or 403 and each sign-in succeeds. A failed or
            // cancelled sign-in returns that status to the caller.
            while (true)
            {
                int statusCode = await this.TransferAsync(metadata.Filepath, string.Format(LocalizedResources.UploadingFile, metadata.DocumentName),
                    (progress, token) => this.client.UploadMultipartAsync(metadata.Url, filepath, checkIn, comment, clearCheckOut, progress, token));
                if ((statusCode != (int)HttpStatusCode.Unauthorized && statusCode != (int)HttpStatusCode.Forbidden) || !this.Reauthenticate(metadata))
                {
                    return statusCode;
                }
            }
        }

        private bool Reauthenticate(FileMetadata metadata)
        {
            // Carries the server's Host so the sign-in targets the right server.
            ReauthenticateEventArgs args = new ReauthenticateEventArgs(string.Format(LocalizedResources.SignInToSend, metadata.DocumentName), metadata.Host);
            (this.uiContext ?? new SynchronizationContext()).Send(_ => this.Raise(this.ReauthenticateEvent, args), null);
            if (args.LoginSuccess)
            {
                // The cookies are stored for the Host URI in the container the handler uses, so
                // the retry sends them.
                this.cookies.Add(new Uri(metadata.Host), args.Cookies);
            }
            this.LogDebug("Sign-in " + (args.LoginSuccess ? "succeeded" : "cancelled or failed"), "Reauthenticate");
            return args.LoginSuccess;
        }

        /// <summary>
        /// Runs a download or an upload as a transfer that keeps the agent from shutting down,
        /// with its progress from 0 to 100 and a token that the progress window's Cancel button
        /// or Stop cancels.
        /// </summary>
        private async Task<int> TransferAsync(string filepath, string message, Func<IProgress<int>, CancellationToken, Task<int>> transfer)
        {
            // Incremented before any await, so CanShutdown sees the transfer at once.
            Interlocked.Increment(ref this.transfers);
            // Cancelled either by Stop through the stopping token or by the window calling Cancel
            // on the source it receives in ProgressBarEventArgs.
            using (CancellationTokenSource cancellation = CancellationTokenSource.CreateLinkedTokenSource(this.stopping.Token))
            {
                // Each report raises ProgressBarEvent on the thread that reports, with the same
                // cancellation source every time.
                ProgressReporter progress = new ProgressReporter(p => this.Raise(this.ProgressBarEvent, new ProgressBarEventArgs(filepath, message, p, cancellation)));
                try
                {
                    progress.Report(0);
                    return await transfer(progress, cancellation.Token);
                }
                finally
                {
                    // 100 is reported whatever the outcome, so the window can close its progress
                    // display. The counter and the activity time are updated on success, failure
                    // and cancel alike.
                    progress.Report(100);
                    Interlocked.Decrement(ref this.transfers);
                    this.lastActivity = DateTime.Now;
                }
            }
        }

        private void SetStatus(string filepath, FileEventStatus status)
        {
            // With no .json present, only the event is raised.
            if (File.Exists(filepath + FileMetadataHelper.jsonext))
            {
                FileMetadata metadata = FileMetadataHelper.LoadMetadata(filepath + FileMetadataHelper.jsonext);
                metadata.Status = status;
                FileMetadataHelper.SaveMetadata(metadata, false);
            }
            this.RaiseFileEvent(filepath, status);
        }

        private void RaiseFileEvent(string filepath, FileEventStatus status)
        {
            this.Raise(this.FileEvent, new FileEventArgs(filepath, status));
        }

        /// <summary>
        /// The window shows the message when ShowMessageBox is on; the answer stays OK otherwise.
        /// </summary>
        private void ShowMessage(string message, MessageBoxIcon icon)
        {
            // Uses the resource caption and a single OK button.
            this.Raise(this.MessageBoxEvent, new MessageBoxEventArgs(message, LocalizedResources.BriroVan, MessageBoxButtons.OK, icon));
        }

        /// <summary>
        /// The window's handlers marshal to its thread; once it is closing they may throw, which
        /// must not end the agent's worker threads.
        /// </summary>
        private void Raise(EventHandler handler, EventArgs e)
        {
            try
            {
                // A null handler means nobody subscribed; exceptions are logged with LogError and
                // not rethrown.
                handler?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                Logger.LogError("Agent event handler failed: " + ex.Message);
            }
        }

        /// <summary>
        /// DocumentSeen and JsonSeen hold the UTC write times at the last sync. They start at
        /// DateTime.MinValue, so the first sync always gets past the unchanged check.
        /// </summary>
        private class TrackedDocument
        {
            public FileSystemWatcher Watcher;
            public System.Threading.Timer Timer;
            public DateTime DocumentSeen;
            public DateTime JsonSeen;
        }

        /// <summary>
        /// Calls the action synchronously on the reporting thread. Progress&lt;T&gt; would instead
        /// post to a captured context.
        /// </summary>
        private class ProgressReporter : IProgress<int>
        {
            private readonly Action<int> report;

            public ProgressReporter(Action<int> report)
            {
                this.report = report;
            }

            public void Report(int value)
            {
                this.report(value);
            }
        }

        /// <summary>
        /// EventDateTime is the local time when the arguments were built.
        /// </summary>
        public class FileEventArgs : EventArgs
        {
            public FileEventArgs(string filepath, FileEventStatus status)
            {
                this.Filepath = filepath;
                this.Status = status;
                this.EventDateTime = DateTime.Now;
            }

            public string Filepath { get; private set; }
            public FileEventStatus Status { get; set; }
            public DateTime EventDateTime { get; set; }
        }

        public class MonitorFileEventArgs : EventArgs
        {
            private readonly FileSystemEventArgs watcherEvent;
            private readonly DateTime eventDateTime = DateTime.Now;

            public MonitorFileEventArgs(FileSystemEventArgs watcherEvent)
            {
                this.watcherEvent = watcherEvent;
            }

            /// <summary>
            /// Formats as time of day, change type, then "old -&gt; " for renames and the full
            /// path, for example "10:15:02 Changed" followed by the path.
            /// </summary>
            public override string ToString()
            {
                RenamedEventArgs renamed = this.watcherEvent as RenamedEventArgs;
                return string.Format("{0:HH:mm:ss} {1} {2}{3}", this.eventDateTime, this.watcherEvent.ChangeType,
                    renamed == null ? "" : renamed.OldFullPath + " -> ", this.watcherEvent.FullPath);
            }
        }

        public class ProgressBarEventArgs : EventArgs
        {
            public ProgressBarEventArgs(string filepath, string message, int progress, CancellationTokenSource cancellationTokenSource)
            {
                this.Filepath = filepath;
                this.Message = message;
                this.Progress = progress;
                this.CancellationTokenSource = cancellationTokenSource;
            }

            public string Filepath { get; private set; }
            public string Message { get; private set; }
            public int Progress { get; private set; }
            public CancellationTokenSource CancellationTokenSource { get; private set; }
        }

        public class MessageBoxEventArgs : EventArgs
        {
            public MessageBoxEventArgs(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
            {
                this.Message = message;
                this.Caption = caption;
                this.Buttons = buttons;
                this.Icon = icon;
                this.DialogResult = DialogResult.OK;
            }

            public string Message { get; private set; }
            public string Caption { get; private set; }
            public MessageBoxButtons Buttons { get; private set; }
            public MessageBoxIcon Icon { get; private set; }
            public DialogResult DialogResult { get; set; }
        }

        public class ReauthenticateEventArgs : EventArgs
        {
            public ReauthenticateEventArgs(string message, string host)
            {
                this.Message = message;
                this.Host = host;
                // Starts empty; the sign-in handler fills it, and Reauthenticate adds it to the
                // container only when LoginSuccess is true.
                this.Cookies = new CookieCollection();
            }

            public string Message { get; private set; }
            public string Host { get; private set; }
            public DialogResult DialogResult { get; set; }
            public bool LoginSuccess { get; set; }
            public CookieCollection Cookies { get; private set; }
        }

        public class LogEventArgs : EventArgs
        {
            public LogEventArgs(string message)
            {
                this.Message = message;
            }

            public string Message { get; private set; }
        }

        /// <summary>
        /// Carries the configured idle limit that was reached.
        /// </summary>
        public class ShutdownEventArgs : EventArgs
        {
            public ShutdownEventArgs(TimeSpan inactivityTime)
            {
                this.InactivityTime = inactivityTime;
            }

            public TimeSpan InactivityTime { get; private set; }
        }
    }
}
