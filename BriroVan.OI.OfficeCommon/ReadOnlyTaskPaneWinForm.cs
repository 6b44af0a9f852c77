using System;
using System.Windows.Forms;

namespace BriroVan.OI.OfficeCommon
{
    /// <summary>
    /// The task pane that tells the user a workpaper is open read-only. OfficeTaskPane is the pane
    /// Office shows it in.
    /// </summary>
    public class ReadOnlyTaskPaneWinForm : UserControl
    {
        private readonly Label _message;

        /// <summary>
        /// message may hold {0}, which is filled with the document's name.
        /// </summary>
        public ReadOnlyTaskPaneWinForm(string name, string message)
        {
            _message = new Label { Dock = DockStyle.Fill, Padding = new Padding(8) };
            Controls.Add(_message);
            UpdateMessage(String.Format(message, name));
        }

        public Microsoft.Office.Tools.CustomTaskPane OfficeTaskPane { get; set; }

        public void ShowHideCustomTaskPane(bool show)
        {
            if (OfficeTaskPane != null)
            {
                OfficeTaskPane.Visible = show;
            }
        }

        public void UpdateMessage(string message)
        {
            _message.Text = message;
        }
    }
}
