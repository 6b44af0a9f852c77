/*
 * Tests that drive the Excel add-in end to end. Each test opens a workbook through ExcelSession,
 * presses ribbon buttons and edits cells, then checks the results in two places: the workbook
 * (defined names, link pictures, the saved flag) and the server's recorded invocations and State()
 * JSON. All workbook access goes through Do, which runs on the host's UI thread. Work the add-in
 * does asynchronously is awaited with TestPrograms.WaitFor. Message boxes are answered in advance
 * by MessageBoxes.Answer scopes, whose Texts record what was shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BriroVan.Models;
using BriroVan.OfficeCommon.Resources;
using BriroVan.OfficeCommon.Resources.Resources;
using BriroVan.OI.OfficeCommon;
using Microsoft.Office.Core;
using BriroVan.Web.Interfaces;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OfficeHost;
using OfficeHost.Excel;
using Xunit;

namespace BriroVan.Tests
{
    /// <summary>
    /// The Excel add-in's jobs, in the stand-in Excel (stubs/OfficeHost) against the
    /// stand-in server: the ribbon pressed as a user does, the server playing the browser.
    /// </summary>
    public class ExcelAddInTests : IDisposable
    {
        /// <summary>
        /// Workpaper id placed in the document URL. The server's Links and CheckedOutBy state are
        /// keyed by its string form, hence the repeated Workpaper.ToString().
        /// </summary>
        private const int Workpaper = 678;
        /// <summary>
        /// xUnit makes a new class instance per test, so each test gets its own server with empty
        /// state, disposed in Dispose.
        /// </summary>
        private readonly StandInServer _server = new StandInServer();
        private readonly string _document;

        public ExcelAddInTests()
        {
            // "Plan 1.xlsx" is the name the read-only pane and the save-refusal message are
            // expected to format in. The 12 and 34 match the AssessmentId and ProjectId later put
            // on the server's clipboard.
            _document = _server.DocumentUrl(12, 34, 5, Workpaper, "Plan 1.xlsx");
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        [Fact]
        public void AddIssueAndAddNote_NameTheActiveCell_AndTheServersNewLinkIsDrawnThere()
        {
            using (var excel = new ExcelSession(_document))
            {
                excel.Do(() => excel.Host.SelectCell("B2"));
                excel.Press("AddIssueBtn");
                Assert.True(TestPrograms.WaitFor(() => excel.Links().Count == 1));
                excel.Do(() => excel.Host.SelectCell("D5"));
                excel.Press("AddNoteBtn");
                Assert.True(TestPrograms.WaitFor(() => excel.Links().Count == 2));

                // The third argument of each addissue then addnote call carries the temporary
                // bookmark id. The order matters: issue first pairs with B2, note with D5 in the
                // asserts below.
                JToken[] sent = _server.Invocations("addissue").Concat(_server.Invocations("addnote")).Select(i => i["Args"][2]["TemporaryBookmarkId"]).ToArray();
                JArray links = (JArray)_server.State()["Links"][Workpaper.ToString()];
                Assert.Equal(new[] { (int)TmObjectType.Issue, (int)TmObjectType.CoachingNote }, links.Select(l => (int)l["TargetObjectType"]));
                // Once confirmed, a bookmark id becomes a workbook name "TMB"+id. It is read
                // inside Do because workbook objects belong to the UI thread.
                Assert.Equal(new[] { "B2", "D5" }, excel.Do(() => sent.Select(id => NamedCell(excel.Workbook, "TMB" + id)).ToArray()));
                Assert.Equal(new[] { "B2", "D5" }, excel.Links().Select(l => l.Cell));
                // Drawn pictures and server links are paired in order. Each picture's hyperlink
                // carries the bookmark as a path segment, and its alt text starts with
                // "Label|Bookmark|".
                Assert.All(excel.Links().Zip(links, (drawn, link) => new { drawn, link }), l =>
                {
                    Assert.Contains("/" + l.link["Bookmark"] + "/", l.drawn.Address);
                    Assert.StartsWith(l.link["Label"] + "|" + l.link["Bookmark"] + "|", l.drawn.AlternativeText);
                });
            }
        }

        [Fact]
        public void CopyLink_PutsTheNamedCellOnTheServersClipboard_AndPasteDrawsTheCopiedObjectsLink()
        {
            using (var excel = new ExcelSession(_document))
            {
                excel.Do(() => excel.Host.SelectCell("C3"));
                excel.Press("copyLinkBtn");
                // The server clipboard has no values until the add-in's copy reaches it.
                Assert.True(TestPrograms.WaitFor(() => _server.State()["Clipboard"].HasValues));
                JToken copied = _server.State()["Clipboard"];
                Assert.Equal(Workpaper, (int)copied["ObjectId"]);
                // Until the server confirms, the copied cell is named with the "TMP" prefix. After
                // OnUpdatedBookmarkInDocument returns true, the same id is named with "TMB".
                Assert.Equal("C3", excel.Do(() => NamedCell(excel.Workbook, "TMP" + copied["TemporaryBookmarkId"])));
                // The server's update of the copied link's bookmark confirms the named cell.
                Assert.True(excel.Do(() => BriroVan.OI.ExcelAddIn.Globals.ThisAddIn.ActiveExcelClass.OnUpdatedBookmarkInDocument((string)copied["TemporaryBookmarkId"])));
                Assert.Equal("C3", excel.Do(() => NamedCell(excel.Workbook, "TMB" + copied["TemporaryBookmarkId"])));

                // The browser copies a risk, which the paste links to the selected cell.
                _server.Control("clipboard", new { AssessmentId = 12, ProjectId = 34, ObjectId = 77, ObjectType = (int)TmObjectType.NGRisk });
                excel.Do(() => excel.Host.SelectCell("E7"));
                excel.Press("paste2WayLinkBtn");
                Assert.True(TestPrograms.WaitFor(() => excel.Links().Count == 1));
                JToken link = _server.State()["Links"][Workpaper.ToString()].Single();
                Assert.Equal(77, (int)link["TargetId"]);
                Assert.Equal("E7", excel.Links()[0].Cell);
                // Only the prefix is fixed: scheme, server port, workpaper and the link's
                // bookmark. Whatever follows the bookmark is not checked.
                Assert.StartsWith("brirovanlink://http/127.0.0.1:" + _server.Port + "/app/" + Workpaper + "/1-2-" + Workpaper + "/" + link["Bookmark"] + "/", excel.Links()[0].Address);
            }
        }

        [Fact]
        public void DeleteLink_AsksFirst_AndOnYesTheServerDeletesTheLinkAndItsPictureGoes()
        {
            using (var excel = new ExcelSession(_document))
            {
                // No cell is selected first, so the issue goes on whichever cell is active on
                // opening.
                excel.Press("AddIssueBtn");
                Assert.True(TestPrograms.WaitFor(() => excel.Links().Count == 1));
                // Selecting the link picture is what makes DeleteLinkBtn ask about a selected
                // hyperlink.
                excel.Do(() => excel.Workbook.ActiveWorksheet.Shapes.Item(1).Select());

                using (var boxes = MessageBoxes.Answer(DialogResult.No))
                {
                    excel.Press("DeleteLinkBtn");
                    Assert.Equal(new[] { LocalizedResources.MessageBoxHyperlinkIsSelected }, boxes.Texts);
                }
                // Answering No leaves the server untouched: the prompt's text was the only effect.
                Assert.Empty(_server.Invocations("deletelink"));
                using (MessageBoxes.Answer(DialogResult.Yes))
                {
                    excel.Press("DeleteLinkBtn");
                }
                Assert.True(TestPrograms.WaitFor(() => excel.Links().Count == 0));
                Assert.Empty(_server.State()["Links"][Workpaper.ToString()]);
            }
        }

        [Fact]
        public void HideLinks_HidesAndShowsTheLinkPictures_AndClosingShowsThemAgainAndLeavesTheServer()
        {
            using (var excel = new ExcelSession(_document))
            {
                excel.Press("AddIssueBtn");
                Assert.True(TestPrograms.WaitFor(() => excel.Links().Count == 1));
                // Each press toggles visibility. The third press leaves the picture hidden, so the
                // close below has something to show again.
                excel.Press("HideLinksBtn");
                Assert.False(excel.Links()[0].Visible);
                excel.Press("HideLinksBtn");
                Assert.True(excel.Links()[0].Visible);
                excel.Press("HideLinksBtn");
                // The shape is kept before closing because Workbook reads the active workbook,
                // which is gone afterwards.
                Shape picture = excel.Do(() => excel.Workbook.ActiveWorksheet.Shapes.Item(1));

                excel.Do(() => excel.Host.Close(false));
                Assert.Equal(MsoTriState.msoTrue, picture.Visible);
                Assert.True(TestPrograms.WaitFor(() => _server.Invocations("documentclosed").Count > 0));
                // After the close the add-in has also told the server and hidden its ribbon tab.
                Assert.False(excel.Do(() => excel.Window.Ribbon.IsShown("TabBriroVan")));
            }
        }

        [Fact]
        public void AReadOnlyWorkbook_ShowsTheReadOnlyTaskPane_TillItCloses()
        {
            using (var excel = new ExcelSession(_document, readOnly: true))
            {
                // The read-only pane appears asynchronously after opening, so its count is awaited
                // rather than read at once.
                Assert.True(TestPrograms.WaitFor(() => excel.Do(() => excel.Window.ShownTaskPanes.Count == 1)));
                Assert.Equal(string.Format(LocalizedResources.MessageReadOnlyTaskPane, "Plan 1.xlsx"), excel.Do(() => excel.Window.ShownTaskPanes[0].Control.Controls[0].Text));

                excel.Do(() => excel.Host.Close(false));
                // Closing removes the pane from the window's collection, not merely hides it.
                Assert.Empty(excel.Do(() => excel.Window.TaskPanes.Panes));
            }
        }

        [Fact]
        public void WithCheckInAndOut_TheFirstEditAsksToCheckOut_AndYesChecksOut()
        {
            // Details are set before the session opens, so the add-in sees check-in/out enabled
            // when it connects.
            _server.Control("details", new { CheckInOutBtnsVisible = true });
            using (var excel = new ExcelSession(_document))
            using (var boxes = MessageBoxes.Answer(DialogResult.Yes))
            {
                Assert.True(excel.Shown("checkOutBtn"));
                // The edit is made while the cursor rests over a link on B2: it stays unsaved, and
                // is asked about once the cursor has left the link.
                excel.Do(() =>
                {
                    Worksheet sheet = excel.Workbook.ActiveWorksheet;
                    // The hyperlink address is built by the add-in's own URL helper with a fresh
                    // guid, so the add-in treats B2 as holding a link.
                    sheet.Hyperlinks.Add(sheet.Cell("B2"), OfficeBaseClass.GetUrlForHyperlink(excel.Workbook.Path + "\\" + excel.Workbook.Name, Guid.NewGuid().ToString(), Workpaper.ToString(), "1-2-" + Workpaper));
                    // Marking the workbook saved makes the typed edit below its only unsaved
                    // change.
                    excel.Workbook.Saved = true;
                    DataGridView grid = excel.Host.View.Controls.OfType<DataGridView>().Single();
                    System.Drawing.Rectangle cell = grid.GetCellDisplayRectangle(1, 1, false);
                    // The cursor goes to the centre of grid cell (1,1), the B2 cell per the
                    // comment above, so it rests over the link while the edit is typed.
                    Cursor.Position = grid.PointToScreen(new System.Drawing.Point(cell.X + cell.Width / 2, cell.Y + cell.Height / 2));
                    excel.Host.Type("A1", "edited");
                });
                // A fixed wait gives the add-in time to react if it were going to. Neither a save
                // nor a prompt may happen while the cursor is over the link.
                Thread.Sleep(1000);
                Assert.False(excel.Do(() => excel.Workbook.Saved));
                Assert.Empty(boxes.Texts);
                // Moving the cursor to the screen origin leaves the link, which lets the held-back
                // prompt appear; the Yes answer then checks out.
                excel.Do(() => Cursor.Position = System.Drawing.Point.Empty);

                Assert.True(TestPrograms.WaitFor(() => excel.Shown("checkInBtn")));
                Assert.Equal(new[] { LocalizedResources.MessageBoxCheckOutDocument }, boxes.Texts);
                Assert.Equal("User 2", (string)_server.State()["CheckedOutBy"][Workpaper.ToString()]);
            }
        }

        [Fact]
        public void NotCheckedOut_ASaveIsRefused_AndCheckOutThenCheckInSavesTheChangesAndChecksIn()
        {
            _server.Control("details", new { CheckInOutBtnsVisible = true });
            using (var excel = new ExcelSession(_document))
            {
                using (var boxes = MessageBoxes.Answer(DialogResult.OK))
                {
                    // Saving while not checked out shows a refusal naming the file. The Documents
                    // state stays empty, so nothing was uploaded.
                    excel.Do(() => excel.Host.Save());
                    Assert.Equal(new[] { string.Format(LocalizedResources.WorkpaperCheckoutBeforeSave, "Plan 1.xlsx") }, boxes.Texts);
                }
                Assert.Empty(_server.State()["Documents"]);
                // Add Issue whose check-out prompt is answered No is not done by the later check-out.
                using (var boxes = MessageBoxes.Answer(DialogResult.No))
                {
                    excel.Press("AddIssueBtn");
                    // The No answer drops this Add Issue. The later assert on addissue shows the
                    // check-out does not replay it.
                    Assert.Equal(new[] { LocalizedResources.MessageBoxCheckOutDocument }, boxes.Texts);
                }

                excel.Press("checkOutBtn");
                Assert.True(TestPrograms.WaitFor(() => excel.Shown("checkInBtn")));
                excel.Do(() => excel.Host.Type("A1", "edited"));
                excel.Press("checkInBtn");

                Assert.True(TestPrograms.WaitFor(() => _server.State()["CheckIns"].Any()));
                Assert.Empty(_server.Invocations("addissue"));
                // Exactly one stored document with exactly one version must exist. Its file holds
                // the typed text as a JSON string, and its time must precede the check-in, so the
                // save came first.
                JToken saved = _server.State()["Documents"].Children<JProperty>().Single().Value["Versions"].Single();
                Assert.Contains("\"edited\"", File.ReadAllText((string)saved["File"]));
                Assert.True((DateTime)saved["Time"] < (DateTime)_server.State()["CheckIns"][0]["Time"]);
            }
        }

        [Fact]
        public void WithSaveAcknowledgements_CheckInWaitsForTheServerToAcknowledgeASave()
        {
            // With save acknowledgements on, check-in waits for the server to acknowledge a save.
            // The check-out is done on the server beforehand, so checkInBtn is available at once.
            _server.Control("details", new { CheckInOutBtnsVisible = true, ServerSendsSaveAck = true });
            _server.Control("checkout", new { workpaperId = Workpaper, user = "User 2" });
            using (var excel = new ExcelSession(_document))
            {
                excel.Do(() => excel.Host.Type("A1", "edited"));
                // The next upload gets 503, so the save started by check-in gets no
                // acknowledgement. Two seconds later check-in still has not been sent.
                _server.NextPutStatus(503);
                excel.Press("checkInBtn");
                Thread.Sleep(2000);
                Assert.Empty(_server.Invocations("checkindocument"));

                // A later manual save that the server accepts releases the waiting check-in, which
                // then arrives exactly once.
                excel.Do(() => excel.Host.Save());
                Assert.True(TestPrograms.WaitFor(() => _server.Invocations("checkindocument").Count == 1));
            }
        }

        [Fact]
        public void CheckInOfAnAgentFile_SavesAndCloses_ThenTheCommentGoesIntoItsMetadata()
        {
            _server.Control("details", new { CheckInOutBtnsVisible = true });
            _server.Control("checkout", new { workpaperId = Workpaper, user = "User 2" });
            string folder = TestPrograms.NewFolder();
            // Metadata for the document is written under the folder, and an empty workbook file is
            // created at its Filepath. The session opens that local file instead of the URL; the
            // metadata itself is read back from Filepath plus ".json".
            FileMetadata metadata = FileMetadataHelper.ParseMetadata(_document, Path.Combine(folder, "BriroVan.Integration.Agent"));
            FileMetadataHelper.SaveMetadata(metadata);
            File.WriteAllText(metadata.Filepath, "");
            // The temporary folder is removed even when an assert fails.
            try
            {
                using (var excel = new ExcelSession(metadata.Filepath))
                {
                    excel.Do(() => excel.Host.Type("A1", "edited"));
                    // The press is posted with BeginInvoke rather than Press: it opens the modal
                    // CheckInCommentForm, and Press would block until that form closed.
                    excel.Window.BeginInvoke(new MethodInvoker(() => excel.Window.Ribbon.Press("checkInBtn")));
                    CheckInCommentForm form = null;
                    Assert.True(TestPrograms.WaitFor(() => (form = System.Windows.Forms.Application.OpenForms.OfType<CheckInCommentForm>().FirstOrDefault()) != null));
                    // By the time the comment form shows, the workbook has already been saved and
                    // closed.
                    Assert.Null(excel.Workbook);
                    Assert.Contains("\"edited\"", File.ReadAllText(metadata.Filepath));
                    // The form's controls are set and its accept button clicked on the form's own
                    // thread.
                    form.Invoke(new MethodInvoker(() =>
                    {
                        form.Controls.OfType<TextBox>().Single().Text = "Totals checked";
                        ((Button)form.AcceptButton).PerformClick();
                    }));
                    // Accepting the form writes the request and the comment into the metadata
                    // file, which may happen after the click returns.
                    Assert.True(TestPrograms.WaitFor(() => FileMetadataHelper.LoadMetadata(metadata.Filepath + ".json").CheckInRequested));
                    Assert.Equal("Totals checked", FileMetadataHelper.LoadMetadata(metadata.Filepath + ".json").CheckInComment);
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void NavigateLink_FromTheServer_SelectsTheLinksCell()
        {
            using (var excel = new ExcelSession(_document))
            {
                excel.Do(() => excel.Host.SelectCell("B2"));
                excel.Press("AddIssueBtn");
                Assert.True(TestPrograms.WaitFor(() => excel.Links().Count == 1));
                // Selection moves away first, so reaching B2 afterwards can only come from the
                // server's navigatelink.
                excel.Do(() => excel.Host.SelectCell("F9"));

                _server.Send(Workpaper, "navigatelink", Workpaper, (string)_server.State()["Links"][Workpaper.ToString()][0]["Bookmark"]);
                Assert.True(TestPrograms.WaitFor(() => excel.Do(() => excel.Host.ActiveCellAddress) == "B2"));
            }
        }

        [Fact]
        public void AtStartup_ChangedLinksAreRedrawn_AndLinksTheServerNoLongerHasAreRemoved()
        {
            using (var excel = new ExcelSession(_document))
            {
                excel.Press("AddIssueBtn");
                Assert.True(TestPrograms.WaitFor(() => excel.Links().Count == 1));
                // Saving uploads the workbook. The session's Dispose then closes it, dropping
                // nothing, since it is saved.
                excel.Do(() => excel.Host.Save());
            }
            // The stored workbook has an old label on the server's link, and a link it no longer has.
            string file = (string)_server.State()["Documents"].Children<JProperty>().Single().Value["File"];
            var workbook = JsonConvert.DeserializeObject<WorkbookFile.WorkbookData>(File.ReadAllText(file));
            WorkbookFile.SheetData sheet = workbook.Sheets[0];
            // The stored workbook is JSON. Its first hyperlink is the server's link, attached to
            // the first picture.
            string serverLink = sheet.Hyperlinks[0].Address;
            sheet.Pictures[0].AlternativeText = "Old label";
            // A second picture copies the first one's image, and the hyperlink added next attaches
            // to it by name.
            sheet.Pictures.Add(new WorkbookFile.PictureData { Name = "Picture 9", Top = 45, Width = 16, Height = 16, Image = sheet.Pictures[0].Image });
            // Swapping the address's link guid for a fresh one makes a link the server has no
            // record of.
            sheet.Hyperlinks.Add(new WorkbookFile.HyperlinkData { Picture = "Picture 9", Address = serverLink.Replace(ExcelSession.LinkGuid(serverLink), Guid.NewGuid().ToString()) });
            _server.StoreDocument(_document, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(workbook)));

            using (var excel = new ExcelSession(_document))
            {
                JToken link = _server.State()["Links"][Workpaper.ToString()].Single();
                // On opening, the add-in must drop the unknown link and redraw the kept one's
                // label. Both are awaited together.
                Assert.True(TestPrograms.WaitFor(() => excel.Links().Count == 1 && excel.Links()[0].AlternativeText != "Old label"));
                Assert.Equal(serverLink, excel.Links()[0].Address);
                Assert.StartsWith(link["Label"] + "|" + link["Bookmark"] + "|", excel.Links()[0].AlternativeText);
                // The startup repair leaves the workbook marked saved.
                Assert.True(excel.Do(() => excel.Workbook.Saved));
            }
        }

        /// <summary>
        /// Gives the address of the range a defined name refers to, or null when no name matches.
        /// SingleOrDefault throws if two names match. Callers run it inside Do.
        /// </summary>
        private static string NamedCell(Workbook workbook, string name)
        {
            return workbook.Names.List.Items.SingleOrDefault(n => n.Name == name)?.RefersToRange.Address;
        }

        /// <summary>
        /// Excel, as the stand-in host runs it with the Excel add-in, with one workbook open and
        /// connected to the server.
        /// </summary>
        private sealed class ExcelSession : IDisposable
        {
            private readonly HostedOffice _office;
            private DateTime _lastPress;

            public ExcelSession(string document, bool readOnly = false)
            {
                // HostedOffice calls the factory on the UI thread, so Host is assigned there
                // before the window is built.
                _office = new HostedOffice(() => Host = new ExcelHost(), "BriroVan.OI.ExcelAddIn.dll");
                Do(() => Host.Open(document, readOnly));
                // AddIssueBtn only shows once the add-in has connected to the server, so it serves
                // as the readiness signal.
                Assert.True(TestPrograms.WaitFor(() => Shown("AddIssueBtn")), "the add-in did not connect");
            }

            public HostWindow Window => _office.Window;
            public ExcelHost Host { get; private set; }
            /// <summary>
            /// Read afresh on each use, so after the workbook closes it reflects the host having no
            /// active workbook.
            /// </summary>
            public Workbook Workbook => Host.Application.ActiveWorkbook;

            public T Do<T>(Func<T> action)
            {
                // HostedOffice.Run executes on the UI thread and rethrows an exception from the
                // action as itself, not wrapped.
                return _office.Run(action);
            }

            public void Do(Action action)
            {
                _office.Run(action);
            }

            /// <summary>
            /// Presses a ribbon button as a user does: a second press of the same button comes
            /// after the add-in's half second that drops a double click.
            /// </summary>
            public void Press(string id)
            {
                // Ensures 600 ms since the previous press. Pressed 200 ms ago gives a 400 ms
                // sleep; on the first press _lastPress is default(DateTime), so the difference is
                // huge and Math.Max yields 0.
                Thread.Sleep((int)Math.Max(0, 600 - (DateTime.Now - _lastPress).TotalMilliseconds));
                _office.Press(id);
                _lastPress = DateTime.Now;
            }

            public bool Shown(string id)
            {
                return _office.IsShown(id);
            }

            /// <summary>
            /// The link guid of a brirovanlink address.
            /// </summary>
            public static string LinkGuid(string address)
            {
                // For ".../bookmark/guid/" the trailing slash is trimmed and the last segment,
                // "guid", is returned.
                return address.TrimEnd('/').Split('/').Last();
            }

            /// <summary>
            /// The link pictures of the active sheet: their hyperlink's address, alt text, visibility
            /// and the cell under them.
            /// </summary>
            public List<(string Address, string AlternativeText, string Cell, bool Visible)> Links()
            {
                // A shape without a hyperlink yields a null Address. Visible compares against
                // msoTrue, so any other tri-state counts as hidden.
                return Do(() => Host.Application.ActiveWorkbook.ActiveWorksheet.Shapes.List.Items
                    .Select(s => (s.Hyperlink?.Address, s.AlternativeText, s.TopLeftCell.Address, s.Visible == MsoTriState.msoTrue)).ToList());
            }

            public void Dispose()
            {
                // HostedOffice.Dispose closes the window, answering No to any message box, so
                // unsaved edits are dropped.
                _office.Dispose();
            }
        }
    }
}
