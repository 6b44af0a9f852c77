/*
 * Measures download and upload speed against the last document the agent requested. It fetches the
 * document into a temp folder, posts the same file back with the agent's multipart upload, and
 * writes each rate into a label. Any failure ends up in the upload label, and the temp folder is
 * removed whatever happens.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using BriroVan.OfficeCommon.Resources.Resources;
using BriroVan.Web.Interfaces;

namespace BriroVan.Integration.Agent.UI {
    /// <summary>
    /// Tools > Speed test: downloads the last requested document from its server and sends the
    /// same content back as a save, the two transfers the agent makes, and shows their throughput.
    /// </summary>
    public class SpeedTestForm : Form {
        private readonly Label download;
        private readonly Label upload;

        public SpeedTestForm() {
            Text = LocalizedResources.SpeedTest;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(400, 110);

            download = new Label { Location = new Point(12, 12), Size = new Size(376, 20), Name = "download" };
            upload = new Label { Location = new Point(12, 40), Size = new Size(376, 30), Name = "upload" };
            var close = new Button { Text = LocalizedResources.Close, DialogResult = DialogResult.Cancel, Location = new Point(313, 78), Size = new Size(75, 25) };
            Controls.AddRange(new Control[] { download, upload, close });
            CancelButton = close;
            // Starts once the form is visible, so the labels update while the download runs;
            // exceptions are caught inside MeasureAsync.
            Shown += async (s, e) => await MeasureAsync();
        }

        private async Task MeasureAsync() {
            Agent agent = Agent.GetAgent();
            FileMetadata request = agent.GetLastRequest();
            // Without a previous request there is no server address to test against.
            if (request == null) {
                download.Text = LocalizedResources.SpeedTestNoServer;
                return;
            }
            // A random folder lets the file keep the document's own name without clashing with
            // other files.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string file = Path.Combine(folder, request.DocumentName);
            try {
                Directory.CreateDirectory(folder);
                var watch = Stopwatch.StartNew();
                using (HttpResponseMessage response = await agent.Client.GetAsync(request.Url, HttpCompletionOption.ResponseHeadersRead))
                using (Stream content = await response.Content.ReadAsStreamAsync())
                using (var destination = new FileStream(file, FileMode.Create)) {
                    // Checked after the headers arrive and before any copying; a failure status
                    // throws into the catch below.
                    response.EnsureSuccessStatusCode();
                    // Progress<T> runs its callback on the UI thread that created it, so the label
                    // can be set directly.
                    await content.CopyToAsync(destination, 81920, new Progress<long>(bytes => download.Text = Figure(LocalizedResources.DownloadSpeed, bytes, watch)));
                    download.Text = Figure(LocalizedResources.DownloadSpeed, destination.Length, watch);
                }
                agent.LogDebug(download.Text, "SpeedTest");

                // Restarted after the using block has closed the file, so upload time excludes the
                // download and the file is complete and unlocked.
                watch.Restart();
                int statusCode = await agent.Client.UploadMultipartAsync(request.Url, file, false, null, false);
                upload.Text = Figure(LocalizedResources.UploadSpeed, new FileInfo(file).Length, watch) + " (HTTP " + statusCode + ")";
                agent.LogDebug(upload.Text, "SpeedTest");
            }
            catch (Exception ex) {
                upload.Text = ex.Message;
                agent.LogDebug("Speed test failed: " + ex.Message, "SpeedTest");
            }
            finally {
                if (Directory.Exists(folder)) {
                    Directory.Delete(folder, true);
                }
            }
        }

        private static string Figure(string format, long bytes, Stopwatch watch) {
            // Converts bytes to MiB per second, with at least 1 ms of time so it never divides by
            // zero: 5242880 bytes in 2 s gives 2.5. The format receives {0} as the rate and {1} as
            // the byte count.
            return string.Format(format, bytes / 1048576.0 / Math.Max(watch.Elapsed.TotalSeconds, 0.001), bytes);
        }
    }
}
