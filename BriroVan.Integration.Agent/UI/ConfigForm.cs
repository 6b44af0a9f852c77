/*
 * Shows a modal settings dialog for the storage folder, proxy, PDF program and troubleshooting
 * options. The constructor builds the controls, replaces their texts with localized strings and
 * registers the form with UISettingManager, whose AfterGet event lets OnSettingManagerEvent repair
 * an inconsistent storage choice. The checkbox and radio handlers enable or clear the inputs that
 * depend on them. Save runs validation, which reports problems by throwing, then calls
 * UISettingManager.Save; the click handler turns any exception into a message box and keeps the
 * dialog open.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using BriroVan.Helpers;
using BriroVan.Integration.Agent.UI.FormSettings;
using BriroVan.OfficeCommon.Resources.Resources;

namespace BriroVan.Integration.Agent.UI
{
    public partial class ConfigForm : Form
    {
        public ConfigForm()
        {
            this.InitializeComponent();
            // Runs after InitializeComponent because ApplyResources there sets the designer texts
            // first, and these localized strings must replace them.
            this.GetStringResource();
            ///Let this after InitializeComponent, or else we would not be able to refresh the properties.
            UISettingManager.Register(this, this.OnSettingManagerEvent, Assembly.GetExecutingAssembly().GetName().Name + "." + this.GetType().Name,
                new Control[] { this.prxUseDefaultCredentials, this.prxUseSystemDefault, this.prxUseSetupScript, this.prxScriptAddress, this.prxUseProxyServer, this.prxAddress, this.prxPort, this.prxExceptions },
                CommandHelper.GetConfigurationFileName());
        }
        /// <summary>
        /// Acts only on AfterGet. The two storage radio buttons share a group box, so they are
        /// normally equal only when neither is checked, for example when the loaded values leave
        /// both off.
        /// </summary>
        public void OnSettingManagerEvent(object sender, UISettingManagerEventArgs e)
        {
            if(
                e.EventType == UISettingManagerEventType.AfterGet
                &&
                this.stgUseDefaultFolder.Checked == this.stgUseSpecificFolder.Checked
                )
            {
                ///Since we have both the access to the file system false
                ///we will reset to the default file system access
                this.stgUseDefaultFolder.Checked = true;
                // The PDF choice is reset to the default program in the same case, unless a
                // program is set.
                if (string.IsNullOrWhiteSpace(this.appPathPdf.Text))
                    this.appUseDefaultPdf.Checked = true;
            }
        }
        /// <summary>
        /// Wired only to the specific-folder button, but selecting the default button unchecks this
        /// one and so also lands here. Clearing the text leaves no stale path in the box once the
        /// default folder is chosen.
        /// </summary>
        private void stgUseSpecificFolder_CheckedChanged(object sender, EventArgs e)
        {
            this.stgSelectedFolder.Enabled = this.stgUseSpecificFolder.Checked;
            this.buttonSelectFolder.Enabled = this.stgUseSpecificFolder.Checked;
            if (!this.stgUseSpecificFolder.Checked)
            {
                this.stgSelectedFolder.Text = string.Empty;
            }
        }
        private void buttonSelectFolder_Click(object sender, EventArgs e)
        {
            // The selected path replaces the text only on OK; cancelling keeps the previous value.
            DialogResult result = this.folderBrowserDialog1.ShowDialog();
            if (result == DialogResult.OK)
            {
                this.stgSelectedFolder.Text = this.folderBrowserDialog1.SelectedPath;
            }
        }
        /// <summary>
        /// Mirrors the folder handler with the opposite sense: the label, box and browse button are
        /// usable only while the default program is off, and turning the default on clears any
        /// chosen path.
        /// </summary>
        private void appUseDefaultPdf_CheckedChanged(object sender, EventArgs e)
        {
            this.lblAppPathPdf.Enabled = !this.appUseDefaultPdf.Checked;
            this.appPathPdf.Enabled = !this.appUseDefaultPdf.Checked;
            this.buttonAppPathPdf.Enabled = !this.appUseDefaultPdf.Checked;
            if (this.appUseDefaultPdf.Checked)
            {
                this.appPathPdf.Text = string.Empty;
            }
        }
        private void buttonAppPathPdf_Click(object sender, EventArgs e)
        {
            // Only OK copies the chosen file name into the box.
            DialogResult result = this.openFileDialog1.ShowDialog();
            if (result == DialogResult.OK)
            {
                this.appPathPdf.Text = this.openFileDialog1.FileName;
            }
        }
        /// <summary>
        /// Checks the folder first, so when both inputs are wrong only the folder error is shown.
        /// Each check throws instead of returning a result, and saveButton_Click shows the message.
        /// </summary>
        private void ValidateForm()
        {
            this.VerifyValidDirectory(this.stgUseSpecificFolder.Checked, this.stgSelectedFolder.Text);
            this.VerifyValidApplication(this.appUseDefaultPdf.Checked, this.appPathPdf.Text, ".pdf");
        }
        private void VerifyValidDirectory(bool enabled, string folderPath)
        {
            // The blank check comes first so an empty path gets StorageFolderNotSpecified rather
            // than StorageFolderNotFound; both checks are skipped when the default folder is
            // selected.
            if (enabled && string.IsNullOrWhiteSpace(folderPath))
            {
                throw new Exception(Resources.LocalizedResources.StorageFolderNotSpecified);
            }
            if (enabled && !Directory.Exists(folderPath))
            {
                throw new Exception(Resources.LocalizedResources.StorageFolderNotFound);
            }
        }
        /// <summary>
        /// Checks run only when the "use default" box is unchecked; useDefault is that box's state.
        /// </summary>
        private void VerifyValidApplication(bool useDefault, string filePath, string extension)
        {
            if (!useDefault && string.IsNullOrWhiteSpace(filePath))
            {
                // The extension, here ".pdf", is inserted into the localized text of both errors.
                throw new Exception(string.Format(Resources.LocalizedResources.FoundEmptyValue, extension));
            }
            if (!useDefault && !IsValidEXEType(filePath))
            {
                throw new Exception(string.Format(Resources.LocalizedResources.AppIsNotEXE, extension));
            }
        }
        /// <summary>
        /// Returns true only when the first two bytes of the file read as "MZ", the signature that
        /// starts a Windows executable.
        /// </summary>
        private bool ContainsEXEHeader(string filePath)
        {
            try
            {
                ///Some softwares block processes using a "block" that prevents other processes for accessing the file.
                ///The default for File.ReadAllBytes is FileShare.Read, this causes an error "<filepath> is being used by another process"
                byte[] readBits;
                int numberOfBytes = 2;
                int effectiveReadBytes = 0;
                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    readBits = new byte[numberOfBytes];
                    // Read may return fewer bytes than asked for; a file of 0 or 1 bytes yields 0
                    // or 1 here, which fails the length comparison below.
                    effectiveReadBytes = stream.Read(readBits, 0, numberOfBytes);
                }
                return numberOfBytes == effectiveReadBytes && Encoding.UTF8.GetString(readBits) == "MZ";
            }
            catch (Exception)
            {
                // A missing, locked or unreadable file counts as not an executable, so the caller
                // reports AppIsNotEXE instead of letting the exception through.
                return false;
            }
        }
        /// <summary>
        /// Length 4 plus a match at index 0 means the extension equals ".exe" ignoring case:
        /// "Reader.EXE" passes, "tool.exe1" gives ".exe1" of length 5 and fails, and a path with no
        /// extension gives an empty string. The file header is read only after the name check
        /// passes.
        /// </summary>
        private bool IsValidEXEType(string filePath)
        {
            string extension = Path.GetExtension(filePath);
            return
                extension.Length == 4
                &&
                extension.IndexOf(".exe", StringComparison.OrdinalIgnoreCase) == 0
                &&
                ContainsEXEHeader(filePath);
        }
        private void SaveUserValues()
        {
            // Depends on the registration made for this form in the constructor.
            UISettingManager.Save(this);
        }
        private void saveButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Validation throws on bad input, so nothing is saved unless both checks pass.
                this.ValidateForm();
                this.SaveUserValues();
                // Setting OK closes the modal dialog; on Mono this is the only place it is set.
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                string caption = Resources.LocalizedResources.InputError;
                MessageBox.Show(ex.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Resetting to None keeps the dialog open on Windows too, where the button's own
                // OK result has already been applied before this handler runs.
                this.DialogResult = DialogResult.None;
            }
        }
        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }
        private void GetStringResource()
        {
            this.Text = Resources.LocalizedResources.Configure;

            this.groupBoxStorage.Text = Resources.LocalizedResources.Storage;
            this.stgUseDefaultFolder.Text = Resources.LocalizedResources.UseDefaultFolder;
            this.stgUseSpecificFolder.Text = Resources.LocalizedResources.UseSpecificFolder;

            this.groupBoxProxy.Text = Resources.LocalizedResources.Proxy;
            this.prxEnableDefaultProxy.Text = Resources.LocalizedResources.EnableDefaultProxy;
            this.prxUseDefaultCredentials.Text = Resources.LocalizedResources.UseDefaultCredentials;
            this.prxUseSystemDefault.Text = Resources.LocalizedResources.UseSystemDefault;
            this.prxUseSetupScript.Text = Resources.LocalizedResources.UseSetupScript;
            this.label1.Text = Resources.LocalizedResources.ScriptAddress;
            this.prxUseProxyServer.Text = Resources.LocalizedResources.UseProxyServer;
            this.label2.Text = Resources.LocalizedResources.Address;
            this.label3.Text = Resources.LocalizedResources.Port;
            this.label4.Text = Resources.LocalizedResources.Exceptions;

            this.groupBoxApplication.Text = Resources.LocalizedResources.Applications;
            this.label5.Text = Resources.LocalizedResources.AssociateFileTypesWithSpecificApplications;

            this.appUseDefaultPdf.Text = Resources.LocalizedResources.UseDefault;
            this.lblAppPathPdf.Text = Resources.LocalizedResources.ExtensionPdf;

            this.groupBox1.Text = Resources.LocalizedResources.Troubleshooting;
            this.tblShowMonitor.Text = Resources.LocalizedResources.ShowTIAWhenDocumentsAreOpened;

            this.saveButton.Text = Resources.LocalizedResources.Save;
            this.cancelButton.Text = Resources.LocalizedResources.Cancel;
        }
    }
}
