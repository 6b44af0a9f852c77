/*
 * Runs the agent's main window. On the first Load it starts the shared Agent and subscribes to its
 * events, turning each one into UI work run on the window's thread through Invoke: a detail log
 * and an event list, each capped at MaximumEventItems, and a status list with one row per file. A
 * notify-area icon lets the window run hidden and be shown again, and a close by the user only
 * hides it. A five-second timer drops old saved files from the status list, and menu exit, idle
 * shutdown and Windows shutdown all go through ReleaseResources, which stops the agent before
 * Application.Exit.
 */
using System;
using BriroVan.Helpers;
using BriroVan.Web.Interfaces;
using System.IO;
using System.Windows.Forms;
using static BriroVan.Integration.Agent.UI.Agent;
using System.Reflection;
using System.Configuration;
using System.Collections.Concurrent;
using System.Threading;
using System.Drawing;
using BriroVan.OfficeCommon.Resources;

namespace BriroVan.Integration.Agent.UI {
    public partial class MainForm : Form {
        /// <summary>
        /// Upper bound for listEvents and listBoxLog: adding the 2001st item removes the oldest, so
        /// each list holds at most 2000 entries.
        /// </summary>
        private const int MaximumEventItems = 2000;
        /// <summary>
        /// A WinForms timer, so Tick runs on the UI thread; it is created disabled and only starts
        /// when the window is first activated.
        /// </summary>
        private System.Windows.Forms.Timer cleanupTimer;
        /// <summary>
        /// One progress window per file path; the Lazy wrapper means that if two GetOrAdd factories
        /// race, only the stored entry's form is ever built.
        /// </summary>
        private ConcurrentDictionary<string, Lazy<ProgressBarForm>> progressBarDict;
        /// <summary>
        /// Read from app settings in the constructor; a missing or unparsable value leaves it
        /// false, which turns progress windows off.
        /// </summary>
        private bool showProgressBar;
        /// <summary>
        /// Same parsing as showProgressBar; when false, message box requests from the agent are not
        /// shown.
        /// </summary>
        private bool showMessageBox;
        private NotifyIcon notifyIcon;
        private IntPtr windowHandle;
        /// <summary>
        /// Serializes reauthentication, so concurrent requests show one login dialog at a time and
        /// each waits for the previous one to close.
        /// </summary>
        private object reauthenticateLock = new object();
        /// <summary>
        /// Guards MainForm_Load so that window setup, the notify icon and agent.Start happen once.
        /// </summary>
        private bool loaded;
        /// <summary>
        /// Evaluated when the form is constructed; in Load, it and
        /// Agent.IsAgentRunningWithoutParams decide whether the window starts visible.
        /// </summary>
        bool showUI = CommandHelper.GetShowMonitor();
        public MainForm() {
            InitializeComponent();
            // Reading Handle creates the native window here in the constructor rather than at
            // first show; Invoke from other threads needs that handle.
            this.windowHandle = this.Handle;
            // Must follow InitializeComponent, because it writes localized text into controls
            // created there.
            GetStringResource();
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new EventHandler(MainForm_Load);
            this.Activated += new EventHandler(this.MainForm_Activated);
            cleanupTimer = new System.Windows.Forms.Timer();
            cleanupTimer.Interval = 5000; //5 seconds timer
            this.cleanupTimer.Tick += new EventHandler(CleanupTimer_Tick);
            progressBarDict = new ConcurrentDictionary<string, Lazy<ProgressBarForm>>();

            // The discard drops TryParse's success flag; on failure the out field is set to false.
            _ = Boolean.TryParse(ConfigurationManager.AppSettings["ShowProgressBar"], out showProgressBar);
            _ = Boolean.TryParse(ConfigurationManager.AppSettings["ShowMessageBox"], out showMessageBox);
        }

        /// <summary>
        /// The status rows' FileEventArgs tags are cleared with them, so a file still in progress
        /// reappears as a new row on its next FileEvent.
        /// </summary>
        private void ClearWindow() {
            listEvents.Items.Clear();
            listBoxLog.Items.Clear();
            listViewStatus.Items.Clear();
        }
        /// <summary>
        /// Runs on every activation; enabling an already running timer has no further effect.
        /// </summary>
        private void MainForm_Activated(object sender, EventArgs e) {
            cleanupTimer.Enabled = true;
        }

        /// <summary>
        /// Check if there is any file that is done opening and show for more than 1 minutes then clean them up
        /// It will clean after 20 minutes if there is user interface
        /// </summary>
        private void CleanupTimer_Tick(object sender, EventArgs e) {
            // Tick already runs on the UI thread, so this Invoke runs the lambda synchronously.
            this.Invoke(new System.Action(() => {
                // Cutoff: with a taskbar button (visible mode) saved rows live 20 minutes,
                // otherwise 1 minute; e.g. at 10:30 a visible window removes rows saved before
                // 10:10.
                DateTime oldTime = this.ShowInTaskbar
                    ? System.DateTime.Now.AddMinutes(-20)
                    : System.DateTime.Now.AddMinutes(-1);
                // Walks backwards so that removing a row does not shift the indexes still to be
                // visited.
                for (int i = listViewStatus.Items.Count - 1; i >= 0; i--) {
                    System.Windows.Forms.ListViewItem lvi = listViewStatus.Items[i];
                    FileEventArgs lvfe = lvi.Tag as FileEventArgs;
                    // Only FileSaved rows are removed; rows with any other status stay however old
                    // they are.
                    if (lvfe.Status == FileEventStatus.FileSaved && DateTime.Compare(lvfe.EventDateTime, oldTime) < 0) {
                        listViewStatus.Items.Remove(lvi);
                    }
                }
            }));
        }

        /// <summary>
        /// Initialize an agent and start some watchers
        /// Initialize a notify icon
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e) {
            // Mono raises Load again each time it makes the window's handle anew (ShowInTaskbar
            // does), also from within this handler: the window is set up once.
            if (this.loaded) return;
            // Set before the ShowInTaskbar assignments below, which can re-enter this handler.
            this.loaded = true;
            // The window starts visible when the monitor flag is set or the agent was launched
            // without parameters; otherwise it runs hidden and is reachable only through the
            // notify icon.
            if (this.showUI || Agent.IsAgentRunningWithoutParams) {
                this.Show();
                this.Opacity = 100;
                this.WindowState = FormWindowState.Normal;
                this.ShowInTaskbar = true;
            }
            else {
                this.Hide();
                this.Opacity = 0;               
                this.WindowState = FormWindowState.Minimized;
                // ShowInTaskbar false marks hidden mode for the rest of the class: the cleanup
                // cutoff and the shutdown event read it, and ShowForm resets it.
                this.ShowInTaskbar = false;
                // Mono shows the window once Load is done in any case: it is hidden after that.
                if (Environment.OSVersion.Platform != PlatformID.Win32NT) this.BeginInvoke(new Action(this.Hide));
            }

            // Cleared after use, so the flag affects only this first Load.
            Agent.IsAgentRunningWithoutParams = false;

            //Initialize the notify icon
            this.notifyIcon = new NotifyIcon();
            // The notify icon's context menu: the Show Agent item reuses ShowForm, and the Exit
            // item shares the main menu's exit handler, which asks for confirmation when the agent
            // is busy.
            ToolStripMenuItem agentStripItem = new ToolStripMenuItem(Resources.LocalizedResources.ShowAgent);
            agentStripItem.Click += new System.EventHandler(this.agentToolStripMenuItem_Click);
            ToolStripMenuItem exitStripItem = new ToolStripMenuItem(Resources.LocalizedResources.Exit);
            exitStripItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);

            this.notifyIcon.Icon = Properties.Resources.AppIcon;
            this.notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this.NotifyIcon_MouseClick);
            this.notifyIcon.Text = "BriroVan Integration Agent";
            ContextMenuStrip contextMenuStrip = new ContextMenuStrip();
            contextMenuStrip.Items.Add(agentStripItem);
            contextMenuStrip.Items.Add(exitStripItem);
            this.notifyIcon.ContextMenuStrip = contextMenuStrip;
            // Made visible before the agent starts, so a hidden window can be reached from the
            // tray from the first event onward.
            this.notifyIcon.Visible = true;


            // Handlers are attached before Start so that events raised during startup reach the
            // window; the handlers move UI work onto the window's thread with Invoke.
            Agent agent = Agent.GetAgent();
            agent.LogEvent += new EventHandler(Watcher_LogEvent);
            agent.FileEvent += new EventHandler(Watcher_FileEvent);
            agent.MonitorFileEvent += new EventHandler(Watcher_MonitorFileEvent);
            agent.ProgressBarEvent += new EventHandler(Watcher_ProgressBarEvent);
            agent.MessageBoxEvent += new EventHandler(Watcher_MessageBoxEvent);
            agent.ReauthenticateEvent += new EventHandler(Watcher_ReauthenticateEvent);
            agent.ShutDownEvent += new EventHandler(Watcher_ShutdownEvent);
            agent.Start();
        }

        /// <summary>
        /// Handle the user click show agent on notify icon
        /// </summary>
        private void NotifyIcon_MouseClick(object sender, MouseEventArgs e) {
            // A left click shows the window; a right click opens the context menu at the cursor.
            if (e.Button == MouseButtons.Left) {
                this.ShowForm();
                return;
            }
            if (e.Button == MouseButtons.Right) {
                this.notifyIcon.ContextMenuStrip.Show(Control.MousePosition);
                return;
            }
        }

        /// <summary>
        /// Handle the event that the Agent needs to reauthenticate
        /// </summary>
        private void Watcher_ReauthenticateEvent(object sender, EventArgs e) {
            lock (reauthenticateLock) {
                ReauthenticateEventArgs re = e as ReauthenticateEventArgs;
                // Only building the login form is invoked on the UI thread; ShowDialog then runs
                // on the calling thread and blocks it until the dialog closes, and the results are
                // written back into the event args.
                using (WebViewForm loginForm = (WebViewForm)this.Invoke(new Func<WebViewForm>( () => { return new WebViewForm(re.Message, re.Host); })) ) {
                    Agent.GetAgent().LogDebug("Showing reauthentiate dialog", "Watcher_ReauthenticateEvent");
                    re.DialogResult = loginForm.ShowDialog();
                    // Login counts as successful only for DialogResult.OK; Cancel or any other
                    // result reports failure.
                    re.LoginSuccess = re.DialogResult == DialogResult.OK;
                    // Cookies from the login form are added to the args' collection; a null
                    // collection from the form adds nothing.
                    if (loginForm.Cookies != null) {
                        foreach (System.Net.Cookie c in loginForm.Cookies) {
                            re.Cookies.Add(c);
                        }
                    }
                    Agent.GetAgent().LogDebug("Closing reauthentiate dialog", "Watcher_ReauthenticateEvent");
                    loginForm.Close();
                }
            }
        }


        /// <summary>
        /// Invoke is synchronous, so the raising thread waits until the user answers; with
        /// ShowMessageBox off, DialogResult in the args is left unchanged.
        /// </summary>
        private void Watcher_MessageBoxEvent(object sender, EventArgs e) {
            if (showMessageBox) {
                this.Invoke(new System.Action(() => {
                    MessageBoxEventArgs mbe = e as MessageBoxEventArgs;
                    mbe.DialogResult = MessageBox.Show(mbe.Message, mbe.Caption, mbe.Buttons, mbe.Icon);
                }));
            }
        }

        /// <summary>
        /// Set up a progress bar to reflect the progress of downloading/uploading a big file
        /// </summary>
        private void Watcher_ProgressBarEvent(object sender, EventArgs e) {
            // Non-progress args and negative values are ignored; a value of 100 closes the file's
            // window, and any other value creates or updates it.
            if (showProgressBar) {
                ProgressBarEventArgs pbe = e as ProgressBarEventArgs;
                if (pbe != null && pbe.Progress >= 0) {

                    this.Invoke(new System.Action(() => {
                        // Every accepted progress value is also written to the detail log,
                        // including the final 100.
                        listBoxLog.Items.Add(string.Format("Progress: {0}", pbe.Progress));
                        if (pbe.Progress != 100) {
                            // Keyed by file path: the first event for a file builds the form with
                            // its message, starting value and cancellation source; later events
                            // reuse that form and only pass the new value.
                            ProgressBarForm progressBarForm = progressBarDict.GetOrAdd(pbe.Filepath, p => new Lazy<ProgressBarForm>(() => {
                                return new ProgressBarForm(pbe.Message, pbe.Progress, pbe.CancellationTokenSource);
                            })).Value;

                            progressBarForm.UpdateProgress(pbe.Progress);
                        }
                        else {
                            // A 100 with no open window for that path does nothing beyond the log
                            // line.
                            Lazy<ProgressBarForm> lazyForm = null;
                            if (progressBarDict.TryGetValue(pbe.Filepath, out lazyForm)) {
                                lazyForm.Value.HideProgressBar();
                                // Removing the entry after hiding lets a later transfer of the
                                // same path open a new window.
                                progressBarDict.TryRemove(pbe.Filepath, out lazyForm);
                            }
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Log for records
        /// </summary>
        private void Watcher_MonitorFileEvent(object sender, EventArgs e) {
            // The outer catch covers a failing Invoke call, the inner one a failing list update;
            // both only log.
            try {
                MonitorFileEventArgs mf = e as MonitorFileEventArgs;
                if (mf != null) {
                    this.Invoke(new System.Action(() => {
                        try {
                            this.listEvents.Items.Add(mf.ToString());
                            // Trims the oldest entry once the list passes MaximumEventItems.
                            if (this.listEvents.Items.Count > MaximumEventItems) {
                                this.listEvents.Items.RemoveAt(0);
                            }
                            // Selecting the last item scrolls it into view; ClearSelected then
                            // removes the highlight.
                            this.listEvents.SelectedIndex = this.listEvents.Items.Count - 1;
                            this.listEvents.ClearSelected();
                        }
                        catch (Exception exc) {
                            // sometimes there is still a InvalidAsynchronousStateException even after we tried to shutdown the background thread.
                            Agent.GetAgent().LogDebug("The agent's UI Watcher_MonitorFileEvent Invoke exception: " + exc.Message + " StackTrace: " + exc.StackTrace, "Watcher_MonitorFileEvent");
                        }
                    }));
                }
            }
            catch (Exception exc) {
                // sometimes there is still a InvalidAsynchronousStateException even after we tried to shutdown the background thread.
                Agent.GetAgent().LogDebug("The agent's UI Watcher_MonitorFileEvent exception: " + exc.Message + " StackTrace: " + exc.StackTrace, "Watcher_MonitorFileEvent");
            }
        }

        private void Watcher_FileEvent(object sender, EventArgs e) {
            FileEventArgs fe = e as FileEventArgs;

            if (fe != null) {
                this.Invoke(new System.Action(() => {
                    bool foundFile = false;
                    // Edit the file status
                    for (int i = 0; i < listViewStatus.Items.Count; i++) {
                        System.Windows.Forms.ListViewItem lvi = listViewStatus.Items[i];
                        // Get the file object
                        FileEventArgs lvfe = lvi.Tag as FileEventArgs;
                        if (string.Compare(lvfe.Filepath, fe.Filepath, true) == 0) {
                            lvfe.Status = fe.Status;
                            lvfe.EventDateTime = fe.EventDateTime;
                            // SubItems[2] is the status column; index 0 holds the extension and 1
                            // the file name, in the order a new row is built below.
                            lvi.SubItems[2].Text = fe.Status.ToString();
                            UpdateListViewRowBackColor(lvi, lvfe);
                            foundFile = true;
                            break;
                        }
                    }

                    // New rows skip UpdateListViewRowBackColor and keep the list's default color
                    // until their first status change.
                    if (!foundFile) {
                        // Add new line in the status window if didn't find any matched files
                        System.Windows.Forms.ListViewItem lvi = new System.Windows.Forms.ListViewItem(Path.GetExtension(fe.Filepath));
                        lvi.Tag = fe;
                        lvi.SubItems.Add(Path.GetFileName(fe.Filepath));
                        lvi.SubItems.Add(fe.Status.ToString());
                        listViewStatus.Items.Add(lvi);
                    }
                }));
            }
        }

        /// <summary>
        /// Rows that are showing a form or saved share one shade, submission and service errors
        /// share another, and any other status is white.
        /// </summary>
        private static void UpdateListViewRowBackColor(System.Windows.Forms.ListViewItem lvi, FileEventArgs lvfe) {
            System.Drawing.Color cErrorRow = System.Drawing.Color.FromArgb(255, 192, 192);
            System.Drawing.Color cShowingProcessStatusRow = System.Drawing.Color.FromArgb(230, 230, 230);
            System.Drawing.Color cNormalRow = System.Drawing.Color.White;
            switch (lvfe.Status) {
                case FileEventStatus.ShowingForm:
                    lvi.BackColor = cShowingProcessStatusRow;
                    break;
                case FileEventStatus.FileSaved:
                    lvi.BackColor = cShowingProcessStatusRow;
                    break;
                case FileEventStatus.FileSubmissionError:
                    lvi.BackColor = cErrorRow;
                    break;
                case FileEventStatus.ServiceUnavailable:
                    lvi.BackColor = cErrorRow;
                    break;
                default:
                    lvi.BackColor = cNormalRow;
                    break;
            }
        }

        /// <summary>
        /// Log file
        /// </summary>
        private void Watcher_LogEvent(object sender, EventArgs e) {
            // Same capping and scroll-to-end as the event list; args of any other type are
            // ignored.
            if (e is LogEventArgs && this.listBoxLog != null) {
                this.Invoke(new System.Action(() => {
                    this.listBoxLog.Items.Add(((LogEventArgs)e).Message);
                    if (this.listBoxLog.Items.Count > MaximumEventItems) {
                        this.listBoxLog.Items.RemoveAt(0);
                    }
                    this.listBoxLog.SelectedIndex = this.listBoxLog.Items.Count - 1;
                    this.listBoxLog.ClearSelected();
                }));
            }
        }

        /// <summary>
        /// Handles a close by its reason: a Windows shutdown releases and exits at once, a user
        /// close only hides the window, and any other reason asks for confirmation when the agent
        /// is busy.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e) {
            Agent.GetAgent().LogDebug(string.Format("MainForm_FormClosing reason: {0}", e.CloseReason), "MainForm_FormClosing");
            switch (e.CloseReason) {
                case CloseReason.WindowsShutDown:
                    this.ReleaseResources();
                    Application.Exit();
                    break;
                case CloseReason.UserClosing:
                    // Cancelling keeps the form alive, so the agent and notify icon keep running
                    // while the window is hidden.
                    e.Cancel = true;
                    // Mono makes the window anew, shown, when ShowInTaskbar changes (see Load): there
                    // it changes before Hide, so that the new window is the one hidden.
                    if (Environment.OSVersion.Platform != PlatformID.Win32NT) this.ShowInTaskbar = false;
                    this.Hide();
                    this.ShowInTaskbar = false;
                    break;
                default:
                    // On No the close is cancelled and nothing is released.
                    if (ConfirmShutdown()) {
                        this.ReleaseResources();
                        if (e.CloseReason == CloseReason.WindowsShutDown)
                            Application.Exit();
                    }
                    else {
                        e.Cancel = true;
                    }
                    break;
            }

        }

        /// <summary>
        /// Stops the agent first, then detaches the listed handlers, stops the timer and hides the
        /// icon so that it is gone from the notification area after exit.
        /// </summary>
        private void ReleaseResources() {
            Agent agent = Agent.GetAgent();
            agent.Stop();
            // Removing with a new delegate works because delegates to the same method on the same
            // instance compare equal.
            agent.LogEvent -= new EventHandler(Watcher_LogEvent);
            agent.FileEvent -= new EventHandler(Watcher_FileEvent);
            agent.MonitorFileEvent -= new EventHandler(Watcher_MonitorFileEvent);
            agent.ProgressBarEvent -= new EventHandler(Watcher_ProgressBarEvent);
            agent.MessageBoxEvent -= new EventHandler(Watcher_MessageBoxEvent);
            agent.ShutDownEvent -= new EventHandler(Watcher_ShutdownEvent);
            this.cleanupTimer.Enabled = false;
            this.cleanupTimer.Tick -= new EventHandler(CleanupTimer_Tick);
            this.notifyIcon.Visible = false;
        }

        /// <summary>
        /// Exiting the Agent due to a period of inactivity
        /// </summary>
        private void Watcher_ShutdownEvent(object sender, EventArgs e) {
            // Idle shutdown applies only in hidden mode; while the window has a taskbar button the
            // event is ignored and the agent keeps running.
            if (!this.ShowInTaskbar) {
                ShutdownEventArgs sde = e as ShutdownEventArgs;
                // The inactivity time is truncated to whole minutes for the log; e.g. 29.9 minutes
                // logs as 29.
                Agent.GetAgent().LogDebug(string.Format("The agent will shut down automatically after detecting {0} minutes of inactivity.", (int)sde.InactivityTime.TotalMinutes), "Watcher_ShutdownEvent");
                this.ReleaseResources();
                Application.Exit();
            }
        }

        private void clearToolStripMenuItem_Click(object sender, EventArgs e) {
            ClearWindow();
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e) {
            this.ExitApplication();
        }

        private void agentToolStripMenuItem_Click(object sender, EventArgs e) {
            this.ShowForm();
        }

        #region Tools events
        /// <summary>
        /// Used by a left click on the tray icon and by its Show Agent item; it undoes the hidden
        /// mode set in Load or by a user close.
        /// </summary>
        private void ShowForm() {
            this.WindowState = FormWindowState.Minimized;
            this.Show();
            this.Opacity = 100;
            this.WindowState = FormWindowState.Normal;
            this.ShowInTaskbar = true;
        }

        /// <summary>
        /// Brings the window back first, so the modal configuration dialog opens over a visible
        /// window.
        /// </summary>
        private void configureToolStripMenuItem_Click(object sender, EventArgs e) {
            this.Show();
            this.Opacity = 100;
            this.WindowState = FormWindowState.Normal;
            this.ShowInTaskbar = true;

            using (ConfigForm configForm = new ConfigForm()) {
                configForm.ShowDialog();
            }
        }

        private void integrationToolStripMenuItem_Click(object sender, EventArgs e) {
            // Built from the machine-wide common application data folder; OpenFolder turns the
            // backslash separators into slashes off Windows.
            string folder =
                    System.IO.Path.Combine(
                        System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                        "BriroVan\\Integration\\");

            // Nothing happens if the folder does not exist; the same holds for the storage and
            // logs items.
            if (System.IO.Directory.Exists(folder)) {
                this.OpenFolder(new System.Diagnostics.ProcessStartInfo {
                    FileName = folder,
                    UseShellExecute = true,
                    Verb = "open"
                });
            }
        }

        private void storageToolStripMenuItem_Click(object sender, EventArgs e) {
            // The storage location comes from the agent rather than from a fixed path.
            string folder = Agent.GetAgent().StorageFolder;

            if (System.IO.Directory.Exists(folder)) {
                this.OpenFolder(new System.Diagnostics.ProcessStartInfo {
                    FileName = folder,
                    UseShellExecute = true,
                    Verb = "open"
                });
            }
        }

        private void logsToolStripMenuItem_Click(object sender, EventArgs e) {
            // The logs folder is under the per-user roaming application data, unlike the
            // machine-wide integration folder.
            string folder =
                   System.IO.Path.Combine(
                       System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
                         "BriroVan\\Advanced Integration\\Logs\\");

            if (System.IO.Directory.Exists(folder)) {
                this.OpenFolder(new System.Diagnostics.ProcessStartInfo {
                    FileName = folder,
                    UseShellExecute = true,
                    Verb = "open"
                });
            }
        }

        /// <summary>
        /// Opens a folder in the desktop's file manager (off Windows through xdg-open). Where the
        /// desktop has none the error is logged.
        /// </summary>
        private void OpenFolder(System.Diagnostics.ProcessStartInfo folder) {
            try {
                // On Windows the given start info is used as is, with the shell's open verb;
                // elsewhere xdg-open gets the path with backslashes turned into slashes and
                // wrapped in quotes.
                System.Diagnostics.Process.Start(Environment.OSVersion.Platform == PlatformID.Win32NT ? folder
                    : new System.Diagnostics.ProcessStartInfo("xdg-open", "\"" + folder.FileName.Replace('\\', '/') + "\"") { UseShellExecute = false });
            }
            catch (System.ComponentModel.Win32Exception ex) {
                Agent.GetAgent().LogDebug("The folder " + folder.FileName + " could not be opened: " + ex.Message, "OpenFolder");
            }
        }

        private void preferencesToolStripMenuItem_Click(object sender, EventArgs e) {
            using (Preferences preferencesForm = new Preferences()) {
                // Owned by this form, unlike the configuration and speed test dialogs, which are
                // shown without an owner.
                preferencesForm.ShowDialog(this);
            }
        }

        /// <summary>
        /// Does the same as the clean menu item.
        /// </summary>
        private void toolStripButton1_Click(object sender, EventArgs e) {
            ClearWindow();
        }

        /// <summary>
        /// Both tool items only call the agent; any output they produce comes back through the
        /// agent's events.
        /// </summary>
        private void trustedZonesToolStripMenuItem_Click(object sender, EventArgs e) {
            Agent.GetAgent().GetTrustedZones();
        }

        private void curlToolStripMenuItem_Click(object sender, EventArgs e) {
            Agent.GetAgent().RunTLSTestCurl();
        }

        private void speedTestToolStripMenuItem_Click(object sender, EventArgs e) {
            using (var speedTestDialog = new SpeedTestForm()) {
                speedTestDialog.ShowDialog();
            }
        }


        /// <summary>
        /// Menu exit path: if the user declines, it returns with nothing stopped or released.
        /// </summary>
        private void ExitApplication() {
            if (!ConfirmShutdown()) {
                return;
            }
            this.ReleaseResources();
            Application.Exit();
        }

        /// <summary>
        /// Prompt the user to confirm shutdown when an integration is in progress.
        /// </summary>
        /// <returns></returns>
        private bool ConfirmShutdown() {
            // Asks only when the agent reports it cannot shut down; No is the default button, so
            // Enter keeps the agent running, and any answer other than No lets shutdown go on.
            if (!Agent.GetAgent().CanShutdown()) {//The agent is handling a job, ask user's confirmation
                DialogResult confirm = MessageBox.Show(Resources.LocalizedResources.MessageBoxDocumentsAreStillOpen, Resources.LocalizedResources.ConfirmationTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                Agent.GetAgent().LogDebug($"User answered {confirm} to ConfirmShutdown prompt", "ConfirmShutdown");
                if (confirm == DialogResult.No) {
                    return false;
                }
            }
            return true;
        }

        private void GetStringResource() {
            // Title: the assembly-name literal with dots turned into spaces, then the localized
            // version label and the executing assembly's version.
            this.Text = $"{"BriroVan.Integration.Agent".Replace(".", " ")} - {Resources.LocalizedResources.Version} {Assembly.GetExecutingAssembly().GetName().Version.ToString()}";

            lblDetailLogs.Text = Resources.LocalizedResources.DetailLogs;
            lblEvents.Text = Resources.LocalizedResources.Events;
            lblFileList.Text = Resources.LocalizedResources.FileList;

            // Screen readers get the same names as the visible labels above each list.
            listBoxLog.AccessibleName = lblDetailLogs.Text;
            listEvents.AccessibleName = lblEvents.Text;
            listViewStatus.AccessibleName = lblFileList.Text;

            columnHeader1.Text = Resources.LocalizedResources.Type;
            columnHeader2.Text = Resources.LocalizedResources.Filename;
            columnHeader3.Text = Resources.LocalizedResources.Status;

            fileToolStripMenuItem.Text = Resources.LocalizedResources.File;
            toolsToolStripMenuItem.Text = Resources.LocalizedResources.Tools;
            // The & prefix makes the next character the item's keyboard mnemonic.
            exitToolStripMenuItem.Text = "&" + Resources.LocalizedResources.Exit;
            configureToolStripMenuItem.Text = "&" + Resources.LocalizedResources.Configure;
            logsToolStripMenuItem.Text = Resources.LocalizedResources.LogsFolder;
            integrationToolStripMenuItem.Text = Resources.LocalizedResources.IntegrationFolder;
            storageToolStripMenuItem.Text = Resources.LocalizedResources.StorageFolder;
            trustedZonesToolStripMenuItem.Text = Resources.LocalizedResources.TrustedZones;
            curlToolStripMenuItem.Text = Resources.LocalizedResources.TLSTestCurl;
            speedTestToolStripMenuItem.Text = "&" + Resources.LocalizedResources.SpeedTest;
            preferencesToolStripMenuItem.Text = "&" + Resources.LocalizedResources.Preferences;
        }

        #endregion
    }
}
