using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using Newtonsoft.Json.Linq;
using OfficeHost.Word;
using Xunit;

namespace BriroVan.Tests
{
    /// <summary>
    /// The Word add-in's jobs, as a user does them in Word (the stand-in host with the add-in loaded)
    /// on a document of the stand-in server.
    /// </summary>
    public class WordTests : IDisposable
    {
        private const int Workpaper = 678;
        private readonly StandInServer _server = new StandInServer();
        private WordHost _word;
        private HostedOffice _host;

        public void Dispose()
        {
            _host?.Dispose();
            _server.Dispose();
        }

        /// <summary>
        /// Opens a document of the server in Word, as the browser's link does, and waits until the
        /// add-in has connected it (its buttons are shown).
        /// </summary>
        private Document Open(string text, bool readOnly = false, string linkGuid = null)
        {
            string url = _server.DocumentUrl(12, 34, 5, Workpaper, "Plan.docx", linkGuid);
            _server.StoreDocument(url, Encoding.UTF8.GetBytes(text));
            _host = new HostedOffice(() => _word = new WordHost(), "BriroVan.OI.WordAddIn.dll");
            _host.Run(() => _word.Open(url, readOnly));
            Assert.True(TestPrograms.WaitFor(() => _host.IsShown("AddIssueBtn")), "The add-in did not connect");
            return _word.Application.ActiveDocument;
        }

        [Theory]
        [InlineData("AddIssueBtn", "Issue")]
        [InlineData("AddNoteBtn", "Coaching Note")]
        public void AddIssueOrNote_PutsTheServersNewLinkAtTheCursor(string button, string caption)
        {
            Document document = Open("Plan text");
            _host.Run(() => document.Range(4, 4).Select());

            _host.Press(button);

            Assert.True(TestPrograms.WaitFor(() => document.InlineShapes.Count == 1), "No link was drawn");
            JToken link = _server.State()["Links"][Workpaper.ToString()].Single();
            InlineShape picture = document.InlineShapes[1];
            Assert.Equal("Plan\u0001 text", document.Content.Text);
            Assert.StartsWith((string)link["Label"] + "|" + link["Bookmark"] + "|", picture.AlternativeText);
            Assert.Contains((string)link["Bookmark"], picture.Hyperlink.Address);
            Assert.StartsWith(caption, (string)link["Label"]);
        }
    }
}
