/*
 * A modeless, always-on-top dialog with a message, a 0 to 100 bar and a Cancel button. The caller
 * feeds it percentages through UpdateProgress and closes it with HideProgressBar.
 */
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using BriroVan.OfficeCommon.Resources.Resources;

namespace BriroVan.Integration.Agent.UI {
    /// <summary>
    /// The progress of one download or upload. It shows itself when created; Cancel cancels the
    /// transfer through its token, and HideProgressBar closes it.
    /// </summary>
    public class ProgressBarForm : Form {
        private readonly ProgressBar progressBar;

        public ProgressBarForm(string message, int progress, CancellationTokenSource cancellationTokenSource) {
            Text = LocalizedResources.BriroVan;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            // With no close box, the dialog goes away only when the caller calls HideProgressBar,
            // even after Cancel.
            ControlBox = false;
            TopMost = true;
            ClientSize = new Size(400, 100);

            var label = new Label { Text = message, Location = new Point(12, 12), Size = new Size(376, 20), AutoEllipsis = true };
            progressBar = new ProgressBar { Location = new Point(12, 36), Size = new Size(376, 20), Minimum = 0, Maximum = 100 };
            var cancel = new Button { Text = LocalizedResources.Cancel, Location = new Point(313, 66), Size = new Size(75, 25), Name = "cancel" };
            cancel.Click += (s, e) => {
                // Disabled so that repeated clicks cancel only once; with a null token source the
                // click just disables the button.
                cancel.Enabled = false;
                cancellationTokenSource?.Cancel();
            };
            Controls.AddRange(new Control[] { label, progressBar, cancel });
            UpdateProgress(progress);
            Show();
        }

        public void UpdateProgress(int progress) {
            // Clamped because ProgressBar.Value throws outside Minimum..Maximum: -5 shows 0 and
            // 130 shows 100.
            progressBar.Value = progress < 0 ? 0 : progress > 100 ? 100 : progress;
        }

        public void HideProgressBar() {
            Close();
        }
    }
}
