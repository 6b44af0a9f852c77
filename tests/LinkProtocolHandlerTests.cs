using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BriroVan.Tests
{
    /// <summary>
    /// LinkProtocolHandler.exe, started as a browser starts it for a brirovanlink: address. The
    /// associations it looks up are registered in Mono's own registry.
    /// </summary>
    public class LinkProtocolHandlerTests : IDisposable
    {
        private readonly string _folder = TestPrograms.NewFolder();
        private readonly string _record;
        private readonly string _viewer;
        private static string Handler => Path.Combine(TestPrograms.BinFolder, "LinkProtocolHandler.exe");

        public LinkProtocolHandlerTests()
        {
            _record = Path.Combine(_folder, "viewer.args");
            _viewer = TestPrograms.RecordingProgram(Path.Combine(_folder, "viewer.sh"), _record);
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\BrvTest.Document", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\.brvtest", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\.pdf", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Adobe\Adobe Acrobat\DC", false);
            Directory.Delete(_folder, true);
        }

        internal static void Associate(string extension, string command)
        {
            TestPrograms.SetRegistryValue(@"Software\Classes\" + extension, "", "BrvTest.Document");
            TestPrograms.SetRegistryValue(@"Software\Classes\BrvTest.Document\shell\open\command", "", command);
        }

        [Fact]
        public void NoArgument_ShowsTheProgramAssociatedWithPdf()
        {
            Associate(".pdf", _viewer + " \"%1\"");

            using (Process process = TestPrograms.Start(Handler, "", out StringBuilder output))
            {
                Assert.True(TestPrograms.WaitFor(() => { lock (output) return output.ToString().Contains(".pdf is associated with:"); }));
                lock (output) Assert.Contains(".pdf is associated with: " + _viewer + " \"%1\"", output.ToString());
                // The message box keeps the program open until the user closes it.
                Assert.False(process.WaitForExit(1000));
                process.Kill();
            }
        }

        [Fact]
        public void OpenFileEdit_StartsTheRegisteredProgramWithTheFile()
        {
            Associate(".brvtest", _viewer + " \"%1\"");
            string document = Path.Combine(_folder, "Audit plan.brvtest");
            File.WriteAllText(document, "plan");

            TestPrograms.Run(Handler, "\"brirovanlink:ofe|u|" + document + "\"");

            Assert.True(TestPrograms.WaitFor(() => File.Exists(_record)));
            Assert.Equal(new[] { document }, File.ReadAllLines(_record));
        }

        [Fact]
        public void OpenFileEdit_Pdf_SetsAcrobatRegistryUnlessTheAppSettingTurnsItOff()
        {
            Associate(".pdf", _viewer + " \"%1\"");
            string document = Path.Combine(_folder, "report.pdf");
            File.WriteAllText(document, "%PDF-1.4");
            const string key = @"Software\Adobe\Adobe Acrobat\DC\AVGeneral";

            // A copy of the program whose own configuration turns the setting off.
            string copy = Path.Combine(_folder, "off");
            Directory.CreateDirectory(copy);
            foreach (string file in new[] { "LinkProtocolHandler.exe", "BriroVan.dll", "Newtonsoft.Json.dll" })
            {
                File.Copy(Path.Combine(TestPrograms.BinFolder, file), Path.Combine(copy, file));
            }
            File.WriteAllText(Path.Combine(copy, "LinkProtocolHandler.exe.config"),
                "<configuration><appSettings><add key=\"ConfigureAcrobatRegistrySettings\" value=\"false\" /></appSettings></configuration>");
            TestPrograms.SetRegistryValue(key, "bToggleCustomSaveExperience", 0, RegistryValueKind.DWord);
            TestPrograms.Run(Path.Combine(copy, "LinkProtocolHandler.exe"), "\"brirovanlink:ofe|u|" + document + "\"");
            Assert.True(TestPrograms.WaitFor(() => File.Exists(_record)));
            Assert.Equal(0, TestPrograms.RegistryValue(key, "bToggleCustomSaveExperience"));

            File.Delete(_record);
            TestPrograms.Run(Handler, "\"brirovanlink:ofe|u|" + document + "\"");
            Assert.True(TestPrograms.WaitFor(() => File.Exists(_record)));
            Assert.Equal(1, TestPrograms.RegistryValue(key, "bToggleCustomSaveExperience"));
        }

        [Fact]
        public void AgentLink_StartsTheAgentBesideItWithTheUrl()
        {
            // Any program of the agent's name, beside a copy of the handler, shows the start.
            foreach (string file in new[] { "LinkProtocolHandler.exe", "BriroVan.dll", "Newtonsoft.Json.dll" })
            {
                File.Copy(Path.Combine(TestPrograms.BinFolder, file), Path.Combine(_folder, file));
            }
            TestPrograms.RecordingProgram(Path.Combine(_folder, "BriroVan.Integration.Agent.exe"), _record);
            const string url = "http://127.0.0.1:1/app/webdav/1/2/5/3/0f8fad5b-d9cb-469f-a165-70867728950e/7c9e6679-7425-40de-944b-e07fc1f90ae7/Plan.docx";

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

                TestPrograms.Run(Handler, "\"" + link + "/NotVisible\"");
                TestPrograms.Run(Handler, "\"" + link + "\"");

                JToken navigation = Assert.Single(server.State()["Navigations"]);
                Assert.Equal("http", navigation["Via"]);
                Assert.Equal("678", navigation["WorkpaperId"]);
                Assert.Equal("1-2-678", navigation["GroupId"]);
                Assert.Equal(bookmark, navigation["BookmarkGuid"]);
            }
        }

        [Theory]
        [InlineData("\"ofe|u|{0}\"")]
        [InlineData("\"brirovanlink:ofe|u|{0}\" second")]
        [InlineData("\"brirovanlink:ftp|u|{0}\"")]
        public void OtherArguments_AreIgnored(string arguments)
        {
            Associate(".brvtest", _viewer + " \"%1\"");
            string document = Path.Combine(_folder, "a.brvtest");
            File.WriteAllText(document, "a");

            string trace = TestPrograms.Run(Handler, string.Format(arguments, document));

            Assert.DoesNotContain("Executing", trace);
            Assert.False(File.Exists(_record));
        }
    }
}
