/*
 * Tests drive the agent program end to end by handing a body to AgentDomain.Run, which runs it in
 * a fresh application domain with its own configuration file. The body starts Program with Start,
 * works menus and dialogs through Click, ClickButton and Ui, and checks the lists, forms, files
 * and settings that result. Values reach a body only through the data dictionary, read back inside
 * with Get. Tests that need an open document take AgentDocument's Data and call its Open. Each
 * body waits for the program to end (through Exit, a message box, the tray menu or the idle
 * shutdown), so that Run can unload the domain afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BriroVan.Integration.Agent.UI;
using BriroVan.Integration.Agent.UI.Globalization;
using BriroVan.OfficeCommon.Resources.Resources;
using BriroVan.Web.Interfaces;
using Microsoft.Win32;
using Xunit;
using static BriroVan.Tests.AgentDomain;

namespace BriroVan.Tests
{
    /// <summary>
    /// The Integration Agent's window and tools, through Program, MainForm, ConfigForm
    /// and the Agent as the program joins them.
    /// </summary>
    public class AgentTests : IDisposable
    {
        /// <summary>A request to a server that is not there (nothing listens on port 1).</summary>
        private const string Unreachable = "http://127.0.0.1:1/app/webdav/1/2/5/3/0f8fad5b-d9cb-469f-a165-70867728950e/7c9e6679-7425-40de-944b-e07fc1f90ae7/Plan.docx";

        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so the storage
        /// folder that an agent run leaves is removed after every test, a failing one too.
        /// </summary>
        public void Dispose()
        {
            // Directory.Delete throws on a folder that is not there, and a test may end without
            // the agent having made it.
            if (Directory.Exists(AgentDocument.StorageFolder))
            {
                Directory.Delete(AgentDocument.StorageFolder, true);
            }
        }

        [Fact]
        public void NoArguments_ShowsTheWindowWithItsListsMenusToolStripAndTrayIcon()
        {
            // A request that is not valid (workpaper 0) starts the agent as without one.
            Run(() =>
            {
                // The request comes in through the domain's data, because the body captures
                // nothing; Start passes it to the program as its command-line argument.
                Start(Get<string>("url"));
                // The window shows, visible and in the taskbar, as in a start without arguments,
                // not hidden as in a start with a valid request.
                Assert.True(TestPrograms.WaitFor(() => Ui(() => Window.Visible && Window.ShowInTaskbar)));
                Exit();
            }, new Dictionary<string, object> { ["url"] = Unreachable.Replace("/5/3/", "/5/0/") });
            Run(() =>
            {
                Start();
                MainForm window = Window;
                // The field may still hold null while the window starts; comparing with true
                // counts that as not shown yet instead of throwing.
                Assert.True(TestPrograms.WaitFor(() => Ui(() => window.Visible && window.ShowInTaskbar && Field<NotifyIcon>(window, "notifyIcon")?.Visible == true)));
                Ui(() =>
                {
                    // The expected texts come from the same resources as the labels, so the check
                    // holds in whatever culture the domain starts with.
                    Assert.Equal(new[] { LocalizedResources.DetailLogs, LocalizedResources.Events, LocalizedResources.FileList },
                        new[] { "lblDetailLogs", "lblEvents", "lblFileList" }.Select(n => Control<Label>(window, n).Text));
                    // Each list must get real room in the layout, not a collapsed strip.
                    Assert.All(new[] { "listBoxLog", "listEvents", "listViewStatus" }, n => Assert.True(Control<Control>(window, n).Height > 100));
                    // The Tools menu's items in order: the empty texts are its two separators, and
                    // the "&" marks an access key that three items add to their resource text.
                    Assert.Equal(new[] { "&" + LocalizedResources.Configure, LocalizedResources.LogsFolder, LocalizedResources.IntegrationFolder, LocalizedResources.StorageFolder,
                        "", LocalizedResources.TrustedZones, LocalizedResources.TLSTestCurl, "&" + LocalizedResources.SpeedTest, "", "&" + LocalizedResources.Preferences },
                        ((ToolStripMenuItem)Items(window).Single(i => i.Name == "toolsToolStripMenuItem")).DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
                    // The tool strip's Clean button is found by its designer name, and its text is
                    // the literal Clean rather than a resource.
                    Assert.Equal("Clean", Items(window).Single(i => i.Name == "toolStripButton1").Text);
                });
                Exit();
            });
        }

        [Fact]
        public void Configure_SavesItsSettingsAndKeepsTheDialogOpenOnAnInputError()
        {
            // The installer makes the folder of the configuration file (MONO_IOMAP maps the
            // program's backslashes to this path).
            string configFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BriroVan", "Integration");
            // Records whether this test makes the folder, so that the finally block removes it
            // only then and leaves an existing one in place.
            bool made = !Directory.Exists(configFolder);
            Directory.CreateDirectory(configFolder);
            string configFile = Path.Combine(configFolder, "BriroVan.Integration.config");
            // The file's current content is kept to be written back afterwards; null means there
            // was no file, and the file is then deleted.
            string before = File.Exists(configFile) ? File.ReadAllText(configFile) : null;
            // An empty folder that the dialog is given as its specific storage folder.
            string folder = TestPrograms.NewFolder();
            try
            {
                Run(() =>
                {
                    Start();
                    // Click posts without waiting because the dialog is modal; Find then waits
                    // until it is open.
                    Click("configureToolStripMenuItem");
                    ConfigForm config = Find<ConfigForm>();
                    // Clicks save, expects a message box whose text contains the error, answers OK
                    // and checks that the dialog is still open.
                    void Save(string error)
                    {
                        ClickButton(config, "saveButton");
                        Assert.Contains(error, AnswerMessageBox("OK"));
                        Assert.NotNull(OpenForm<ConfigForm>());
                    }
                    // The specific-folder choice with no path entered gives the first error.
                    Ui(() => Control<RadioButton>(config, "stgUseSpecificFolder").Checked = true);
                    Save(LocalizedResources.StorageFolderNotSpecified);
                    // A path that does not exist gives the not-found error.
                    Ui(() => Control<TextBox>(config, "stgSelectedFolder").Text = "/no/such/folder");
                    Save(LocalizedResources.StorageFolderNotFound);
                    Ui(() =>
                    {
                        Control<TextBox>(config, "stgSelectedFolder").Text = Get<string>("folder");
                        Control<CheckBox>(config, "appUseDefaultPdf").Checked = false;
                        // With the default PDF program turned off, a path to a shell that is not
                        // accepted as a program gives the AppIsNotEXE error, formatted with the
                        // extension.
                        Control<TextBox>(config, "appPathPdf").Text = "/bin/sh";
                    });
                    Save(string.Format(LocalizedResources.AppIsNotEXE, ".pdf"));
                    // With the default program chosen again every input is valid, so save closes
                    // the dialog without a message box.
                    Ui(() => Control<CheckBox>(config, "appUseDefaultPdf").Checked = true);
                    ClickButton(config, "saveButton");
                    Assert.True(TestPrograms.WaitFor(() => OpenForm<ConfigForm>() == null));
                    // The agent's storage folder becomes the chosen folder with the program's name
                    // as a subfolder.
                    Assert.Equal(Path.Combine(Get<string>("folder"), "BriroVan.Integration.Agent"), Agent.GetStorageFolder("BriroVan.Integration.Agent"));

                    // The next time it loads what was saved.
                    Click("configureToolStripMenuItem");
                    config = Find<ConfigForm>();
                    // The reopened dialog reads the saved folder back from the configuration file.
                    Assert.Equal(Get<string>("folder"), Ui(() => Control<TextBox>(config, "stgSelectedFolder").Text));
                    ClickButton(config, "cancelButton");
                    Assert.True(TestPrograms.WaitFor(() => OpenForm<ConfigForm>() == null));

                    // A file without the PDF items keeps the dialog's own choice, the default program.
                    // (Each dialog is waited out until disposed: a click run in its closing modal
                    // loop would open the next inside it, or lose Exit's quit message.)
                    string file = Get<string>("configFile");
                    // Drops each line that holds a quoted name ending in Pdf, so the saved file no
                    // longer has the PDF items.
                    File.WriteAllLines(file, File.ReadAllLines(file).Where(l => !l.Contains("Pdf\"")));
                    Assert.True(TestPrograms.WaitFor(() => config.IsDisposed));
                    Click("configureToolStripMenuItem");
                    config = Find<ConfigForm>();
                    // The checkbox stays at the dialog's own choice, the default program, though
                    // the file no longer says so.
                    Assert.True(Ui(() => Control<CheckBox>(config, "appUseDefaultPdf").Checked));
                    ClickButton(config, "cancelButton");
                    Assert.True(TestPrograms.WaitFor(() => config.IsDisposed));
                    Exit();
                }, new Dictionary<string, object> { ["folder"] = folder, ["configFile"] = configFile });
            }
            finally
            {
                // Another test may have left its own file: it is put back.
                if (before == null) File.Delete(configFile); else File.WriteAllText(configFile, before);
                // Only a folder that this test made is removed.
                if (made)
                {
                    Directory.Delete(configFolder, true);
                }
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void Preferences_TheChosenLanguageIsUsedAtTheNextStart()
        {
            // The finally block runs after both runs, even when an assertion fails, so the chosen
            // language does not carry over into later tests.
            try
            {
                // The first domain only saves the choice; the second, with fresh static state,
                // must find it at its start.
                Run(() =>
                {
                    Start();
                    Click("preferencesToolStripMenuItem");
                    Preferences preferences = Find<Preferences>();
                    // The language is set by SelectedValue, so the combo box's values are culture
                    // names.
                    Ui(() => Control<ComboBox>(preferences, "language").SelectedValue = "fr-FR");
                    // The button is found by its text in the current culture's resources, with any
                    // "&" removed by ClickButton.
                    ClickButton(preferences, LocalizedResources.Save);
                    Assert.True(TestPrograms.WaitFor(() => OpenForm<Preferences>() == null));
                    Exit();
                });
                Run(() =>
                {
                    Start();
                    // The UI culture is read on the window's thread, where the program set it at
                    // start.
                    Assert.Equal("fr-FR", Ui(() => CultureInfo.CurrentUICulture.Name));
                    // The resources' culture is static in a domain that began fresh, so it was set
                    // at this start.
                    Assert.Equal("fr-FR", LocalizedResources.Culture.Name);
                    // Reopened, the dialog shows the saved language and Save keeps it.
                    Click("preferencesToolStripMenuItem");
                    Preferences preferences = Find<Preferences>();
                    // Read before Save, which closes the dialog.
                    object shown = Ui(() => Control<ComboBox>(preferences, "language").SelectedValue);
                    ClickButton(preferences, LocalizedResources.Save);
                    Assert.True(TestPrograms.WaitFor(() => OpenForm<Preferences>() == null));
                    Assert.Equal("fr-FR", shown);
                    // A new settings manager reads the stored value, so Save wrote back the same
                    // culture.
                    Assert.Equal("fr-FR", new LocalSettingsManager("BriroVan.Integration.Agent").GetPreferredCulture());
                    Exit();
                });
            }
            finally
            {
                new LocalSettingsManager("BriroVan.Integration.Agent").SetPreferredCulture("");
            }
        }

        [Fact]
        public void CleanClearsTheLists_ExitAsksWhileADocumentIsOpen()
        {
            // The document's data goes into the run, and disposing it afterwards ends what it set
            // up.
            using (var document = new AgentDocument())
            {
                Run(() =>
                {
                    // Open starts the agent with a request for the document, which the status list
                    // then shows as Editing.
                    AgentDocument.Open();
                    Assert.True(WaitForLine("listViewStatus", "Editing"));
                    // The Clean menu item empties all three lists.
                    Click("cleanToolStripMenuItem");
                    Assert.True(TestPrograms.WaitFor(() => Lines("listViewStatus").Length + Lines("listBoxLog").Length + Lines("listEvents").Length == 0));
                    // A debug line is logged on the window's thread so that the tool strip's Clean
                    // button has something to clear in the detail log.
                    Ui(() => Agent.GetAgent().LogDebug("after clean", "test"));
                    Click("toolStripButton1");
                    Assert.True(TestPrograms.WaitFor(() => Lines("listBoxLog").Length == 0));

                    Click("exitToolStripMenuItem");
                    // While a document is open, Exit asks first; No keeps the program, as Ended
                    // still returns false after a second.
                    Assert.Contains(LocalizedResources.MessageBoxDocumentsAreStillOpen, AnswerMessageBox("No"));
                    Assert.False(Ended(1000));
                    // Closed for another reason (here the application's exit), it asks the same.
                    Window.BeginInvoke(new Action(() => Application.Exit()));
                    Assert.Contains(LocalizedResources.MessageBoxDocumentsAreStillOpen, AnswerMessageBox("No"));
                    Assert.False(Ended(1000));
                    Click("exitToolStripMenuItem");
                    // Yes lets the program end with the document still open.
                    AnswerMessageBox("Yes");
                    Assert.True(Ended());
                }, document.Data);
            }
        }

        [Fact]
        public void ClosingHidesToTheTray_TrayIconAndItsMenuShowAndExit()
        {
            Run(() =>
            {
                Start();
                MainForm window = Window;
                NotifyIcon tray = Ui(() => Field<NotifyIcon>(window, "notifyIcon"));
                // Showing and hiding make the window's handle anew; calls are posted after that.
                void Do(Action action)
                {
                    window.BeginInvoke(action);
                    Thread.Sleep(1000);
                }
                // Closing does not end the program; the window hides itself to the tray.
                Do(window.Close);
                // Also as shown on the display: under Mono the window made anew could be shown there.
                MethodInfo shown = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("IsVisible", BindingFlags.NonPublic | BindingFlags.Static);
                // IsVisible is internal to the Windows Forms assembly, reached by reflection and
                // asked with the window's current handle.
                Assert.True(Ui(() => !window.Visible && !window.ShowInTaskbar && !(bool)shown.Invoke(null, new object[] { window.Handle })));
                // Half a second later the program still runs, so closing did not exit it.
                Assert.False(Ended(500));

                // OnMouseClick is protected: invoking it raises the icon's click as a left mouse
                // click would, and that shows the window again.
                Do(() => typeof(NotifyIcon).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tray, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) }));
                Assert.True(Ui(() => window.Visible && window.ShowInTaskbar));

                Do(window.Close);
                // The tray menu's first item shows the window as the icon's click does.
                Do(() => tray.ContextMenuStrip.Items[0].PerformClick());
                Assert.True(Ui(() => window.Visible && window.ShowInTaskbar));
                // The second item's text is checked to be Exit before it is clicked.
                Assert.Equal(LocalizedResources.Exit, Ui(() => tray.ContextMenuStrip.Items[1].Text));
                // Posted without waiting for the result, because the click ends the program and
                // its window.
                window.BeginInvoke(new Action(() => tray.ContextMenuStrip.Items[1].PerformClick()));
                Assert.True(Ended());
            });
        }

        [Fact]
        public void FolderItems_OpenTheirFolders_OrLogWhereTheDesktopCannot()
        {
            // The folder holds a program named xdg-open that records what it is asked to open in
            // the record file.
            string bin = TestPrograms.NewFolder();
            string record = Path.Combine(bin, "opened");
            TestPrograms.RecordingProgram(Path.Combine(bin, "xdg-open"), record);
            // The process's PATH is kept to be restored in the finally block.
            string path = Environment.GetEnvironmentVariable("PATH");
            string integration = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BriroVan", "Integration");
            bool made = !Directory.Exists(integration);
            Directory.CreateDirectory(integration);
            try
            {
                // Off Windows a folder goes to the desktop's xdg-open, found on the PATH: here one that records it.
                Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
                // The environment is shared by the whole process, so the program in the new domain
                // finds the recording opener first.
                Run(() =>
                {
                    Start();
                    // The record is deleted before each click so that the wait sees only that
                    // item's opening; trailing slashes and whitespace are trimmed off the recorded
                    // path.
                    string Opened(string item)
                    {
                        File.Delete(Get<string>("record"));
                        Click(item);
                        Assert.True(TestPrograms.WaitFor(() => File.Exists(Get<string>("record"))), item);
                        return File.ReadAllText(Get<string>("record")).Trim().TrimEnd('/', '\\');
                    }
                    Assert.Equal(Agent.GetAgent().StorageFolder, Opened("storageToolStripMenuItem"));
                    Assert.Equal(Get<string>("integration"), Opened("integrationToolStripMenuItem"));
                    // Only the logs folder's last name is checked.
                    Assert.EndsWith("Logs", Opened("logsToolStripMenuItem"));

                    // No opener at all, as on a machine without a desktop.
                    Environment.SetEnvironmentVariable("PATH", "/nonexistent");
                    // With no opener on the PATH the storage item fails, and the failure goes to
                    // the detail log.
                    Click("storageToolStripMenuItem");
                    Assert.True(WaitForLine("listBoxLog", "could not be opened"));
                    // The main window is the only open form, so the failure opened no dialog.
                    Assert.Equal(new[] { "MainForm" }, Ui(() => Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name).ToArray()));
                    Exit();
                }, new Dictionary<string, object> { ["record"] = record, ["integration"] = integration });
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                if (made)
                {
                    Directory.Delete(integration, true);
                }
                Directory.Delete(bin, true);
            }
        }

        [Fact]
        public void TroubleshootingTools_RunAgainstTheServer()
        {
            const string range = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Ranges\Range7";
            // The range value holds the address, and a DWord of 2 for http puts it in the Trusted
            // Sites zone.
            TestPrograms.SetRegistryValue(range, ":Range", "127.0.0.1");
            TestPrograms.SetRegistryValue(range, "http", 2, RegistryValueKind.DWord);
            try
            {
                using (var document = new AgentDocument())
                {
                    Run(() =>
                    {
                        AgentDocument.Open();
                        Click("trustedZonesToolStripMenuItem");
                        // On a miss the assertion shows the whole detail log.
                        Assert.True(WaitForLine("listBoxLog", @"Ranges\Range7: http = 2"), string.Join("|", Lines("listBoxLog")));
                        // The tool counts exactly the one entry that this test added for the
                        // address.
                        Assert.True(WaitForLine("listBoxLog", "1 trusted zone entries for 127.0.0.1"));

                        // The curl tool logs the server's status line and curl's exit code.
                        Click("curlToolStripMenuItem");
                        Assert.True(WaitForLine("listBoxLog", "HTTP/1.1 200"), string.Join("|", Lines("listBoxLog")));
                        Assert.True(WaitForLine("listBoxLog", "curl exit code 0"));

                        Click("speedTestToolStripMenuItem");
                        SpeedTestForm speedTest = Find<SpeedTestForm>();
                        Assert.True(TestPrograms.WaitFor(() => Ui(() => Control<Label>(speedTest, "upload").Text).Contains("(HTTP 200)")));
                        Assert.StartsWith("Download: ", Ui(() => Control<Label>(speedTest, "download").Text));
                        // The document on the server still holds its first content, so the speed
                        // test's upload did not replace it.
                        Assert.Equal("version 1", AgentDocument.ServerContent());
                        ClickButton(speedTest, LocalizedResources.Close);
                        Assert.True(TestPrograms.WaitFor(() => OpenForm<SpeedTestForm>() == null));
                        Click("exitToolStripMenuItem");
                        // Yes is needed because the document is still open.
                        AnswerMessageBox("Yes");
                        Assert.True(Ended());
                    }, document.Data);
                }
            }
            finally
            {
                // With false as the second argument, a key that is not there throws nothing.
                Registry.CurrentUser.DeleteSubKeyTree(range, false);
            }
        }

        [Fact]
        public void SecondLaunch_HandsTheRequestToTheRunningAgentInATriggerFile()
        {
            Run(() =>
            {
                Start();
                string storage = Agent.GetAgent().StorageFolder;
                // A second launch in this process (its own domain) finds the named mutex held and
                // hands the request over in a trigger file.
                AppDomain second = AppDomain.CreateDomain("second launch", null, AppDomain.CurrentDomain.SetupInformation);
                // ExecuteAssembly runs the program's Main with the request and returns once it has
                // handed the request over, so the domain can be unloaded at once.
                second.ExecuteAssembly(typeof(Agent).Assembly.Location, new[] { Get<string>("url") });
                AppDomain.Unload(second);
                // The running agent takes the handed-over request; the unreachable server makes
                // the document end as ErrorDownloading.
                Assert.True(WaitForLine("listViewStatus", ".docx Plan.docx ErrorDownloading"));
                // No file matching *.new remains in the storage folder once the request is
                // handled.
                Assert.Empty(Directory.GetFiles(storage, "*.new"));
                Exit();
            }, new Dictionary<string, object> { ["url"] = Unreachable });
        }

        [Fact]
        public void StartedWithARequestAndLeftIdle_StartsOnceHiddenAndShutsDownAfterTheConfiguredTime()
        {
            Run(() =>
            {
                // With a valid request the program starts hidden, neither visible nor in the
                // taskbar.
                Start(Get<string>("url"));
                MainForm window = Window;
                Assert.True(WaitForLine("listViewStatus", "ErrorDownloading"));
                Assert.False(Ui(() => window.Visible || window.ShowInTaskbar));
                // Exactly one start line in the log, so the agent started once.
                Assert.Single(Lines("listBoxLog"), l => l.StartsWith("Agent started"));
                // No Exit here: the program must end itself after the three idle seconds set for
                // this run.
                Assert.True(Ended(20000), "the agent did not shut down");
            }, new Dictionary<string, object> { ["url"] = Unreachable }, "InactivityShutdownTime=00:00:03");
        }
    }
}
