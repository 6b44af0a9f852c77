/*
 * Calls the broker's Module1 entry points directly on a wrapper held in unmanaged memory. Most
 * tests first run Init, which fills the native struct, constructs it and waits until the managed
 * integration has connected to the StandInServer. The tests then call forwarders and check the
 * results against the server through Control, State, Invocations and Send, freeing each unmanaged
 * string a forwarder returns. Reflection reads private fields of BriroVanIntegrationManagedWrapper
 * to see the integration and to shorten the heartbeat timer. Each path that releases the wrapper
 * sets _wrapper back to null, and Dispose runs Shutdown only while one is still held.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using BriroVan.OfficeCommon.Resources.Resources;
using BriroVan.ServerCommunication;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BriroVan.Tests
{
    /// <summary>
    /// The Acrobat broker's jobs as its services run them once a pipe message is decoded: Module1's
    /// forwarders on a native wrapper made as the Init service makes it, through the managed
    /// wrapper, against the stand-in server. The pipe and the decoding are Windows-only (32-bit).
    /// </summary>
    public unsafe class AcrobatBrokerTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own server, which Dispose disposes after any pending shutdown of the
        /// wrapper.
        /// </summary>
        private readonly StandInServer _server = new StandInServer();
        /// <summary>
        /// A new link id for each test, put as the folder just before Plan.pdf in DocumentPath; the
        /// Init test expects GetLinkToScrollTo to return it.
        /// </summary>
        private readonly string _linkGuid = Guid.NewGuid().ToString();
        /// <summary>
        /// Null until Init allocates it, and null again once Shutdown or the destroy test has
        /// released it.
        /// </summary>
        private BriroVanIntegrationWrapper* _wrapper;
        /// <summary>
        /// Unmanaged UTF-16 copy of the language name given at construction; it is freed together
        /// with the wrapper.
        /// </summary>
        private IntPtr _lang;

        /// <summary>
        /// Shuts down only a wrapper that is still held, so tests that never call Init, or that
        /// release the wrapper themselves, are not released twice.
        /// </summary>
        public void Dispose()
        {
            if (_wrapper != null)
            {
                Shutdown();
            }
            _server.Dispose();
        }

        /// <summary>
        /// The document as Acrobat names it when it opens it from the server's webdav folder.
        /// </summary>
        private string DocumentPath => @"\\127.0.0.1@" + _server.Port + @"\app\webdav\12\34\5\678\" + Guid.NewGuid() + @"\" + _linkGuid + @"\Plan.pdf";

        /// <summary>
        /// As the Init service: a zeroed wrapper, the path copied in, then constructed (with its gcroot);
        /// waits until the connection is made.
        /// </summary>
        private void Init()
        {
            // The native code needs a fixed address, and AllocHGlobal does not clear the memory it
            // returns, so the loop below zeroes it.
            _wrapper = (BriroVanIntegrationWrapper*)Marshal.AllocHGlobal(sizeof(BriroVanIntegrationWrapper));
            // Zeroing byte by byte starts every field at zero and leaves zeros after the copied
            // path, which end it when strPath is later read as a string.
            for (int index = 0; index < sizeof(BriroVanIntegrationWrapper); index++)
            {
                ((byte*)_wrapper)[index] = 0;
            }
            string path = DocumentPath;
            // Copies the path into the wrapper's inline buffer one character at a time; the zeros
            // already in place terminate it.
            for (int index = 0; index < path.Length; index++)
            {
                _wrapper->strPath[index] = path[index];
            }
            // Freed only after the wrapper is released, in Shutdown or in the destroy test.
            _lang = Marshal.StringToHGlobalUni("en-US");
            Module1.ConstructIntegrationWrapper(_wrapper, (ushort*)_lang);
            // The field is not public, so it is read through reflection.
            FieldInfo integration = typeof(BriroVanIntegrationManagedWrapper).GetField("TmServerIntegration", BindingFlags.NonPublic | BindingFlags.Instance);
            // The wrapper's address is read as its gcroot to reach the managed wrapper; the test
            // fails if IsInitialized is still false after 30 seconds.
            Assert.True(TestPrograms.WaitFor(() => ((BriroVanIntegration)integration.GetValue(Module1.GetManagedWrapper((msclr.auto_gcroot*)_wrapper))).IsInitialized, 30000), "initialized");
        }

        /// <summary>As the Shutdown service: shuts the integration down and releases the wrapper.</summary>
        private void Shutdown()
        {
            // The order matters: the integration is shut down while the wrapper exists, then the
            // wrapper is destroyed, and only after that is its memory freed.
            Module1.ShutdownIntegration(_wrapper);
            Module1.DestroyIntegrationWrapper(_wrapper);
            Marshal.FreeHGlobal((IntPtr)_wrapper);
            Marshal.FreeHGlobal(_lang);
            // Marks the wrapper as released so that Dispose does not run Shutdown a second time.
            _wrapper = null;
        }

        /// <summary>A string the wrapper copied for native code, which then releases it.</summary>
        private static string Take(ushort* text)
        {
            // Reads up to the first zero character. The pointer must be one that FreeHGlobal can
            // release.
            string taken = new string((char*)text);
            Marshal.FreeHGlobal((IntPtr)text);
            return taken;
        }

        /// <summary>
        /// True once the server has recorded at least count calls of the method, waiting up to ten
        /// seconds; the heartbeat tests pass 2 to see the timer fire more than once.
        /// </summary>
        private bool ServerSaw(string method, int count = 1) => TestPrograms.WaitFor(() => _server.Invocations(method).Count >= count, 10000);

        [Fact]
        public void Init_ConnectsForTheDocument_AndTheButtonsShowTheServersDetails()
        {
            // Set before Init so that the connection Init makes receives these details.
            _server.Control("details", new { IssueCaption = "Finding", CoachingNoteCaption = "Review note", AddIssueBtnEnabled = false, AddIssueBtnVisible = true, AddNoteBtnVisible = false, HyperlinkBtnsVisible = true, CheckInOutBtnsVisible = true, ServerSendsSaveAck = true });
            Init();

            Assert.True(ServerSaw("documentinitialize"));
            Assert.Equal("Finding", Take(Module1.GetTerminologyForIssueBtn(_wrapper)));
            Assert.Equal("Review note", Take(Module1.GetTerminologyForNoteBtn(_wrapper)));
            // The four flags in the order they are set above: AddIssueBtnEnabled false,
            // AddIssueBtnVisible true, AddNoteBtnVisible false, HyperlinkBtnsVisible true.
            Assert.Equal(new[] { false, true, false, true }, new[] { Module1.GetIssueBtnEnabled(_wrapper), Module1.GetIssueBtnVisible(_wrapper), Module1.GetNoteBtnVisible(_wrapper), Module1.GetHyperlinksBtnsVisible(_wrapper) });
            // CheckInOutBtnsVisible and ServerSendsSaveAck come from the details set above; the
            // check-in and check-out flags are not set there, and the test expects false and true
            // for them.
            Assert.Equal(new[] { true, false, true, true }, new[] { Module1.GetCheckInOutBtnsVisible(_wrapper), Module1.GetCheckInBtnVisible(_wrapper), Module1.GetCheckOutBtnVisible(_wrapper), Module1.GetServerSendsSaveAck(_wrapper) });
            // 678 is the workpaper folder in DocumentPath, the last number before the two GUID
            // folders.
            Assert.Equal("678", Take(Module1.GetWorkpaperId(_wrapper)));
            // The group id is the one the server gives workpaper 678, so it is compared with the
            // server's value and not with a fixed string.
            Assert.Equal(_server.GroupId(678), Take(Module1.GetGroupId(_wrapper)));
            // Given the wrapper's own stored path, it returns the link folder placed just before
            // Plan.pdf.
            Assert.Equal(_linkGuid, Take(Module1.GetLinkToScrollTo(_wrapper, _wrapper->strPath)));
        }

        [Fact]
        public void Links_IssuesNotesAndPastesBecomeTheWorkpapersLinks_ThatTheBrokerHandsOutAndDeletes()
        {
            Init();
            // A new connection starts with no links for the workpaper.
            Assert.Equal(0, Module1.GetHyperlinkCountForWP(_wrapper));

            // fixed pins each literal only for the length of the call. The TMP strings are passed
            // as bookmark ids, and Copy's id shows up in the server's
            // Clipboard.TemporaryBookmarkId.
            fixed (char* text = "TMP1") Module1.AddIssue(_wrapper, (ushort*)text);
            // Each add is awaited before the next one, so the count is checked as it rises one
            // step at a time.
            Assert.True(TestPrograms.WaitFor(() => Module1.GetHyperlinkCountForWP(_wrapper) == 1, 10000));
            fixed (char* text = "TMP2") Module1.AddNote(_wrapper, (ushort*)text);
            Assert.True(TestPrograms.WaitFor(() => Module1.GetHyperlinkCountForWP(_wrapper) == 2, 10000));
            // Copy adds no link: the count is checked again only after Paste, and it is then 3.
            fixed (char* text = "TMP3") Module1.Copy(_wrapper, (ushort*)text);
            Assert.True(TestPrograms.WaitFor(() => (string)_server.State().SelectToken("Clipboard.TemporaryBookmarkId") == "TMP3"));
            fixed (char* text = "TMP4") Module1.Paste(_wrapper, (ushort*)text);
            Assert.True(TestPrograms.WaitFor(() => Module1.GetHyperlinkCountForWP(_wrapper) == 3, 10000));

            // The server's links for workpaper 678, compared index by index with the broker's
            // array, so both must list them in the same order.
            JToken[] serverLinks = _server.State()["Links"]["678"].ToArray();
            // The broker returns an unmanaged array; Take frees each linkGuid and label inside it.
            UnHyperlinkData* links = Module1.GetHyperlinksForWP(_wrapper);
            for (int index = 0; index < 3; index++)
            {
                Assert.Equal((string)serverLinks[index]["Bookmark"], Take(links[index].linkGuid));
                Assert.Equal((string)serverLinks[index]["Label"], Take(links[index].label));
            }
            // The issue and note links report NotStarted, and the pasted link reports InProgress.
            Assert.Equal(new[] { MIMENO_WorkflowState.MIMENO_WorkflowState_NotStarted, MIMENO_WorkflowState.MIMENO_WorkflowState_NotStarted, MIMENO_WorkflowState.MIMENO_WorkflowState_InProgress }, new[] { links[0].workflowState, links[1].workflowState, links[2].workflowState });
            // The array itself is freed separately from its strings, which Take has already
            // released.
            Marshal.FreeHGlobal((IntPtr)links);

            // Deleting the first link must remove it both on the server and from the broker's
            // count.
            fixed (char* guid = (string)serverLinks[0]["Bookmark"]) Module1.DeleteLink(_wrapper, (ushort*)guid);
            Assert.True(TestPrograms.WaitFor(() => _server.State()["Links"]["678"].Count() == 2 && Module1.GetHyperlinkCountForWP(_wrapper) == 2, 10000));

            // The browser deletes the second: the broker is not blocked, so it goes.
            _server.Send(678, "candelete", 678, (string)serverLinks[1]["Bookmark"]);
            // The broker learns of this deletion only through the server's message, which brings
            // its count down to 1.
            Assert.True(TestPrograms.WaitFor(() => Module1.GetHyperlinkCountForWP(_wrapper) == 1, 10000));
            // A new array from the broker, which now holds only the pasted link.
            links = Module1.GetHyperlinksForWP(_wrapper);
            Assert.Equal((string)serverLinks[2]["Bookmark"], Take(links[0].linkGuid));
            // The label is freed without being read, because only the link id is checked.
            Marshal.FreeHGlobal((IntPtr)links[0].label);
            Marshal.FreeHGlobal((IntPtr)links);
        }

        [Fact]
        public void ServerMessage_IsShownToTheUser()
        {
            Init();
            // While in scope, message boxes are answered with OK and their texts are recorded, so
            // the test does not block on the box.
            using (var boxes = MessageBoxes.Answer(DialogResult.OK))
            {
                // The arguments choose the server message that is checked below; its expected text
                // comes from the label table.
                _server.Send(678, "displayMessage", 2, 1);
                Assert.True(TestPrograms.WaitFor(() => boxes.Texts.Contains(OI.OfficeCommon.OfficeBaseClass.GetLabelEx(Models.ServerMessageCode.WorkpaperCheckoutBeforeSave)), 10000));
            }
        }

        [Fact]
        public void NavigateToLinkInBrowser_TellsTheServer()
        {
            Init();
            // The link id is pinned for the call, and the server must receive it as the third
            // argument of relaynavigatelink.
            fixed (char* guid = _linkGuid) Module1.NavigateToLinkInBrowser(_wrapper, (ushort*)guid);

            Assert.True(ServerSaw("relaynavigatelink"));
            Assert.Equal(_linkGuid, (string)_server.Invocations("relaynavigatelink")[0]["Args"][2]);
        }

        [Fact]
        public void CheckOutThenCheckIn_TheServersResultReachesGetIHaveDocCheckedOut()
        {
            Init();
            // Before any check-out, the flag is false.
            Assert.False(Module1.GetIHaveDocCheckedOut(_wrapper));

            // The server's answer comes later, as an event.
            Assert.False(Module1.CheckOutDocument(_wrapper, _wrapper->strPath));
            // The flag turns true only after the server's event has been handled, and the server
            // then records User 2 as the holder.
            Assert.True(TestPrograms.WaitFor(() => Module1.GetIHaveDocCheckedOut(_wrapper), 10000));
            Assert.Equal("User 2", (string)_server.State()["CheckedOutBy"]["678"]);

            // Unlike check-out, check-in returns true directly; the server's record of it is
            // awaited separately.
            Assert.True(Module1.CheckInDocument(_wrapper, _wrapper->strPath));
            Assert.True(TestPrograms.WaitFor(() => _server.State()["CheckIns"].Any(c => (int)c["WorkpaperId"] == 678), 10000));
        }

        [Fact]
        public void HeartbeatTimer_SendsHeartbeatsUntilStopped()
        {
            Init();
            Module1.StartHeartbeatTimer(_wrapper);
            // Every 200 ms instead of the 5 minutes of the shared Office setting, whose App.config
            // value this domain can't read once System.Web has been loaded in it (Mono hands the
            // settings of a non-default domain to its web configuration then).
            FieldInfo timer = typeof(BriroVanIntegrationManagedWrapper).GetField("HeartbeatTimer", BindingFlags.NonPublic | BindingFlags.Instance);
            ((System.Timers.Timer)timer.GetValue(Module1.GetManagedWrapper((msclr.auto_gcroot*)_wrapper))).Interval = 200;
            // Two beats show that the timer fires repeatedly and not just once.
            Assert.True(ServerSaw("workpaperHeartbeat", 2));

            Module1.StopHeartbeatTimer(_wrapper);
            // Half a second lets a tick that is already running finish before the count is taken;
            // over the next full second, five intervals, the count must not change.
            System.Threading.Thread.Sleep(500);
            int sent = _server.Invocations("workpaperHeartbeat").Count;
            System.Threading.Thread.Sleep(1000);
            Assert.Equal(sent, _server.Invocations("workpaperHeartbeat").Count);
        }

        [Fact]
        public void HeartbeatTimer_EndsWithItsWrapper()
        {
            Init();
            // Kept before the wrapper is destroyed, so the integration can still be shut down
            // afterwards.
            BriroVanIntegrationManagedWrapper managed = Module1.GetManagedWrapper((msclr.auto_gcroot*)_wrapper);
            var integration = (BriroVanIntegration)typeof(BriroVanIntegrationManagedWrapper).GetField("TmServerIntegration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(managed);
            Module1.StartHeartbeatTimer(_wrapper);
            ((System.Timers.Timer)typeof(BriroVanIntegrationManagedWrapper).GetField("HeartbeatTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(managed)).Interval = 200;
            Assert.True(ServerSaw("workpaperHeartbeat", 2));

            // A new Init releases the wrapper without a Shutdown: its connection stays, its timer goes.
            Module1.DestroyIntegrationWrapper(_wrapper);
            // The same wait-then-compare as in the stop test, but here destroying the wrapper
            // alone must stop the timer.
            System.Threading.Thread.Sleep(500);
            int sent = _server.Invocations("workpaperHeartbeat").Count;
            System.Threading.Thread.Sleep(1000);
            int sentLater = _server.Invocations("workpaperHeartbeat").Count;
            // The destroyed wrapper can no longer shut the integration down, so it is shut down
            // directly; the memory is then freed and _wrapper cleared so that Dispose does nothing
            // more.
            integration.Shutdown();
            Marshal.FreeHGlobal((IntPtr)_wrapper);
            Marshal.FreeHGlobal(_lang);
            _wrapper = null;
            // Asserted last, so that a failure still leaves the connection closed and the memory
            // freed.
            Assert.Equal(sent, sentLater);
        }

        [Fact]
        public void GetStringSize_MeasuresTheText_AtThisScreensDpi()
        {
            Init();
            int width, height, widthActual, heightActual, shortWidth, longWidth;
            // Both strings are pinned for one call; the return value is kept as the width to
            // compare with the longer text.
            fixed (char* text = "Finding", font = "DejaVu Sans") shortWidth = Module1.GetStringSize(_wrapper, (ushort*)text, (ushort*)font, 12, &width, &height, &widthActual, &heightActual);

            Assert.True(shortWidth > 0 && height > 0);
            // Under 120 DPI the sizes are not reduced.
            Assert.Equal(new[] { widthActual, heightActual }, new[] { width, height });
            // A longer text in the same font and size must measure wider.
            fixed (char* text = "Finding and review note", font = "DejaVu Sans") longWidth = Module1.GetStringSize(_wrapper, (ushort*)text, (ushort*)font, 12, &width, &height, &widthActual, &heightActual);
            Assert.True(longWidth > shortWidth);
        }

        [Fact]
        public void GetLabelAndSetLanguage_ReadTheResourcesInTheLanguageSet()
        {
            Init();
            // Saved because SetLanguage changes LocalizedResources.Culture, which later tests read
            // as well.
            System.Globalization.CultureInfo culture = LocalizedResources.Culture;
            try
            {
                fixed (char* id = "PleaseWait", language = "fr-FR")
                {
                    // The label must equal the resource in whichever culture is current, both
                    // before and after the switch.
                    Assert.Equal(LocalizedResources.PleaseWait, Take(Module1.GetLabel(_wrapper, (ushort*)id)));
                    Module1.SetLanguage(_wrapper, (ushort*)language);
                    Assert.Equal("fr-FR", LocalizedResources.Culture.Name);
                    Assert.Equal(LocalizedResources.PleaseWait, Take(Module1.GetLabel(_wrapper, (ushort*)id)));
                }
            }
            finally
            {
                // Reset together with the culture so that later tests start without it.
                BriroVanIntegrationManagedWrapper.tempBaseClassForResources = null;
                LocalizedResources.Culture = culture;
            }
        }

        [Fact]
        public void ShowVersionMessage_ShowsTheServersMessage()
        {
            // Set before Init so that the connection carries the version message.
            _server.Control("details", new { VersionMessage = "Please update the integration" });
            Init();
            // An unmanaged string that is handed back to ShowVersionMessage and freed afterwards.
            ushort* versionMessage = Module1.GetVersionMessage(_wrapper);

            using (var boxes = MessageBoxes.Answer(DialogResult.OK))
            {
                Module1.ShowVersionMessage(_wrapper, versionMessage);
                // Exactly one box, showing the server's text unchanged.
                Assert.Equal(new[] { "Please update the integration" }, boxes.Texts);
            }
            Marshal.FreeHGlobal((IntPtr)versionMessage);
        }

        [Fact]
        public void PleaseWait_ShowsTheWindowUntilHidden()
        {
            Init();
            // True while any open form holds a label with the Please-wait text.
            Func<bool> shown = () => Application.OpenForms.Cast<Form>().Any(f => f.Controls.OfType<Label>().Any(l => l.Text == LocalizedResources.PleaseWait));

            // Class and window names are pinned for the call and passed as the window the service
            // is given.
            fixed (char* className = "AVL_AVView", windowName = "Plan.pdf") Module1.ShowPleaseWaitWindow(_wrapper, (ushort*)className, (ushort*)windowName);
            // Checked at once, without waiting: the window is already open when the call returns.
            Assert.True(shown());

            Module1.HidePleaseWaitWindow(_wrapper);
            // Hiding may take effect later, so it is awaited for up to five seconds.
            Assert.True(TestPrograms.WaitFor(() => !shown(), 5000));
        }

        [Fact]
        public void Shutdown_EndsTheConnection()
        {
            Init();
            // Shutdown also clears _wrapper, so Dispose only disposes the server.
            Shutdown();

            // The server must have recorded a request whose path ends in /abort.
            Assert.True(TestPrograms.WaitFor(() => _server.State()["Requests"].Any(r => ((string)r["Path"]).EndsWith("/abort")), 5000));
        }

        /// <summary>
        /// .NET Framework refuses to load a type with a method that has neither code nor an import:
        /// native code of the image, which a managed build does not have.
        /// </summary>
        [Fact]
        public void Module1_EveryMethodHasCodeOrIsAnImport()
        {
            // Checks only methods declared on Module1 itself, static and of any visibility. A
            // method with the Unmanaged implementation flag but no PinvokeImpl attribute fails the
            // test, and its name appears in the failure.
            Assert.Empty(typeof(Module1).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(m => (m.GetMethodImplementationFlags() & MethodImplAttributes.Unmanaged) != 0 && (m.Attributes & MethodAttributes.PinvokeImpl) == 0).Select(m => m.Name));
        }

        [Fact]
        public void AssemblyLoader_ResolvesFromTheBrokersFolderOnce_UntilStopCLRUnregistersIt()
        {
            // Registered twice: the instance id stays at the first value, 7.
            Module1.RegisterAssemblyLoader(7);
            Module1.RegisterAssemblyLoader(9);
            try
            {
                Assert.Equal(7ul, Module1.AssemblyLoaderInstance);
                // The version asked for does not stop the name from resolving to the broker's
                // assembly.
                Assert.Equal("BriroVan.LoggerAddInLite", AssemblyLoader.ResolveAssembly(null, new ResolveEventArgs("BriroVan.LoggerAddInLite, Version=9.9.9.9")).GetName().Name);
                // A name that cannot be resolved gives null rather than an exception.
                Assert.Null(AssemblyLoader.ResolveAssembly(null, new ResolveEventArgs("BriroVan.NotShipped")));
            }
            finally
            {
                // Unregistered in finally so that a failed assertion leaves no loader behind for
                // later tests.
                Module1.UnregisterAssemblyLoader();
            }
            Assert.False(Module1.AssemblyLoaderRegistered);
        }
    }
}
