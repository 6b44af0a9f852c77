using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using BriroVan.ServerCommunication;
using BriroVan.Web.Interfaces;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BriroVan.Tests
{
    /// <summary>
    /// The server messaging (011) as an add-in uses it: BriroVanIntegration's public calls and
    /// events, against the stand-in server.
    /// </summary>
    public class ServerMessagingTests : IDisposable
    {
        private const int Workpaper = 678;
        private readonly StandInServer _server = new StandInServer();
        private readonly BriroVanIntegration _integration = new BriroVanIntegration();
        private readonly BlockingCollection<string> _events = new BlockingCollection<string>();

        public ServerMessagingTests()
        {
            _integration.CreateLinkEvent += link => Seen("CreateLink " + link.TemporaryBookmarkId + " " + link.Bookmark + " " + link.Label);
        }

        public void Dispose()
        {
            _integration.Shutdown();
            TestPrograms.WaitFor(() => _server.State()["Requests"].Any(r => ((string)r["Path"]).EndsWith("/abort")), 5000);
            _server.Dispose();
        }

        private bool Seen(string e)
        {
            _events.Add(e);
            return true;
        }

        private string Next()
        {
            Assert.True(_events.TryTake(out string e, 15000), "no event");
            return e;
        }

        /// <summary>Opens a document of the workpaper as an add-in does, and waits for InitializeComplete.</summary>
        private string Open(BriroVanIntegration integration, string url)
        {
            var complete = new ManualResetEventSlim();
            integration.InitializeComplete += () => { complete.Set(); return true; };
            integration.Initialize(url, null);
            Assert.True(complete.Wait(30000), "InitializeComplete");
            return url;
        }

        [Fact]
        public void Initialize_TakesTheServersFlagsTerminologyAndLinks()
        {
            _server.Control("details", new { IssueCaption = "Finding", CoachingNoteCaption = "Review note", ServerSendsSaveAck = true, AddIssueBtnEnabled = false });
            Open(_integration, _server.DocumentUrl(12, 34, 5, Workpaper, "Plan.docx"));

            Assert.True(_integration.IsInitialized);
            Assert.Equal("678", _integration.WorkpaperId);
            Assert.Equal(_server.Host, _integration.Host);
            Assert.Equal("Finding", _integration.Messaging.TerminologyIssue);
            Assert.Equal("Review note", _integration.Messaging.TerminologyNote);
            Assert.True(_integration.Messaging.ServerSendsSaveAck);
            Assert.False(_integration.Messaging.AddIssueBtnEnabled);
            Assert.Equal("1-2-678", _integration.Messaging.GroupId);
            JToken initialize = Assert.Single(_server.Invocations("documentinitialize"));
            Assert.Equal(new JArray("1-2-678", "1-2-0"), initialize["Args"][3]);
        }
    }
}
