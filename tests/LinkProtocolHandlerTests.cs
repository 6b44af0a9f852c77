/*
 * Runs LinkProtocolHandler.exe as its own process, as a browser would for a brirovanlink: address,
 * and checks each behaviour from outside: with no argument it reports the .pdf association, an ofe
 * link opens only storage-folder files with the registered program and may set a registry value
 * for PDFs, a tia link starts the agent beside it, an http link relays navigation to a server, and
 * malformed arguments start nothing. Associations go into the current user's Classes keys and
 * point at a recording program whose record file shows what was started. IntegrationConfiguration
 * writes the shared configuration file for one test and puts back the earlier file, or removes it,
 * on dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BriroVan.Integration.Agent.UI;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BriroVan.Tests
{
    /// <summary>
    /// The integration's configuration file (CommonApplicationData/BriroVan/Integration, /usr/share
    /// under Mono), written with these items as the agent's Configure writes them; disposing puts
    /// back what was there.
    /// </summary>
    internal sealed class IntegrationConfiguration : IDisposable
    {
        private static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BriroVan", "Integration");
        private static readonly string FileName = Path.Combine(Folder, "BriroVan.Integration.config");
        /// <summary>
        /// Field initializers run before the constructor body calls Write, so this records whether
        /// the folder existed before this instance, not after.
        /// </summary>
        private readonly bool _made = !Directory.Exists(Folder);
        /// <summary>
        /// Snapshot of the file's bytes taken before Write replaces them; null means there was no
        /// file, so Dispose deletes the file instead of restoring it.
        /// </summary>
        private readonly byte[] _before = File.Exists(FileName) ? File.ReadAllBytes(FileName) : null;

        public IntegrationConfiguration(string items) => Write(items);

        public static void Write(string items)
        {
            Directory.CreateDirectory(Folder);
            // Callers pass only the item elements; the wrapping root and items elements are added
            // here, and any earlier content is overwritten.
            File.WriteAllText(FileName, "<root><items>" + items + "</items></root>");
        }

        public void Dispose()
        {
            if (_before != null)
            {
                File.WriteAllBytes(FileName, _before);
                return;
            }
            File.Delete(FileName);
            // The folder is removed only if this instance created it and nothing else has been put
            // there since.
            if (_made && !Directory.EnumerateFileSystemEntries(Folder).Any())
            {
                Directory.Delete(Folder);
            }
        }
    }

    /// <summary>
    /// LinkProtocolHandler.exe, started as a browser starts it for a brirovanlink: address. The
    /// associations it looks up are registered in Mono's own registry.
    /// </summary>
    public class LinkProtocolHandlerTests : IDisposable
    {
        private readonly string _folder = TestPrograms.NewFolder();
        // The handler opens only the files of the integration's storage folder.
        private readonly string _documents = Path.Combine(Agent.GetStorageFolder("BriroVan.Integration.Agent"), "127.0.0.1", Guid.NewGuid().ToString("N"));
        private readonly string _record;
        private readonly string _viewer;
        private static string Handler => Path.Combine(TestPrograms.BinFolder, "LinkProtocolHandler.exe");

        public LinkProtocolHandlerTests()
        {
            _record = Path.Combine(_folder, "viewer.args");
            // The recording program's path serves as the command of every association, and its
            // record file holds the arguments it was started with, one per line.
            _viewer = TestPrograms.RecordingProgram(Path.Combine(_folder, "viewer.sh"), _record);
        }

        public void Dispose()
        {
            // Passing false makes each deletion do nothing when a test never created that key.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\BrvTest.Document", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\.brvtest", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\.pdf", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Adobe\Adobe Acrobat\DC", false);
            Directory.Delete(_folder, true);
            if (Directory.Exists(_documents))
            {
                Directory.Delete(_documents, true);
            }
        }

        internal static void Associate(string extension, string command)
        {
            // The extension key's default value names the file type, and that type's open command
            // holds the program line in which %1 stands for the file.
            TestPrograms.SetRegistryValue(@"Software\Classes\" + extension, "", "BrvTest.Document");
            TestPrograms.SetRegistryValue(@"Software\Classes\BrvTest.Document\shell\open\command", "", command);
        }

        /// <summary>A document of the storage folder, as the agent downloads it.</summary>
        private string Document(string name, string content)
        {
            Directory.CreateDirectory(_documents);
            File.WriteAllText(Path.Combine(_documents, name), content);
            return Path.Combine(_documents, name);
        }

        [Fact]
        public void NoArgument_ShowsTheProgramAssociatedWithPdf()
        {
            Associate(".pdf", _viewer + " \"%1\"");

            using (Process process = TestPrograms.Start(Handler, "", out StringBuilder output))
            {
                // The builder is locked on each read because output is added to it while the
                // process runs.
                Assert.True(TestPrograms.WaitFor(() => { lock (output) return output.ToString().Contains(".pdf is associated with:"); }));
                lock (output) Assert.Contains(".pdf is associated with: " + _viewer + " \"%1\"", output.ToString());
                // The message box keeps the program open until the user closes it.
                Assert.False(process.WaitForExit(1000));
                // Kill ends the program that the dialog keeps open, before the using block
                // disposes the process.
                process.Kill();
            }
        }

        [Fact]
        public void OpenFileEdit_StartsTheRegisteredProgramWithAFileOfTheStorageFolderOnly()
        {
            Associate(".brvtest", _viewer + " \"%1\"");
            string document = Document("Audit plan.brvtest", "plan");
            // The same file elsewhere is not opened.
            string elsewhere = Path.Combine(_folder, "Audit plan.brvtest");
            File.WriteAllText(elsewhere, "plan");
            // No Executing line in the trace shows the handler refused to start a program for a
            // path outside the storage folder.
            Assert.DoesNotContain("Executing", TestPrograms.Run(Handler, "\"brirovanlink:ofe|u|" + elsewhere + "\""));

            TestPrograms.Run(Handler, "\"brirovanlink:ofe|u|" + document + "\"");

            Assert.True(TestPrograms.WaitFor(() => File.Exists(_record)));
            // The quotes around %1 keep the space in the name, so the viewer gets the full path as
            // one argument.
            Assert.Equal(new[] { document }, File.ReadAllLines(_record));
        }

        [Fact]
        public void OpenFileEdit_Pdf_SetsAcrobatRegistryUnlessTheAppSettingTurnsItOff()
        {
            Associate(".pdf", _viewer + " \"%1\"");
            string document = Document("report.pdf", "%PDF-1.4");
            const string key = @"Software\Adobe\Adobe Acrobat\DC\AVGeneral";

            // A copy of the program whose own configuration turns the setting off.
            string copy = Path.Combine(_folder, "off");
            Directory.CreateDirectory(copy);
            foreach (string file in new[] { "LinkProtocolHandler.exe", "BriroVan.dll", "Newtonsoft.Json.dll" })
            {
                File.Copy(Path.Combine(TestPrograms.BinFolder, file), Path.Combine(copy, file));
            }
            // App settings come from the .config beside the executable, so this copy runs with the
            // setting off while the built program keeps its own.
            File.WriteAllText(Path.Combine(copy, "LinkProtocolHandler.exe.config"),
                "<configuration><appSettings><add key=\"ConfigureAcrobatRegistrySettings\" value=\"false\" /></appSettings></configuration>");
            // Seeded with 0 so the copy's run can be seen to leave the value as it was.
            TestPrograms.SetRegistryValue(key, "bToggleCustomSaveExperience", 0, RegistryValueKind.DWord);
            TestPrograms.Run(Path.Combine(copy, "LinkProtocolHandler.exe"), "\"brirovanlink:ofe|u|" + document + "\"");
            Assert.True(TestPrograms.WaitFor(() => File.Exists(_record)));
            Assert.Equal(0, TestPrograms.RegistryValue(key, "bToggleCustomSaveExperience"));

            // Removed so the wait below sees only the second run's record.
            File.Delete(_record);
            TestPrograms.Run(Handler, "\"brirovanlink:ofe|u|" + document + "\"");
            Assert.True(TestPrograms.WaitFor(() => File.Exists(_record)));
            // The built program, without the copy's setting, changes the value to 1.
            Assert.Equal(1, TestPrograms.RegistryValue(key, "bToggleCustomSaveExperience"));
        }

        [Fact]
        public void AgentLink_StartsTheAgentBesideItWithTheUrl()
        {
            // Any program of the agent's name, beside a copy of the handler, shows the start.
            foreach (string file in new[] { "LinkProtocolHandler.exe", "BriroVan.dll", "Newtonsoft.Json.dll" })
            {
                // The handler starts the agent found beside its own executable, so a copy in the
                // test folder finds the recording program written below.
                File.Copy(Path.Combine(TestPrograms.BinFolder, file), Path.Combine(_folder, file));
            }
            TestPrograms.RecordingProgram(Path.Combine(_folder, "BriroVan.Integration.Agent.exe"), _record);
            const string url = "http://127.0.0.1:1/app/webdav/1/2/5/3/0f8fad5b-d9cb-469f-a165-70867728950e/7c9e6679-7425-40de-944b-e07fc1f90ae7/Plan.docx";

            // With the tia action, the URL after the second bar reaches the agent as its only
            // argument.
            TestPrograms.Run(Path.Combine(_folder, "LinkProtocolHandler.exe"), "\"brirovanlink:tia|u|" + url + "\"");

            Assert.True(TestPrograms.WaitFor(() => File.Exists(_record)));
            Assert.Equal(new[] { url }, File.ReadAllLines(_record));
        }

        [Fact]
        public void NavigateLink_RelaysTheLinkToTheServer_NotVisibleSendsNothing()
        {
            using (var server = new StandInServer())
            {
                string bookmark = Guid.NewGuid().ToString();
                string link = "brirovanlink:http/127.0.0.1:" + server.Port + "/app/678/1-2-678/" + bookmark;

                // The NotVisible run goes first; with Assert.Single below, only the plain link's
                // run may have reached the server.
                TestPrograms.Run(Handler, "\"" + link + "/NotVisible\"");
                TestPrograms.Run(Handler, "\"" + link + "\"");

                // After the port, the link's path carries the app segment, the workpaper id, the
                // group id and the bookmark, as the four checks below show.
                JToken navigation = Assert.Single(server.State()["Navigations"]);
                Assert.Equal("http", navigation["Via"]);
                Assert.Equal("678", navigation["WorkpaperId"]);
                Assert.Equal("1-2-678", navigation["GroupId"]);
                Assert.Equal(bookmark, navigation["BookmarkGuid"]);
            }
        }

        [Fact]
        public async Task NavigateLink_WithTheProxySetting_GoesThroughTheSystemProxy()
        {
            Task<string> request;
            using (new IntegrationConfiguration("<item key=\"prxEnableDefaultProxy\" value=\"True\" />"))
            {
                // The handler runs while the configuration is in place; the request task is
                // awaited only after Dispose has put back the earlier file.
                request = TestPrograms.ThroughSystemProxy(() => TestPrograms.Run(Handler, "\"brirovanlink:http/audit.example.com/app/678/1-2-678/" + Guid.NewGuid() + "\""));
            }
            Assert.StartsWith("POST http://audit.example.com/app/WebdavMsofba/RelayNavigateLink/678/1-2-678/", await request);
        }

        [Theory]
        [InlineData("\"ofe|u|{0}\"")]
        [InlineData("\"brirovanlink:ofe|u|{0}\" second")]
        [InlineData("\"brirovanlink:ftp|u|{0}\"")]
        public void OtherArguments_AreIgnored(string arguments)
        {
            Associate(".brvtest", _viewer + " \"%1\"");
            string document = Document("a.brvtest", "a");

            string trace = TestPrograms.Run(Handler, string.Format(arguments, document));

            Assert.DoesNotContain("Executing", trace);
            // No record file means the viewer was never started.
            Assert.False(File.Exists(_record));
        }
    }
}
