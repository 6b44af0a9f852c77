/*
 * Runs the agent program in its own domain through AgentDomain's helpers and checks the results in
 * three places: the StandInServer, the downloaded file with its .json metadata, and the status
 * list. AgentDocument sets up one server document, a recording editor registered for .docx, and
 * the data handed into that domain, where the static helpers read it back with Get. Each test
 * causes a change: an editor's save, a metadata flag written as another component would write it,
 * or a server fault armed through control/next. It then waits for the status row and exits the
 * program.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BriroVan.Integration.Agent.UI;
using BriroVan.OfficeCommon.Resources.Resources;
using BriroVan.Web.Interfaces;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;
using static BriroVan.Tests.AgentDomain;

namespace BriroVan.Tests
{
    /// <summary>
    /// A document on the stand-in server and a recording "editor" registered for its type in
    /// Mono's registry; the agent's storage folder and the registration are removed afterwards.
    /// </summary>
    internal sealed class AgentDocument : IDisposable
    {
        /// <summary>
        /// The document's key in the server's state: the four folder numbers and the name that the
        /// constructor passes to DocumentUrl.
        /// </summary>
        public const string Key = "12/34/5/678/Audit plan.docx";
        public readonly StandInServer Server = new StandInServer();
        /// <summary>
        /// Holds the recording editor script and its record file; Dispose deletes it.
        /// </summary>
        private readonly string _folder = TestPrograms.NewFolder();

        public AgentDocument()
        {
            // The editor writes its arguments here, so the file's existence shows the editor was
            // started, and its single line is the path it opened.
            Record = Path.Combine(_folder, "editor.args");
            // Registers the recording script for .docx with the file as a quoted %1; Dispose
            // deletes the .docx and BrvTest.Document keys again.
            LinkProtocolHandlerTests.Associate(".docx", TestPrograms.RecordingProgram(Path.Combine(_folder, "editor.sh"), Record) + " \"%1\"");
            Url = Server.DocumentUrl(12, 34, 5, 678, "Audit plan.docx");
            // The initial content, which tests compare against when an upload must not have gone
            // through.
            Server.StoreDocument(Url, Encoding.UTF8.GetBytes("version 1"));
        }

        public string Url { get; }

        public string Record { get; }

        /// <summary>
        /// A new dictionary on each read, so a test can add entries to its own copy before passing
        /// it to Run.
        /// </summary>
        public Dictionary<string, object> Data => new Dictionary<string, object> { ["url"] = Url, ["record"] = Record, ["server"] = Server.BaseUrl };

        /// <summary>
        /// The agent's storage under the user's application data, removed after each test so that
        /// the next test downloads again.
        /// </summary>
        public static string StorageFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BriroVan", "BriroVan.Integration.Agent");

        /// <summary>
        /// In the agent's domain: starts the program with the document's address and waits until
        /// the editor has been started with the downloaded file, whose path it returns.
        /// </summary>
        public static string Open()
        {
            // Starts the program with the document's address as its argument.
            Start(Get<string>("url"));
            Assert.True(TestPrograms.WaitFor(() => File.Exists(Get<string>("record"))), "the editor was not started");
            // Single: the editor must have been started exactly once.
            return File.ReadAllLines(Get<string>("record")).Single();
        }

        /// <summary>In the agent's domain: the server's current content of the document.</summary>
        public static string ServerContent() => File.ReadAllText((string)Server("control/state")["Documents"][Key]["File"]);

        /// <summary>
        /// The server's list of versions for the document; a single entry means no upload went
        /// through.
        /// </summary>
        public static JArray Versions() => (JArray)Server("control/state")["Documents"][Key]["Versions"];

        /// <summary>In the agent's domain: saves the document as its editor would, and waits for the row's status.</summary>
        public static void Save(string path, string content, FileEventStatus status)
        {
            File.WriteAllText(path, content);
            // The failure message lists every status line, to show what the row held instead.
            Assert.True(WaitForLine("listViewStatus", "Audit plan.docx " + status), string.Join("|", Lines("listViewStatus")));
        }

        public void Dispose()
        {
            Server.Dispose();
            // With false, a missing key is not an error.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\BrvTest.Document", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\.docx", false);
            Directory.Delete(_folder, true);
            // The storage folder exists only if the agent ran and wrote into it.
            if (Directory.Exists(StorageFolder))
            {
                Directory.Delete(StorageFolder, true);
            }
        }
    }

    /// <summary>
    /// The agent's document flow against the stand-in server, through Program and
    /// MainForm as the program joins them.
    /// </summary>
    public class AgentDocumentTests : IDisposable
    {
        /// <summary>
        /// A new server, registration and folder for each test.
        /// </summary>
        private readonly AgentDocument _document = new AgentDocument();

        public void Dispose() => _document.Dispose();

        /// <summary>After a check-in or a clear the agent has nothing open and exits without asking.</summary>
        private static void ExitAnswering(string answer)
        {
            // Tests that leave a document open end here; those that check in, clear or close the
            // document call Exit instead.
            Click("exitToolStripMenuItem");
            AnswerMessageBox(answer);
            Assert.True(Ended(), "the program did not end");
        }

        [Fact]
        public void Open_DownloadsWritesTheMetadataAndStartsTheRegisteredProgram()
        {
            // More than one read's worth, without a progress interval in the configuration.
            _document.Server.StoreDocument(_document.Url, Encoding.UTF8.GetBytes("version 1" + new string('.', 100000)));
            Run(() =>
            {
                string path = AgentDocument.Open();
                // Storage layout: the host, then the four folder numbers joined by dashes, then
                // the file name.
                Assert.Equal(Path.Combine(AgentDocument.StorageFolder, "127.0.0.1", "12-34-5-678", "Audit plan.docx"), path);
                Assert.Equal("version 1" + new string('.', 100000), File.ReadAllText(path));
                FileMetadata metadata = FileMetadataHelper.LoadMetadata(path + ".json");
                // The Downloaded time equals the file's own write time.
                Assert.Equal(File.GetLastWriteTimeUtc(path), metadata.Downloaded);
                Assert.Equal(FileEventStatus.Downloaded, metadata.Status);
                // The row reads as the extension, the name and the status, separated by spaces.
                Assert.True(WaitForLine("listViewStatus", ".docx Audit plan.docx Editing"));
                ExitAnswering("Yes");
            }, _document.Data, "ProgressBarUpdateInterval=");
        }

        [Fact]
        public void Save_SendsTheNewContentToTheServer()
        {
            Run(() =>
            {
                string path = AgentDocument.Open();
                // More than one read's worth, without a progress interval in the configuration.
                AgentDocument.Save(path, "version 2" + new string('.', 100000), FileEventStatus.FileSaved);
                // Save has already waited for FileSaved, so the server holds the new content by
                // now.
                Assert.Equal("version 2" + new string('.', 100000), AgentDocument.ServerContent());
                // The agent's own write of the .json sends nothing more.
                Thread.Sleep(2500);
                // Two versions: the initial one and this save.
                Assert.Equal(2, AgentDocument.Versions().Count);
                // Uploaded is set to the write time of the saved file.
                Assert.Equal(File.GetLastWriteTimeUtc(path), FileMetadataHelper.LoadMetadata(path + ".json").Uploaded);
                ExitAnswering("Yes");
            }, _document.Data, "ProgressBarUpdateInterval=");
        }

        [Fact]
        public void CheckInRequested_SendsTheFileWithCheckInAndCommentAndReleasesTheCheckOut()
        {
            // The document starts out checked out by User 2, so the check-in has a check-out to
            // release.
            _document.Server.Control("checkout", new { workpaperId = 678, user = "User 2" });
            Run(() =>
            {
                string path = AgentDocument.Open();
                // The content is written before the flag, so the check-in carries it.
                File.WriteAllText(path, "version 2");
                // As CheckInCommentForm writes it.
                FileMetadata metadata = FileMetadataHelper.LoadMetadata(path + ".json");
                metadata.CheckInRequested = true;
                metadata.CheckInComment = "Reviewed";
                FileMetadataHelper.SaveMetadata(metadata, false);

                // Waits for the check-in record, then reads the state once for all the checks that
                // follow.
                Assert.True(TestPrograms.WaitFor(() => Server("control/state")["CheckIns"].Any()));
                JObject state = Server("control/state");
                Assert.Equal("Reviewed", (string)state["CheckIns"][0]["Comment"]);
                // The check-out is released as part of the check-in.
                Assert.Empty(state["CheckedOutBy"]);
                Assert.Equal("version 2", AgentDocument.ServerContent());
                // The agent writes the metadata before it shows FileSaved.
                Assert.True(WaitForLine("listViewStatus", "Audit plan.docx FileSaved"));
                // After the check-in, the flag is cleared in the stored metadata.
                Assert.False(FileMetadataHelper.LoadMetadata(path + ".json").CheckInRequested);
                // Ui runs the call on the agent's UI thread; with nothing left open, the agent
                // allows shutdown.
                Assert.True(Ui(() => Agent.GetAgent().CanShutdown()));
                // No question to answer here, unlike ExitAnswering.
                Exit();
            }, _document.Data);
        }

        [Fact]
        public void ClearCheckOutRequested_ReleasesTheCheckOutWithoutSendingAFile()
        {
            _document.Server.Control("checkout", new { workpaperId = 678, user = "User 2" });
            Run(() =>
            {
                string path = AgentDocument.Open();
                FileMetadata metadata = FileMetadataHelper.LoadMetadata(path + ".json");
                metadata.ClearCheckOutRequested = true;
                metadata.Status = FileEventStatus.ClearCheckoutRequest;
                FileMetadataHelper.SaveMetadata(metadata, false);

                // Waits until the list of holders is empty.
                Assert.True(TestPrograms.WaitFor(() => !Server("control/state")["CheckedOutBy"].Any()));
                // No new version and no check-in: the clear sends no file.
                Assert.Single(AgentDocument.Versions());
                Assert.Empty(Server("control/state")["CheckIns"]);
                // The row still ends up as FileSaved.
                Assert.True(WaitForLine("listViewStatus", "Audit plan.docx FileSaved"));
                Exit();
            }, _document.Data);
        }

        [Fact]
        public void ClosedInTheMetadata_TheDocumentIsNoLongerOpen()
        {
            Run(() =>
            {
                string path = AgentDocument.Open();
                // While the document is open, the agent does not allow shutdown.
                Assert.False(Ui(() => Agent.GetAgent().CanShutdown()));
                // As the messaging library writes it when a PDF closes.
                FileMetadata metadata = FileMetadataHelper.LoadMetadata(path + ".json");
                metadata.Status = FileEventStatus.Closed;
                FileMetadataHelper.SaveMetadata(metadata, false);
                Assert.True(WaitForLine("listViewStatus", "Audit plan.docx Closed"));
                // Once the metadata says Closed, shutdown is allowed.
                Assert.True(Ui(() => Agent.GetAgent().CanShutdown()));
                Exit();
            }, _document.Data);
        }

        [Fact]
        public void ServerErrors_ShowServiceUnavailableOrFileSubmissionErrorInRed()
        {
            Run(() =>
            {
                string path = AgentDocument.Open();
                // Arms the server to answer the next PUT with 503.
                Server("control/next", "{\"putStatus\":503}");
                AgentDocument.Save(path, "version 2", FileEventStatus.ServiceUnavailable);
                // On this error the row turns light red.
                Assert.Equal(Color.FromArgb(255, 192, 192), Ui(() => Control<ListView>(Window, "listViewStatus").Items[0].BackColor));
                // The next PUT gets 500, which the row shows as FileSubmissionError.
                Server("control/next", "{\"putStatus\":500}");
                AgentDocument.Save(path, "version 3", FileEventStatus.FileSubmissionError);
                // Neither failed save reached the server, which still holds the first version.
                Assert.Equal("version 1", AgentDocument.ServerContent());
                ExitAnswering("Yes");
            }, _document.Data);
        }

        [Fact]
        public void Unauthorized_SignsInThroughTheDialogAndSendsAgain()
        {
            Run(() =>
            {
                string path = AgentDocument.Open();
                // The server drops the session, so the next upload is refused with 401.
                Server("control/signout", "{}");
                File.WriteAllText(path, "version 2");
                // The sign-in dialog appears; signing in makes the agent send the file again.
                WebViewForm signIn = Find<WebViewForm>();
                ClickButton(signIn, "signIn");
                Assert.True(WaitForLine("listViewStatus", "Audit plan.docx FileSaved"));
                Assert.Equal("version 2", AgentDocument.ServerContent());
                // The refused PUT is in the request log, which shows the resend followed a 401.
                Assert.Contains(Server("control/state")["Requests"], r => (string)r["Method"] == "PUT" && (int)r["Status"] == 401);
                ExitAnswering("Yes");
            }, _document.Data);
        }

        [Fact]
        public void ProgressWindow_ShowsDuringATransferAndCancelStopsIt()
        {
            Run(() =>
            {
                // The test sees each progress report right after the window has handled it.
                var shown = new List<string>();
                // Starts the agent without a document, so the handler is attached before any
                // transfer begins.
                Start();
                // Added on the UI thread; each report records whether the progress window was open
                // when the event was raised.
                Ui(() => Agent.GetAgent().ProgressBarEvent += (s, e) =>
                {
                    var progress = (Agent.ProgressBarEventArgs)e;
                    ProgressBarForm form = OpenForm<ProgressBarForm>();
                    lock (shown) shown.Add(progress.Progress + (form == null ? " none" : " shown"));
                    // Cancel is pressed only while an upload is partway through; the download's
                    // reports pass without it.
                    if (progress.Progress > 0 && progress.Progress < 100 && progress.Message == string.Format(LocalizedResources.UploadingFile, "Audit plan.docx"))
                    {
                        // Invoke runs the click on the window's own thread.
                        form.Invoke(new Action(() => Control<Button>(form, "cancel").PerformClick()));
                    }
                });
                string storage = Agent.GetAgent().StorageFolder;
                // Writes a trigger file for the document's address, which makes the running agent
                // download and open it.
                FileMetadataHelper.SaveMetadataTriggerFile(storage, FileMetadataHelper.ParseMetadata(Get<string>("url"), storage));
                // This domain's App.config settings are gone once System.Web is loaded (ParseMetadata
                // loads it; see the broker's heartbeat test): the upload's progress needs this one.
                ConfigurationManager.AppSettings.Set("ProgressBarUpdateInterval", "5");
                Assert.True(TestPrograms.WaitFor(() => File.Exists(Get<string>("record"))));
                // The download's first report found the window open and its last report found it
                // gone.
                lock (shown) Assert.Equal(new[] { "0 shown", "100 none" }, new[] { shown.First(), shown.Last() });

                string path = File.ReadAllLines(Get<string>("record")).Single();
                // Large enough that Cancel comes while the upload's progress moves.
                File.WriteAllBytes(path, new byte[30 << 20]);
                // Cancelling ends the upload as FileSubmissionError.
                Assert.True(WaitForLine("listViewStatus", "Audit plan.docx FileSubmissionError"));
                // A PUT was started, yet the server kept a single version.
                Assert.True(TestPrograms.WaitFor(() => Server("control/state")["Requests"].Any(r => (string)r["Method"] == "PUT")));
                Assert.Single(AgentDocument.Versions());
                // No progress window is left open after the cancel.
                Assert.Null(OpenForm<ProgressBarForm>());
                ExitAnswering("Yes");
            }, _document.Data, "ShowProgressBar=true");
        }

        [Fact]
        public void OpenErrors_AreShownAndLeaveNoDocumentOpen()
        {
            // A second document, of a type that has no program registered.
            string other = _document.Server.DocumentUrl(12, 34, 5, 679, "Data.xyz");
            _document.Server.StoreDocument(other, Encoding.UTF8.GetBytes("data"));
            Dictionary<string, object> data = _document.Data;
            data["other"] = other;
            Run(() =>
            {
                Start();
                string storage = Agent.GetAgent().StorageFolder;
                // Local helper: writes the trigger file for an address, asking the agent to open
                // that document.
                void Request(string url) => FileMetadataHelper.SaveMetadataTriggerFile(storage, FileMetadataHelper.ParseMetadata(url, storage));

                // Not on the server.
                Request(Get<string>("url").Replace("Audit plan.docx", "Missing.docx"));
                Assert.Contains("Missing.docx", AnswerMessageBox("OK"));
                Assert.True(WaitForLine("listViewStatus", "Missing.docx ErrorDownloading"));
                // Nothing for it, not even metadata, is left in storage.
                Assert.Empty(Directory.GetFiles(storage, "Missing.docx*", SearchOption.AllDirectories));

                // No program is registered for its type.
                Request(Get<string>("other"));
                // This file is downloaded and marked Error, but no editor is started for it.
                Assert.Contains(string.Format(LocalizedResources.NoAssociatedProgram, ".xyz"), AnswerMessageBox("OK"));
                Assert.True(WaitForLine("listViewStatus", "Data.xyz Error"));
                string path = Directory.GetFiles(storage, "Data.xyz", SearchOption.AllDirectories).Single();
                Assert.Equal(FileEventStatus.Error, FileMetadataHelper.LoadMetadata(path + ".json").Status);
                Assert.False(File.Exists(Get<string>("record")));
                ExitAnswering("Yes");
            }, data, "ShowMessageBox=true");
        }

        [Fact]
        public void OpenDocument_RequestedAgain_IsOpenedWithoutDownloadingAgain()
        {
            Run(() =>
            {
                string path = AgentDocument.Open();
                // Deleted so that a new record can come only from the second open.
                File.Delete(Get<string>("record"));
                string storage = Agent.GetAgent().StorageFolder;
                FileMetadataHelper.SaveMetadataTriggerFile(storage, FileMetadataHelper.ParseMetadata(Get<string>("url"), storage));
                Assert.True(TestPrograms.WaitFor(() => File.Exists(Get<string>("record"))));
                Assert.Equal(path, File.ReadAllLines(Get<string>("record")).Single());
                // Only one GET for the .docx: the second request reuses the stored file.
                Assert.Single(Server("control/state")["Requests"], r => (string)r["Method"] == "GET" && ((string)r["Path"]).EndsWith(".docx"));
                ExitAnswering("Yes");
            }, _document.Data);
        }

        [Fact]
        public async Task Configuration_ThePdfProgramAndTheSystemProxyAreUsed()
        {
            string pdf = _document.Server.DocumentUrl(12, 34, 5, 679, "Report.pdf");
            _document.Server.StoreDocument(pdf, Encoding.UTF8.GetBytes("%PDF-1.4"));
            Dictionary<string, object> data = _document.Data;
            data["pdf"] = pdf;
            // A second recording program, for PDFs, which writes its record next to the editor's
            // with .pdf added.
            data["viewer"] = TestPrograms.RecordingProgram(Path.Combine(Path.GetDirectoryName(_document.Record), "viewer.sh"), _document.Record + ".pdf");
            Task<string> proxied;
            // The default proxy is enabled in the integration configuration within this using
            // block.
            using (new IntegrationConfiguration("<item key=\"prxEnableDefaultProxy\" value=\"True\" />"))
            {
                // The run goes through the system proxy, whose task yields the request the proxy
                // received.
                proxied = TestPrograms.ThroughSystemProxy(() => Run(() =>
                {
                    // No PDF item in the configuration: the registered program opens the document.
                    AgentDocument.Open();
                    string storage = Agent.GetAgent().StorageFolder;
                    void Request(string url) => FileMetadataHelper.SaveMetadataTriggerFile(storage, FileMetadataHelper.ParseMetadata(url, storage));
                    // Another server's document is asked for through the proxy.
                    Request(Get<string>("url").Replace(Get<string>("server"), "http://audit.example.com/"));
                    Assert.True(WaitForLine("listViewStatus", "Audit plan.docx ErrorDownloading"));
                    // The PDF program chosen in Configure opens a PDF, with no association for .pdf.
                    IntegrationConfiguration.Write("<item key=\"appUseDefaultPdf\" value=\"False\" /><item key=\"appPathPdf\" value=\"" + Get<string>("viewer") + "\" />");
                    Request(Get<string>("pdf"));
                    Assert.True(TestPrograms.WaitFor(() => File.Exists(Get<string>("record") + ".pdf")), "the PDF program was not started");
                    Assert.EndsWith("Report.pdf", File.ReadAllLines(Get<string>("record") + ".pdf").Single());
                    ExitAnswering("Yes");
                }, data));
            }
            // The proxy saw a GET with the full address of the other host's webdav path for
            // workpaper 678.
            Assert.StartsWith("GET http://audit.example.com/app/webdav/12/34/5/678/", await proxied);
        }

        [Fact]
        public void LinkProtocolHandler_StartsTheAgentWhichOpensTheDocument()
        {
            Process agent = null;
            try
            {
                // Not redirected: the agent that the handler starts would keep its output open.
                using (Process handler = Process.Start(new ProcessStartInfo(Path.Combine(TestPrograms.BinFolder, "LinkProtocolHandler.exe"), "\"brirovanlink:tia|u|" + _document.Url + "\"") { UseShellExecute = false }))
                {
                    Assert.True(handler.WaitForExit(30000));
                }
                // 30 seconds allow for the agent starting from scratch and downloading the
                // document.
                Assert.True(TestPrograms.WaitFor(() => File.Exists(_document.Record), 30000), "the editor was not started");
                string path = File.ReadAllLines(_document.Record).Single();
                Assert.Equal("version 1", File.ReadAllText(path));
                // The agent is found by its command line, which holds both its program name and
                // the document's address.
                agent = Process.GetProcesses().FirstOrDefault(p => CommandLine(p).Contains("BriroVan.Integration.Agent.exe") && CommandLine(p).Contains(_document.Url));
                Assert.NotNull(agent);
            }
            finally
            {
                // Killed in finally, since nothing else ends the agent that this test started.
                agent?.Kill();
            }
        }

        private static string CommandLine(Process process)
        {
            try
            {
                // Reads the command line from /proc, whose arguments are separated by zero
                // characters; each zero is replaced with a space.
                return File.ReadAllText("/proc/" + process.Id + "/cmdline").Replace('\0', ' ');
            }
            catch (Exception)
            {
                // A process whose command line cannot be read counts as having none, so it matches
                // nothing.
                return "";
            }
        }
    }
}
