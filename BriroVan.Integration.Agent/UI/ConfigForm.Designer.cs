namespace BriroVan.Integration.Agent.UI
{
    partial class ConfigForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigForm));
            this.cancelButton = new System.Windows.Forms.Button();
            this.saveButton = new System.Windows.Forms.Button();
            this.groupBoxStorage = new System.Windows.Forms.GroupBox();
            this.stgUseSpecificFolder = new System.Windows.Forms.RadioButton();
            this.stgUseDefaultFolder = new System.Windows.Forms.RadioButton();
            this.buttonSelectFolder = new System.Windows.Forms.Button();
            this.stgSelectedFolder = new System.Windows.Forms.TextBox();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.groupBoxProxy = new System.Windows.Forms.GroupBox();
            this.panel3 = new System.Windows.Forms.Panel();
            this.prxEnableDefaultProxy = new System.Windows.Forms.CheckBox();
            this.prxUseDefaultCredentials = new System.Windows.Forms.CheckBox();
            this.prxUseSystemDefault = new System.Windows.Forms.CheckBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.prxUseProxyServer = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.prxExceptions = new System.Windows.Forms.TextBox();
            this.prxPort = new System.Windows.Forms.TextBox();
            this.prxAddress = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.prxScriptAddress = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.prxUseSetupScript = new System.Windows.Forms.CheckBox();
            this.groupBoxApplication = new System.Windows.Forms.GroupBox();
            this.appUseDefaultPdf = new System.Windows.Forms.CheckBox();
            this.buttonAppPathPdf = new System.Windows.Forms.Button();
            this.appPathPdf = new System.Windows.Forms.TextBox();
            this.lblAppPathPdf = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tblShowMonitor = new System.Windows.Forms.CheckBox();
            this.groupBoxStorage.SuspendLayout();
            this.groupBoxProxy.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.groupBoxApplication.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // saveButton
            // 
            resources.ApplyResources(this.saveButton, "saveButton");
            // Mono closes a modal form as soon as a button sets its DialogResult, before the Click
            // handler has validated the input; the handler sets OK itself once the input is valid.
            this.saveButton.DialogResult = System.Environment.OSVersion.Platform == System.PlatformID.Win32NT ? System.Windows.Forms.DialogResult.OK : System.Windows.Forms.DialogResult.None;
            this.saveButton.Name = "saveButton";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // groupBoxStorage
            // 
            resources.ApplyResources(this.groupBoxStorage, "groupBoxStorage");
            this.groupBoxStorage.Controls.Add(this.stgUseSpecificFolder);
            this.groupBoxStorage.Controls.Add(this.stgUseDefaultFolder);
            this.groupBoxStorage.Controls.Add(this.buttonSelectFolder);
            this.groupBoxStorage.Controls.Add(this.stgSelectedFolder);
            this.groupBoxStorage.Name = "groupBoxStorage";
            this.groupBoxStorage.TabStop = false;
            // 
            // stgUseSpecificFolder
            // 
            resources.ApplyResources(this.stgUseSpecificFolder, "stgUseSpecificFolder");
            this.stgUseSpecificFolder.Name = "stgUseSpecificFolder";
            this.stgUseSpecificFolder.UseVisualStyleBackColor = true;
            this.stgUseSpecificFolder.CheckedChanged += new System.EventHandler(this.stgUseSpecificFolder_CheckedChanged);
            // 
            // stgUseDefaultFolder
            // 
            resources.ApplyResources(this.stgUseDefaultFolder, "stgUseDefaultFolder");
            this.stgUseDefaultFolder.Checked = true;
            this.stgUseDefaultFolder.Name = "stgUseDefaultFolder";
            this.stgUseDefaultFolder.TabStop = true;
            this.stgUseDefaultFolder.UseVisualStyleBackColor = true;
            // 
            // buttonSelectFolder
            // 
            resources.ApplyResources(this.buttonSelectFolder, "buttonSelectFolder");
            this.buttonSelectFolder.Name = "buttonSelectFolder";
            this.buttonSelectFolder.UseVisualStyleBackColor = true;
            this.buttonSelectFolder.Click += new System.EventHandler(this.buttonSelectFolder_Click);
            // 
            // stgSelectedFolder
            // 
            resources.ApplyResources(this.stgSelectedFolder, "stgSelectedFolder");
            this.stgSelectedFolder.Name = "stgSelectedFolder";
            // 
            // openFileDialog1
            // 
            resources.ApplyResources(this.openFileDialog1, "openFileDialog1");
            // 
            // groupBoxProxy
            // 
            resources.ApplyResources(this.groupBoxProxy, "groupBoxProxy");
            this.groupBoxProxy.Controls.Add(this.panel3);
            this.groupBoxProxy.Controls.Add(this.panel2);
            this.groupBoxProxy.Controls.Add(this.panel1);
            this.groupBoxProxy.Name = "groupBoxProxy";
            this.groupBoxProxy.TabStop = false;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.prxEnableDefaultProxy);
            this.panel3.Controls.Add(this.prxUseDefaultCredentials);
            this.panel3.Controls.Add(this.prxUseSystemDefault);
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Name = "panel3";
            // 
            // prxEnableDefaultProxy
            // 
            resources.ApplyResources(this.prxEnableDefaultProxy, "prxEnableDefaultProxy");
            this.prxEnableDefaultProxy.Name = "prxEnableDefaultProxy";
            this.prxEnableDefaultProxy.UseVisualStyleBackColor = true;
            // 
            // prxUseDefaultCredentials
            // 
            resources.ApplyResources(this.prxUseDefaultCredentials, "prxUseDefaultCredentials");
            this.prxUseDefaultCredentials.Name = "prxUseDefaultCredentials";
            this.prxUseDefaultCredentials.UseVisualStyleBackColor = true;
            // 
            // prxUseSystemDefault
            // 
            resources.ApplyResources(this.prxUseSystemDefault, "prxUseSystemDefault");
            this.prxUseSystemDefault.Name = "prxUseSystemDefault";
            this.prxUseSystemDefault.UseVisualStyleBackColor = true;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.prxUseProxyServer);
            this.panel2.Controls.Add(this.label2);
            this.panel2.Controls.Add(this.prxExceptions);
            this.panel2.Controls.Add(this.prxPort);
            this.panel2.Controls.Add(this.prxAddress);
            this.panel2.Controls.Add(this.label3);
            this.panel2.Controls.Add(this.label4);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // prxUseProxyServer
            // 
            resources.ApplyResources(this.prxUseProxyServer, "prxUseProxyServer");
            this.prxUseProxyServer.Name = "prxUseProxyServer";
            this.prxUseProxyServer.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // prxExceptions
            // 
            resources.ApplyResources(this.prxExceptions, "prxExceptions");
            this.prxExceptions.Name = "prxExceptions";
            // 
            // prxPort
            // 
            resources.ApplyResources(this.prxPort, "prxPort");
            this.prxPort.Name = "prxPort";
            // 
            // prxAddress
            // 
            resources.ApplyResources(this.prxAddress, "prxAddress");
            this.prxAddress.Name = "prxAddress";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.prxScriptAddress);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.prxUseSetupScript);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // prxScriptAddress
            // 
            resources.ApplyResources(this.prxScriptAddress, "prxScriptAddress");
            this.prxScriptAddress.Name = "prxScriptAddress";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // prxUseSetupScript
            // 
            resources.ApplyResources(this.prxUseSetupScript, "prxUseSetupScript");
            this.prxUseSetupScript.Name = "prxUseSetupScript";
            this.prxUseSetupScript.UseVisualStyleBackColor = true;
            // 
            // groupBoxApplication
            // 
            resources.ApplyResources(this.groupBoxApplication, "groupBoxApplication");
            this.groupBoxApplication.Controls.Add(this.appUseDefaultPdf);
            this.groupBoxApplication.Controls.Add(this.buttonAppPathPdf);
            this.groupBoxApplication.Controls.Add(this.appPathPdf);
            this.groupBoxApplication.Controls.Add(this.lblAppPathPdf);
            this.groupBoxApplication.Controls.Add(this.label5);
            this.groupBoxApplication.Name = "groupBoxApplication";
            this.groupBoxApplication.TabStop = false;
            // 
            // appUseDefaultPdf
            // 
            resources.ApplyResources(this.appUseDefaultPdf, "appUseDefaultPdf");
            this.appUseDefaultPdf.Checked = true;
            this.appUseDefaultPdf.CheckState = System.Windows.Forms.CheckState.Checked;
            this.appUseDefaultPdf.Name = "appUseDefaultPdf";
            this.appUseDefaultPdf.UseVisualStyleBackColor = true;
            this.appUseDefaultPdf.CheckedChanged += new System.EventHandler(this.appUseDefaultPdf_CheckedChanged);
            // 
            // buttonAppPathPdf
            // 
            resources.ApplyResources(this.buttonAppPathPdf, "buttonAppPathPdf");
            this.buttonAppPathPdf.Name = "buttonAppPathPdf";
            this.buttonAppPathPdf.UseVisualStyleBackColor = true;
            this.buttonAppPathPdf.Click += new System.EventHandler(this.buttonAppPathPdf_Click);
            // 
            // appPathPdf
            // 
            resources.ApplyResources(this.appPathPdf, "appPathPdf");
            this.appPathPdf.Name = "appPathPdf";
            // 
            // lblAppPathPdf
            // 
            resources.ApplyResources(this.lblAppPathPdf, "lblAppPathPdf");
            this.lblAppPathPdf.Name = "lblAppPathPdf";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.tblShowMonitor);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // tblShowMonitor
            // 
            resources.ApplyResources(this.tblShowMonitor, "tblShowMonitor");
            this.tblShowMonitor.Name = "tblShowMonitor";
            this.tblShowMonitor.UseVisualStyleBackColor = true;
            // 
            // ConfigForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBoxApplication);
            this.Controls.Add(this.groupBoxProxy);
            this.Controls.Add(this.groupBoxStorage);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "ConfigForm";
            this.groupBoxStorage.ResumeLayout(false);
            this.groupBoxStorage.PerformLayout();
            this.groupBoxProxy.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.groupBoxApplication.ResumeLayout(false);
            this.groupBoxApplication.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button saveButton;
        private System.Windows.Forms.GroupBox groupBoxStorage;
        private System.Windows.Forms.Button buttonSelectFolder;
        private System.Windows.Forms.TextBox stgSelectedFolder;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.GroupBox groupBoxProxy;
        private System.Windows.Forms.GroupBox groupBoxApplication;
        private System.Windows.Forms.CheckBox prxEnableDefaultProxy;
        private System.Windows.Forms.CheckBox prxUseSystemDefault;
        private System.Windows.Forms.CheckBox prxUseDefaultCredentials;
        private System.Windows.Forms.TextBox prxExceptions;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox prxPort;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox prxAddress;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox prxUseProxyServer;
        private System.Windows.Forms.Button buttonAppPathPdf;
        private System.Windows.Forms.TextBox appPathPdf;
        private System.Windows.Forms.Label lblAppPathPdf;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox prxScriptAddress;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox prxUseSetupScript;
        private System.Windows.Forms.CheckBox appUseDefaultPdf;
        private System.Windows.Forms.RadioButton stgUseSpecificFolder;
        private System.Windows.Forms.RadioButton stgUseDefaultFolder;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox tblShowMonitor;
    }
}
