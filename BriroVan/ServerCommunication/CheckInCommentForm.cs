/*
 * Builds the check-in dialog in code and, when the user confirms, marks the document's metadata
 * for check-in. OK both carries DialogResult.OK, which ends a modal ShowDialog with that result,
 * and runs Ok_Click, so the metadata is saved before the caller gets the result; Cancel only sets
 * its result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BriroVan.OfficeCommon.Resources.Resources;
using BriroVan.Web.Interfaces;

namespace BriroVan.OfficeCommon.Resources
{
    /// <summary>
    /// Asks for the check-in comment of a document that the integration agent manages. OK writes
    /// the request into the document's .json metadata, where the agent picks it up; Cancel
    /// leaves the metadata as it is.
    /// </summary>
    public class CheckInCommentForm : Form
    {
        private readonly string _documentPath;
        private readonly TextBox _comment;

        public CheckInCommentForm(string documentPath)
        {
            _documentPath = documentPath;

            Text = LocalizedResources.CheckIn;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(400, 180);

            var label = new Label { Text = LocalizedResources.CheckInCommentLabel, Location = new Point(12, 12), AutoSize = true };
            _comment = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Location = new Point(12, 34), Size = new Size(376, 100) };
            var ok = new Button { Text = LocalizedResources.CheckIn, DialogResult = DialogResult.OK, Location = new Point(232, 144), Size = new Size(75, 25) };
            var cancel = new Button { Text = LocalizedResources.Cancel, DialogResult = DialogResult.Cancel, Location = new Point(313, 144), Size = new Size(75, 25) };
            ok.Click += Ok_Click;
            Controls.AddRange(new Control[] { label, _comment, ok, cancel });
            // Enter presses OK, even inside the comment box, because a multiline TextBox that does
            // not accept returns passes Enter on to the form; Escape presses Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private void Ok_Click(object sender, EventArgs e)
        {
            // The metadata file is the document path with the json extension appended. Only the
            // three fields below are changed, and the same loaded object is passed back to
            // SaveMetadata.
            FileMetadata metadata = FileMetadataHelper.LoadMetadata(_documentPath + FileMetadataHelper.jsonext);
            metadata.CheckInRequested = true;
            metadata.CheckInComment = _comment.Text;
            // A ClearCheckOutRequested flag already set in the file is turned off in the same
            // save.
            metadata.ClearCheckOutRequested = false;
            FileMetadataHelper.SaveMetadata(metadata, false);
        }
    }
}
