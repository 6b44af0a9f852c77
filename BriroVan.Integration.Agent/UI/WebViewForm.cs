using System;
using System.Drawing;
using System.Net;
using System.Net.Http;
using System.Windows.Forms;
using BriroVan.OfficeCommon.Resources.Resources;

namespace BriroVan.Integration.Agent.UI {
    /// <summary>
    /// The sign-in dialog. A plain stand-in for a browser window (no browser control runs on
    /// every platform the agent runs on): Sign in requests the server's sign-in address with the
    /// user's Windows credentials, and the session cookies it sets are handed back in Cookies.
    /// </summary>
    public class WebViewForm : Form {
        private readonly string host;
        private readonly Label status;

        public WebViewForm(string message, string host) {
            this.host = host;
            Text = LocalizedResources.SignIn;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            TopMost = true;
            ClientSize = new Size(400, 130);

            var label = new Label { Text = message + Environment.NewLine + host, Location = new Point(12, 12), Size = new Size(376, 40) };
            status = new Label { Location = new Point(12, 60), Size = new Size(376, 30), ForeColor = Color.DarkRed };
            var signIn = new Button { Text = LocalizedResources.SignIn, Location = new Point(232, 95), Size = new Size(75, 25), Name = "signIn" };
            var cancel = new Button { Text = LocalizedResources.Cancel, DialogResult = DialogResult.Cancel, Location = new Point(313, 95), Size = new Size(75, 25) };
            signIn.Click += SignIn_Click;
            Controls.AddRange(new Control[] { label, status, signIn, cancel });
            AcceptButton = signIn;
            CancelButton = cancel;
        }

        /// <summary>
        /// The cookies of a successful sign-in; null before it.
        /// </summary>
        public CookieCollection Cookies { get; private set; }

        private async void SignIn_Click(object sender, EventArgs e) {
            var cookies = new CookieContainer();
            try {
                using (var client = new HttpClient(new HttpClientHandler { CookieContainer = cookies, UseDefaultCredentials = true })) {
                    (await client.GetAsync(host)).EnsureSuccessStatusCode();
                }
                Cookies = cookies.GetCookies(new Uri(host));
                DialogResult = Cookies.Count > 0 ? DialogResult.OK : DialogResult.None;
                status.Text = Cookies.Count > 0 ? "" : LocalizedResources.SignInFailed;
            }
            catch (Exception ex) {
                status.Text = LocalizedResources.SignInFailed + " " + ex.Message;
            }
        }
    }
}
