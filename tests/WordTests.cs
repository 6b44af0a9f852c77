using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using BriroVan.OfficeCommon.Resources;
using BriroVan.OfficeCommon.Resources.Resources;
using BriroVan.OI.OfficeCommon;
using BriroVan.Web.Interfaces;
using Microsoft.Office.Interop.Word;
using Newtonsoft.Json.Linq;
using OfficeHost.Word;
using Xunit;

namespace BriroVan.Tests
{
    /// <summary>
    /// The Word add-in's jobs, as a user does them in Word (the stand-in host with the add-in loaded)
    /// on documents of the stand-in server.
    /// </summary>
    public class WordTests : IDisposable
    {
        private const int Workpaper = 678;
        private readonly StandInServer _server = new StandInServer();
        private readonly HostedOffice _host;
        private WordHost _word;

        public WordTests()
        {
            // The factory assigns _word when the host creates Word, so _word is set only after the
            // host has run it.
            _host = new HostedOffice(() => _word = new WordHost(), "BriroVan.OI.WordAddIn.dll");
        }

        public void Dispose()
        {
            // The host closes before the server, so the add-in's closing calls still reach a
            // running server.
            _host.Dispose();
            _server.Dispose();
        }

        private static void WaitFor(Func<bool> condition, string what)
        {
            Assert.True(TestPrograms.WaitFor(condition), what);
        }

        /// <summary>
        /// Opens a document of the server in Word, as the browser's link does, and waits until the
        /// add-in has connected it (its buttons are shown).
        /// </summary>
        private Document Open(string text, int workpaper = Workpaper, bool readOnly = false, string linkGuid = null)
        {
            string url = _server.DocumentUrl(12, 34, 5, workpaper, "Plan.docx", linkGuid);
            // The content is stored before Word opens the URL, so the download finds it.
            _server.StoreDocument(url, Encoding.UTF8.GetBytes(text));
            return OpenPath(url, readOnly);
        }

        private Document OpenPath(string path, bool readOnly)
        {
            _host.Run(() => _word.Open(path, readOnly));
            // Which of these buttons shows depends on the server's flags, so either one proves the
            // connection.
            WaitFor(() => _host.IsShown("AddIssueBtn") || _host.IsShown("checkOutBtn"), "The add-in did not connect");
            return _word.Application.ActiveDocument;
        }

        /// <summary>
        /// Adds an issue at the start of the document; returns its link's guid.
        /// </summary>
        private string AddIssueLink(Document document)
        {
            _host.Run(() => document.Range(0, 0).Select());
            _host.Press("AddIssueBtn");
            WaitFor(() => document.InlineShapes.Count == 1, "No link was drawn");
            // The link just added is the last one in the server's list for this workpaper.
            return (string)_server.State()["Links"][Workpaper.ToString()].Last["Bookmark"];
        }

        private JToken CheckedOutBy => _server.State()["CheckedOutBy"][Workpaper.ToString()];

        /// <summary>
        /// Plays the user on the first form of that type that shows, on any thread.
        /// </summary>
        private static Task User<T>(Action<T> act) where T : Form
        {
            // This runs on another task, so the caller can go on to press the button whose handler
            // shows the form.
            return Task.Run(() =>
            {
                T form = null;
                // The form must have a handle before BeginInvoke can post to its thread.
                WaitFor(() => (form = System.Windows.Forms.Application.OpenForms.OfType<T>().FirstOrDefault(f => f.IsHandleCreated)) != null, typeof(T).Name + " did not show");
                form.BeginInvoke(new MethodInvoker(() => act(form)));
            });
        }

        [Theory]
        [InlineData("AddIssueBtn", "Issue")]
        [InlineData("AddNoteBtn", "Coaching Note")]
        public void AddIssueOrNote_PutsTheServersNewLinkAtTheCursor(string button, string caption)
        {
            Document document = Open("Plan text");
            // Offset 4 is just after "Plan", so the picture lands before " text".
            _host.Run(() => document.Range(4, 4).Select());

            _host.Press(button);

            WaitFor(() => document.InlineShapes.Count == 1, "No link was drawn");
            JToken link = _server.State()["Links"][Workpaper.ToString()].Single();
            InlineShape picture = document.InlineShapes[1];
            // Word's Range.Text shows an inline shape as the character U+0001.
            Assert.Equal("Plan\u0001 text", document.Content.Text);
            // The alternative text begins with the label and the bookmark, each followed by "|".
            Assert.StartsWith((string)link["Label"] + "|" + link["Bookmark"] + "|", picture.AlternativeText);
            Assert.Contains((string)link["Bookmark"], picture.Hyperlink.Address);
            Assert.StartsWith(caption, (string)link["Label"]);
        }

        [Fact]
        public void CopyLink_ThenPaste2WayLinkInAnotherWorkpaper_DrawsTheLinkThere()
        {
            Document source = Open("Source");
            _host.Run(() => source.Range(3, 3).Select());
            _host.Press("copyLinkBtn");
            // The test waits for the server's clipboard before opening the target, or the paste
            // could find it empty.
            WaitFor(() => _server.State()["Clipboard"].HasValues, "Nothing was copied");

            Document target = Open("Target", 679);
            _host.Run(() => target.Range(6, 6).Select());
            _host.Press("paste2WayLinkBtn");

            WaitFor(() => target.InlineShapes.Count == 1, "No link was drawn");
            JToken link = _server.State()["Links"]["679"].Single();
            Assert.Equal("Target\u0001", target.Content.Text);
            Assert.Contains((string)link["Bookmark"], target.InlineShapes[1].Hyperlink.Address);
            // Pasting a two-way link draws it only in the target; the source document gains no
            // picture.
            Assert.Equal(0, source.InlineShapes.Count);
        }

        [Fact]
        public void HideLinks_HidesAndShowsThem_DeleteLink_RemovesTheSelectedOneOnceConfirmed()
        {
            Document document = Open("Plan");
            string link = AddIssueLink(document);

            _host.Press("HideLinksBtn");
            // Word reports true as -1 and false as 0.
            Assert.Equal(-1, document.InlineShapes[1].Range.Font.Hidden);
            _host.Press("HideLinksBtn");
            Assert.Equal(0, document.InlineShapes[1].Range.Font.Hidden);

            _host.Run(() => document.InlineShapes[1].Select());
            using (var boxes = MessageBoxes.Answer(DialogResult.Yes))
            {
                _host.Press("DeleteLinkBtn");
                WaitFor(() => document.InlineShapes.Count == 0, "The link is still there");
                // The only box shown is the confirmation for the selected link.
                Assert.Equal(new[] { LocalizedResources.MessageBoxHyperlinkIsSelected }, boxes.Texts);
            }
            Assert.Equal("Plan", document.Content.Text);
            // deletelink carries the link's bookmark as its third argument.
            Assert.Equal(link, (string)_server.Invocations("deletelink").Single()["Args"][2]);
            Assert.Empty(_server.State()["Links"][Workpaper.ToString()]);
        }

        [Fact]
        public void FirstEditOfADocumentNotCheckedOut_AsksToCheckOut_AndChecksOutOnYes()
        {
            // These flags make the check-out and check-in buttons show.
            _server.Control("details", new { CheckInOutBtnsVisible = true, CheckInBtnVisible = true, CheckOutBtnVisible = true });
            Document document = Open("Plan");

            using (var boxes = MessageBoxes.Answer(DialogResult.Yes))
            {
                // The first edit of a document that is not checked out raises the check-out
                // question, which is answered Yes.
                _host.Run(() => _word.Application.Selection.TypeText("My "));
                WaitFor(() => _host.IsShown("checkInBtn"), "Not checked out");
                Assert.Equal(new[] { LocalizedResources.MessageBoxCheckOutDocument }, boxes.Texts);
            }
            Assert.Equal("User 2", (string)CheckedOutBy);
            Assert.False(_host.IsShown("checkOutBtn"));
        }

        [Fact]
        public void CheckIn_SavesChecksInOnTheServersSaveAck_AndClosesOnceTheBrowserHasTheFocus()
        {
            _server.Control("details", new { CheckInOutBtnsVisible = true, CheckInBtnVisible = true, CheckOutBtnVisible = true, ServerSendsSaveAck = true });
            Document document = Open("Plan");
            _host.Press("checkOutBtn");
            WaitFor(() => _host.IsShown("checkInBtn"), "Not checked out");
            _host.Run(() => _word.Application.Selection.TypeText("My "));

            _host.Press("checkInBtn");

            WaitFor(() => _server.State()["CheckIns"].Any(), "Not checked in");
            JToken version = _server.State()["Documents"].Children<JProperty>().Single().Value["Versions"].Last;
            Assert.Contains("\"My Plan\"", File.ReadAllText((string)version["File"]));
            Assert.Null(CheckedOutBy);
            // After check-in the document stays open until the server sends setbrowserfocus.
            Assert.Equal(1, _word.Application.Documents.Count);
            _server.Send(Workpaper, "setbrowserfocus", Workpaper, "Plan.docx");
            WaitFor(() => _word.Application.Documents.Count == 0, "The document did not close");
        }

        [Fact]
        public void CheckInOfAnAgentFile_SavesAndClosesIt_AndAsksForTheComment()
        {
            _server.Control("details", new { CheckInOutBtnsVisible = true, CheckInBtnVisible = true, CheckOutBtnVisible = true });
            FileMetadata metadata = FileMetadataHelper.ParseMetadata(_server.DocumentUrl(12, 34, 5, Workpaper, "Plan.docx"), Path.Combine(_server.DocumentsFolder, "BriroVan.Integration.Agent"));
            Directory.CreateDirectory(Path.GetDirectoryName(metadata.Filepath));
            File.WriteAllText(metadata.Filepath, "Plan");
            metadata.Downloaded = File.GetLastWriteTimeUtc(metadata.Filepath);
            FileMetadataHelper.SaveMetadata(metadata);
            OpenPath(metadata.Filepath, false);
            _host.Press("checkOutBtn");
            WaitFor(() => _host.IsShown("checkInBtn"), "Not checked out");
            _host.Run(() => _word.Application.Selection.TypeText("My "));

            // The user task is started before the press, because the comment form shows during the
            // check-in.
            Task user = User<CheckInCommentForm>(form =>
            {
                form.Controls.OfType<TextBox>().Single().Text = "Ready for review";
                form.AcceptButton.PerformClick();
            });
            _host.Press("checkInBtn");

            // The wait only covers posting the action to the form; the checks below rely on the
            // press having finished.
            user.Wait();
            Assert.Equal(0, _word.Application.Documents.Count);
            Assert.Contains("\"My Plan\"", File.ReadAllText(metadata.Filepath));
            FileMetadata saved = FileMetadataHelper.LoadMetadata(metadata.Filepath + ".json");
            Assert.True(saved.CheckInRequested);
            Assert.Equal("Ready for review", saved.CheckInComment);
        }

        [Fact]
        public void NavigateLink_SelectsTheLink_EvenInReadingView()
        {
            Document document = Open("Plan");
            string link = AddIssueLink(document);
            _host.Run(() =>
            {
                document.Range(4, 4).Select();
                // The selection is moved away and reading view is set, so the navigation must
                // select offsets 0 to 1 and keep the view.
                document.ActiveWindow.View.Type = WdViewType.wdReadingView;
            });

            _server.Send(Workpaper, "navigatelink", Workpaper, link);

            WaitFor(() => document.Application.Selection.Start == 0 && document.Application.Selection.End == 1, "The link was not selected");
            Assert.Equal(WdViewType.wdReadingView, document.ActiveWindow.View.Type);
        }

        [Fact]
        public void Startup_RedrawsChangedLabels_DropsLinksTheServerHasNot_AndJumpsToTheAddressesLink()
        {
            Document document = Open("Plan");
            string link = AddIssueLink(document);
            string picture = Path.Combine(_server.DocumentsFolder, "picture.png");
            File.WriteAllBytes(picture, new byte[] { 1, 2, 3 });
            _host.Run(() =>
            {
                document.InlineShapes[1].AlternativeText = "Old label";
                // This picture's hyperlink points at a fresh guid the server has no link for, so
                // startup must drop it.
                InlineShape orphan = document.InlineShapes.AddPicture(picture, false, true, document.Range(3, 3));
                document.Hyperlinks.Add(orphan, OfficeBaseClass.GetUrlForHyperlink(document.Path + "/" + document.Name, Guid.NewGuid().ToString(), "678", "1-2-678"));
                document.Save();
                _word.Close(false);
            });

            // The address carries the kept link's guid, so startup also jumps to that link.
            document = OpenPath(_server.DocumentUrl(12, 34, 5, Workpaper, "Plan.docx", link), false);

            // Saved turns true only after startup has stored its changes.
            WaitFor(() => document.InlineShapes.Count == 1 && document.Saved, "The orphan link is still there");
            JToken serverLink = _server.State()["Links"][Workpaper.ToString()].Single();
            Assert.StartsWith(serverLink["Label"] + "|" + link + "|", document.InlineShapes[1].AlternativeText);
            Assert.Contains(link, document.InlineShapes[1].Hyperlink.Address);
            // The orphan at offset 3 is gone, and only the kept link remains at the start.
            Assert.Equal("\u0001Plan", document.Content.Text);
            WaitFor(() => document.Application.Selection.End == 1, "The address's link was not selected");
        }

        [Fact]
        public void RemoveNonEditable_LiftsTheProtectionOfMakeNonEditable()
        {
            Document document = Open("Plan");
            // The add-in object is read on the host's thread, as are the calls on it below.
            BriroVan.OI.WordAddIn.WordClass word = _host.Run(() => WordAddIn1.Globals.ThisAddIn.ActiveWordClass);

            _host.Run(() => word.MakeNonEditable());
            Assert.Equal(WdProtectionType.wdAllowOnlyReading, document.ProtectionType);
            _host.Run(() => word.RemoveNonEditable());
            Assert.Equal(WdProtectionType.wdNoProtection, document.ProtectionType);
        }

        [Fact]
        public void ReadOnlyDocument_ShowsTheReadOnlyPane_AndClosingCleansUp()
        {
            Open("Plan", readOnly: true);

            var pane = (ReadOnlyTaskPaneWinForm)_host.Run(() => _host.Window.ShownTaskPanes.Single().Control);
            Assert.Contains("Plan.docx", _host.Run(() => pane.Controls.OfType<Label>().Single().Text));

            _host.Run(() => _word.Close(true));

            // Closing the read-only document also removes its task pane.
            Assert.Empty(_host.Run(() => _host.Window.TaskPanes.Panes));
            WaitFor(() => _server.Invocations("documentclosed").Any(), "The server was not told");
        }
    }
}
