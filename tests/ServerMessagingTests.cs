/*
 * Drives BriroVanIntegration against a StandInServer that logs hub invocations and HTTP requests,
 * keeps its state as JSON, pushes hub messages on Send and changes its answers through Control.
 * Each test opens a document with Initialize and waits for InitializeComplete, then acts through
 * the integration's public calls and reads outcomes two ways: events, which Watch turns into text
 * lines that Next takes in order, and the server's state or logs, polled with WaitFor. Dispose
 * shuts the integration down if the server still lists a connection, then disposes the server and
 * removes the scratch folder.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BriroVan.OfficeCommon.Resources;
using BriroVan.OfficeCommon.Resources.Resources;
using BriroVan.ServerCommunication;
using BriroVan.Web.Interfaces;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BriroVan.Tests
{
    /// <summary>
    /// The server messaging as an add-in uses it: BriroVanIntegration's public calls and
    /// events, against the stand-in server.
    /// </summary>
    public class ServerMessagingTests : IDisposable
    {
        private const int Workpaper = 678;
        private readonly StandInServer _server = new StandInServer();
        private readonly BriroVanIntegration _integration = new BriroVanIntegration();
        /// <summary>
        /// Events are raised on messaging threads; this queue holds them in order until Next takes
        /// them on the test thread.
        /// </summary>
        private readonly BlockingCollection<string> _events = new BlockingCollection<string>();
        private readonly string _folder = TestPrograms.NewFolder();

        public ServerMessagingTests()
        {
            Watch(_integration, _events);
        }

        public void Dispose()
        {
            // Only while a connection is open: the tests that shut their integration down have closed it.
            if (_server.State()["Connections"].Any()) _integration.Shutdown();
            _server.Dispose();
            Directory.Delete(_folder, true);
        }

        /// <summary>Records the events that an add-in subscribes to, as text.</summary>
        private static void Watch(BriroVanIntegration integration, BlockingCollection<string> events)
        {
            // Each event becomes one space-separated line, which the tests compare, split or match
            // with a pattern.
            integration.CreateLinkEvent += link => events.TryAdd("CreateLink " + link.TemporaryBookmarkId + " " + link.Bookmark + " " + link.Label);
            integration.DeleteLinkEvent += guid => events.TryAdd("DeleteLink " + guid);
            integration.ClipboardEmptyEvent += () => events.TryAdd("ClipboardEmpty");
            integration.ClientNotRespondingEvent += () => events.TryAdd("ClientNotResponding");
            integration.ServerMessageEvent += (code, level, message) => events.TryAdd("ServerMessage " + code + " " + level + " " + message);
            integration.NavigateToLinkInWpEvent += guid => events.TryAdd("Navigate " + guid);
            integration.DocumentCheckedInEvent += () => events.TryAdd("CheckedIn");
            integration.CheckedOutDocumentEvent += (done, message) => events.TryAdd("CheckedOut " + done + " " + message);
            integration.SaveCompleteEvent += () => events.TryAdd("SaveComplete");
            integration.Messaging.AddIssueAckReceived += workpaperId => events.TryAdd("AddIssueAck " + workpaperId);
            integration.Messaging.AddNoteAckReceived += workpaperId => events.TryAdd("AddNoteAck " + workpaperId);
        }

        private static string Next(BlockingCollection<string> events)
        {
            // Waits up to 15 seconds, then fails with no event instead of blocking the test.
            Assert.True(events.TryTake(out string e, 15000), "no event");
            return e;
        }

        private string Next() => Next(_events);

        /// <summary>Opens a document as an add-in does and waits for InitializeComplete.</summary>
        private static void Open(BriroVanIntegration integration, string url)
        {
            var complete = new ManualResetEventSlim();
            // The handler only signals the wait; it returns true because the event's delegate
            // returns a bool.
            integration.InitializeComplete += () => { complete.Set(); return true; };
            integration.Initialize(url, null);
            Assert.True(complete.Wait(30000), "InitializeComplete");
        }

        private void Open() => Open(_integration, _server.DocumentUrl(12, 34, 5, Workpaper, "Plan.docx"));

        private bool ServerSaw(string method, Func<JToken, bool> args = null)
        {
            // Polls the server's log of hub invocations for up to 5 seconds; args, when given,
            // must accept the invocation's argument array.
            return TestPrograms.WaitFor(() => _server.Invocations(method).Any(i => args == null || args(i["Args"])), 5000);
        }

        [Fact]
        public void Initialize_TakesTheServersFlagsAndTerminology()
        {
            // Control changes what the server sends with the integration details, and Open then
            // reads them.
            _server.Control("details", new { IssueCaption = "Finding", CoachingNoteCaption = "Review note", ServerSendsSaveAck = true, AddIssueBtnEnabled = false });
            Open();

            Assert.True(_integration.IsInitialized);
            Assert.Equal("678", _integration.WorkpaperId);
            Assert.Equal(_server.Host, _integration.Host);
            Assert.Equal("Finding", _integration.Messaging.TerminologyIssue);
            Assert.Equal("Review note", _integration.Messaging.TerminologyNote);
            Assert.True(_integration.Messaging.ServerSendsSaveAck);
            Assert.False(_integration.Messaging.AddIssueBtnEnabled);
            // The fourth argument of documentinitialize is the list of groups the document joins.
            Assert.True(ServerSaw("documentinitialize", a => a[3].ToString(Newtonsoft.Json.Formatting.None) == "[\"1-2-678\",\"1-2-0\"]"));
        }

        [Fact]
        public void ServerMessages_ReachTheAddIn_AlsoWhenRaisedDuringInitialize()
        {
            // Without a valid SSO token the server sends the request to sign-in.
            var refused = new BriroVanIntegration();
            var refusedEvents = new BlockingCollection<string>();
            Watch(refused, refusedEvents);
            try
            {
                // The expired segment makes the details request answer with a redirect, reported
                // as the ServerMessage below.
                Open(refused, _server.Host + "webdav/12/34/5/678/expired/" + Guid.NewGuid() + "/Plan.docx");
                Assert.Equal("ServerMessage ServerErrorMessage Error GetIntegrationDetails response.StatusCode: Redirect", Next(refusedEvents));
            }
            finally
            {
                // Shut down in finally so the refused integration does not stay connected when an
                // assertion fails.
                refused.Shutdown();
            }

            Open();
            _server.Send(Workpaper, "displayMessage", 2, 1);
            Assert.Equal("ServerMessage WorkpaperCheckoutBeforeSave Warning ", Next());
        }

        [Fact]
        public void Links_PasteAfterCopyCreatesALinkThatLaterDocumentsGet_DeleteRemovesIt()
        {
            Open();
            // A Paste before any Copy finds the server's clipboard empty.
            _integration.Paste("TMP0");
            Assert.Equal("ClipboardEmpty", Next());

            _integration.Copy("TMP1");
            // Paste waits until the server holds the copy; a paste sent earlier could find the
            // clipboard still empty.
            Assert.True(TestPrograms.WaitFor(() => _server.State()["Clipboard"] is JObject copied && (string)copied["TemporaryBookmarkId"] == "TMP1"));
            _integration.Paste("TMP2");
            string[] created = Next().Split(' ');
            Assert.Equal(new[] { "CreateLink", "TMP2" }, created.Take(2));
            // The label, Workpaper 678, holds a space, so the words from index 3 are joined again;
            // index 2 is the new bookmark.
            Assert.Equal("Workpaper 678", string.Join(" ", created.Skip(3)));
            string bookmark = created[2];
            Assert.True(Guid.TryParse(bookmark, out _));
            Assert.True(ServerSaw("linkcreatedack"));

            var later = new BriroVanIntegration();
            try
            {
                Open(later, _server.DocumentUrl(12, 34, 5, Workpaper, "Plan.docx"));
                // A second integration on the same workpaper receives the existing link in
                // HyperlinksForWP when it initializes.
                Assert.Equal(bookmark, Assert.Single(later.Messaging.HyperlinksForWP).Bookmark);
            }
            finally
            {
                later.Shutdown();
            }

            _integration.DeleteLink(bookmark);
            Assert.Equal("DeleteLink " + bookmark, Next());
            Assert.Empty(_server.State()["Links"]["678"]);
        }

        [Fact]
        public void AddIssueAndAddNote_EachCreatesALinkAfterItsOwnAck()
        {
            _server.Control("details", new { IssueCaption = "Finding" });
            Open();

            _integration.AddIssue("TMP3");
            Assert.Equal("AddIssueAck 678", Next());
            // The link's label is the issue caption set above followed by a number.
            Assert.Matches("^CreateLink TMP3 [-0-9a-f]{36} Finding [0-9]+$", Next());

            _integration.AddNote("TMP4");
            Assert.Equal("AddNoteAck 678", Next());
            // Only the issue caption was changed, so the note's label keeps Coaching Note.
            Assert.Matches("^CreateLink TMP4 [-0-9a-f]{36} Coaching Note [0-9]+$", Next());
            Assert.Equal(2, _server.State()["Links"]["678"].Count());
        }

        [Fact]
        public void Navigate_ToTheServersLinkInTheDocument_AndFromTheDocumentToTheBrowser()
        {
            Open();
            string bookmark = Guid.NewGuid().ToString();

            // Send returns how many connections got the message: one here, and none after the
            // Shutdown in the heartbeat test.
            Assert.Equal(1, _server.Send(Workpaper, "navigatelink", Workpaper, bookmark));
            Assert.Equal("Navigate " + bookmark, Next());
            Assert.True(ServerSaw("navigatelinkack", a => (int)a[1] == Workpaper));

            _integration.RelayNavigateLink(bookmark);
            // Links relayed from the document go over the hub connection, unlike the handler
            // program's http relay.
            Assert.True(TestPrograms.WaitFor(() => _server.State()["Navigations"].Any(n => (string)n["Via"] == "hub" && (string)n["BookmarkGuid"] == bookmark)));
        }

        [Fact]
        public void AfterTheServerEndsTheConnection_TheDocumentJoinsItsGroupsAgain()
        {
            Open();

            Assert.Equal(1, _server.Disconnect(Workpaper));

            // A second documentinitialize shows the integration reconnected and initialized again;
            // the navigatelink below then shows it is back in its groups.
            Assert.True(TestPrograms.WaitFor(() => _server.Invocations("documentinitialize").Count == 2));
            string bookmark = Guid.NewGuid().ToString();
            Assert.Equal(1, _server.Send(Workpaper, "navigatelink", Workpaper, bookmark));
            Assert.Equal("Navigate " + bookmark, Next());
        }

        [Fact]
        public void CheckOutAndCheckIn_ThroughTheHub()
        {
            Open();

            // Over the hub the call returns false while the outcome, success, arrives afterwards
            // as the CheckedOut event.
            Assert.False(_integration.CheckOutDocument());
            Assert.Equal("CheckedOut True ", Next());
            Assert.True(_integration.Messaging.IHaveDocCheckedOut);
            Assert.Equal("User 2", _server.State()["CheckedOutBy"]["678"]);

            Assert.True(_integration.CheckInDocument());
            Assert.Equal("CheckedIn", Next());
            Assert.Null(_server.State()["CheckedOutBy"]["678"]);

            // The server now answers a check-out as though another user holds the workpaper.
            _server.Control("checkout", new { workpaperId = Workpaper, user = "Alex" });
            _integration.CheckOutDocument();
            Assert.Equal("CheckedOut False The workpaper is checked out by Alex", Next());
            Assert.False(_integration.Messaging.IHaveDocCheckedOut);
        }

        /// <summary>Plays the user: acts on the first open window of that type once it shows.</summary>
        private static System.Windows.Forms.Timer User(string formType, Action<Form> act)
        {
            // A WinForms timer ticks through the message loop of the thread that created it, so it
            // can act while a modal dialog shown from the test's own call runs that loop.
            var timer = new System.Windows.Forms.Timer { Interval = 300 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == formType);
                if (form != null)
                {
                    // Stopped before acting so the action runs only once.
                    timer.Stop();
                    act(form);
                }
            };
            timer.Start();
            return timer;
        }

        [Fact]
        public void AgentManagedDocument_ChecksOutOverHttp_ChecksInWithACommentOrClearsTheCheckOut()
        {
            // ParseMetadata maps the document URL to a local file path and metadata under the
            // agent folder inside the scratch folder.
            FileMetadata metadata = FileMetadataHelper.ParseMetadata(_server.DocumentUrl(12, 34, 5, Workpaper, "Plan.docx"), Path.Combine(_folder, "BriroVan.Integration.Agent"));
            Directory.CreateDirectory(Path.GetDirectoryName(metadata.Filepath));
            File.WriteAllText(metadata.Filepath, "as downloaded");
            // Downloaded matches the file's write time, so the file counts as unchanged until it
            // is rewritten below.
            metadata.Downloaded = File.GetLastWriteTimeUtc(metadata.Filepath);
            FileMetadataHelper.SaveMetadata(metadata);
            Open(_integration, metadata.Filepath);

            Assert.True(_integration.CheckOutDocument(metadata.Filepath));
            Assert.Equal("CheckedOut True ", Next());
            Assert.Equal("User 2", _server.State()["CheckedOutBy"]["678"]);
            _server.Control("checkout", new { workpaperId = Workpaper, user = "Alex" });
            // For an agent-managed file the call's return value is the outcome: false when another
            // user holds the workpaper.
            Assert.False(_integration.CheckOutDocument(metadata.Filepath));
            Assert.Equal("CheckedOut False The workpaper is checked out by Alex", Next());

            // Unchanged since the download: the user agrees to clear the check-out.
            using (MessageBoxes.Answer(DialogResult.Yes))
            {
                Assert.True(_integration.CheckInDocument(metadata.Filepath));
            }
            // Both check-in outcomes are stored in the .json metadata beside the file, which is
            // read back here.
            FileMetadata saved = FileMetadataHelper.LoadMetadata(metadata.Filepath + ".json");
            Assert.True(saved.ClearCheckOutRequested);
            Assert.Equal(FileEventStatus.ClearCheckoutRequest, saved.Status);

            // Edited: the user writes a comment in the dialog and checks in.
            File.WriteAllText(metadata.Filepath, "edited");
            using (User(nameof(CheckInCommentForm), form =>
            {
                form.Controls.OfType<TextBox>().Single().Text = "Ready for review";
                form.Controls.OfType<Button>().Single(b => b.Text == LocalizedResources.CheckIn).PerformClick();
            }))
            {
                // Checking in with a comment returns false, and the request is recorded in the
                // metadata instead.
                Assert.False(_integration.CheckInDocument(metadata.Filepath));
            }
            saved = FileMetadataHelper.LoadMetadata(metadata.Filepath + ".json");
            Assert.True(saved.CheckInRequested);
            Assert.Equal("Ready for review", saved.CheckInComment);
            // The check-in request replaces the earlier clear request.
            Assert.False(saved.ClearCheckOutRequested);
        }

        [Fact]
        public void SaveAcknowledgement_RaisesSaveComplete()
        {
            Open();
            _server.Send(Workpaper, "saveAck", Workpaper);
            Assert.Equal("SaveComplete", Next());
        }

        [Fact]
        public void WithoutAnAckWithinTenSeconds_ClientNotResponding()
        {
            Open();
            // The server withholds the next copy acknowledgement.
            _server.Control("next", new { withhold = "copyack" });
            var watch = Stopwatch.StartNew();

            _integration.Copy("TMP1");

            Assert.Equal("ClientNotResponding", Next());
            // The bounds bracket the ten-second timeout; the upper one equals the 15-second wait
            // in Next.
            Assert.InRange(watch.ElapsedMilliseconds, 9000, 15000);
        }

        [Fact]
        public void AutoUpdate_DownloadsAndUnpacksTheServersNewerZip()
        {
            const string version = "1.0.1.0";
            string installed = Path.Combine(UpdateAddInZipHelper.GetTargetDirectoryAutoUpdate(), version);
            using (var zip = new MemoryStream())
            {
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                {
                    archive.CreateEntry("help/"); // a folder's own entry, as archivers write one
                    using (var writer = new StreamWriter(archive.CreateEntry("notes.txt").Open()))
                    {
                        writer.Write("what is new");
                    }
                }
                _server.StoreUpdateZip(zip.ToArray());
            }
            // The details name a newer version, so the update downloads the stored zip and unpacks
            // it into a folder named after that version.
            _server.Control("details", new { UpdateToServerVersion = version });
            Open();
            try
            {
                Assert.True(_integration.Messaging.RunAutoUpdateAddInProcess());
                Assert.Equal("what is new", File.ReadAllText(Path.Combine(installed, "notes.txt")));
                // The downloaded zip is deleted once it has been unpacked.
                Assert.False(File.Exists(Path.Combine(UpdateAddInZipHelper.GetTargetDirectoryAutoUpdate(), "BriroVan_Integration." + version + ".zip")));
            }
            finally
            {
                // The version folder lies outside the scratch folder, so it is removed here even
                // when an assertion fails.
                if (Directory.Exists(installed))
                {
                    Directory.Delete(installed, true);
                }
            }
        }

        [Fact]
        public void HeartbeatAndShutdown_ReachTheServer()
        {
            Open();

            _integration.SendServerHeartbeat();
            // The heartbeat carries the document's group id as its first argument.
            Assert.True(ServerSaw("workpaperHeartbeat", a => (string)a[0] == "1-2-678"));

            _integration.Shutdown();
            Assert.True(ServerSaw("documentclosed", a => a.ToString(Newtonsoft.Json.Formatting.None) == "[\"1-2-678\",\"5\",\"678\"]"));
            // An /abort request shows the connection being ended after documentclosed.
            Assert.True(TestPrograms.WaitFor(() => _server.State()["Requests"].Any(r => ((string)r["Path"]).EndsWith("/abort"))));
            Assert.Equal(0, _server.Send(Workpaper, "navigatelink", Workpaper, Guid.NewGuid().ToString()));

            // Shut down again, on the closed connection: documentclosed is not retried for ever.
            _integration.Shutdown();
            var retries = typeof(SignalRIntegrationMessaging).GetField("_shutdownTimer", BindingFlags.NonPublic | BindingFlags.Instance);
            // Reflection reads the private retry timer; null within 5 seconds means the retries
            // stopped.
            Assert.True(TestPrograms.WaitFor(() => retries.GetValue(_integration.Messaging) == null, 5000));
        }
    }
}
