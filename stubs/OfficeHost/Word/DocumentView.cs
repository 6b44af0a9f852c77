// STAND-IN for Word's document window, not a word processor: the active document's text, each picture
// shown as one character (■, or □ while its font is hidden), and a line with the selected picture's
// text and link. The user types, selects text or a picture's character, and switches between Print
// Layout and Read Mode (in which, as in Word, the text cannot be edited).
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;

namespace OfficeHost.Word
{
    public class DocumentView : UserControl
    {
        private readonly TextBox _text = new TextBox { Multiline = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical, HideSelection = false, Font = new System.Drawing.Font(FontFamily.GenericSansSerif, 11) };
        private readonly ToolStripButton _print = new ToolStripButton("Print Layout");
        private readonly ToolStripButton _read = new ToolStripButton("Read Mode");
        private readonly ToolStripLabel _picture = new ToolStripLabel();
        private Microsoft.Office.Interop.Word.Application _application;
        private string _shown = "";
        private bool _showing;
        private bool _showPosted;

        public DocumentView()
        {
            var status = new ToolStrip { Dock = DockStyle.Bottom };
            status.Items.AddRange(new ToolStripItem[] { _print, _read, new ToolStripSeparator(), _picture });
            _print.Click += (s, e) => Document.ActiveWindow.View.Type = WdViewType.wdPrintView;
            _read.Click += (s, e) => Document.ActiveWindow.View.Type = WdViewType.wdReadingView;
            _text.TextChanged += (s, e) => { if (!_showing) Edit(); };
            _text.MouseUp += (s, e) => SelectInDocument();
            _text.KeyUp += (s, e) => SelectInDocument();
            Controls.Add(_text);
            Controls.Add(status);
        }

        private Document Document => _application?.ActiveDocument;

        internal void Show(Microsoft.Office.Interop.Word.Application application)
        {
            _application = application;
            _application.Changed += (sender, e) =>
            {
                if (!IsHandleCreated || _showPosted) return;
                _showPosted = true;
                BeginInvoke(new MethodInvoker(ShowDocument));
            };
            ShowDocument();
        }

        /// <summary>
        /// Shows the active document as it is now.
        /// </summary>
        private void ShowDocument()
        {
            _showPosted = false;
            _showing = true;
            Document document = Document;
            _text.Enabled = _print.Enabled = _read.Enabled = document != null;
            _picture.Text = "";
            _shown = "";
            if (document != null)
            {
                lock (document.Chars)
                {
                    int picture = 0;
                    _shown = new string(document.Chars.ToString().Select(c => c != Document.PictureMark ? c : document.Pictures[picture++].Hidden ? '□' : '■').ToArray());
                }
                bool reading = document.ActiveWindow.View.Type == WdViewType.wdReadingView;
                _text.ReadOnly = _read.Checked = reading;
                _print.Checked = !reading;
                InlineShapes selected = document.Selection.Range.InlineShapes;
                if (selected.Count == 1) _picture.Text = selected[1].AlternativeText + "  " + selected[1].Hyperlink?.Address;
            }
            if (_text.Text != _shown) _text.Text = _shown;
            if (document != null) _text.Select(document.Selection.Start, document.Selection.End - document.Selection.Start);
            _showing = false;
        }

        /// <summary>
        /// The user's edit: what changed between the unchanged start and end goes into the document.
        /// </summary>
        private void Edit()
        {
            string now = _text.Text;
            int start = 0;
            while (start < now.Length && start < _shown.Length && now[start] == _shown[start]) start++;
            int end = 0;
            while (end < now.Length - start && end < _shown.Length - start && now[now.Length - 1 - end] == _shown[_shown.Length - 1 - end]) end++;
            try
            {
                Document.Range(start, _shown.Length - end).Text = now.Substring(start, now.Length - end - start);
                _shown = now;
                SelectInDocument();
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                // A document protected for reading refuses the edit: it is shown as it is.
                ShowDocument();
                MessageBox.Show(this, e.Message, _application.Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void SelectInDocument()
        {
            if (!_showing && Document != null) Document.Range(_text.SelectionStart, _text.SelectionStart + _text.SelectionLength).Select();
        }
    }
}
