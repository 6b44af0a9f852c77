// Stand-in for the document of Microsoft.Office.Interop.Word: a plain document kept in memory, not a
// word processor. Its text holds characters and inline pictures (one character each, PictureMark, as
// Word's own Range.Text shows them); bookmarks, hyperlinks and the selection are spans of that text
// that follow each edit. The host program reads and writes the file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Microsoft.Office.Interop.Word
{
    public delegate void DocumentEvents2_CloseEventHandler();

    /// <summary>
    /// The document's own events (a COM event interface, so the event may share Close's name).
    /// </summary>
    public interface DocumentEvents2_Event
    {
        event DocumentEvents2_CloseEventHandler Close;
    }

    public class Document : DocumentEvents2_Event
    {
        internal const char PictureMark = '\u0001';
        internal readonly StringBuilder Chars = new StringBuilder();
        internal readonly List<InlineShape> Pictures = new List<InlineShape>();
        internal readonly List<Bookmark> BookmarkList = new List<Bookmark>();
        internal readonly List<Hyperlink> HyperlinkList = new List<Hyperlink>();
        private readonly string _path;
        private readonly string _name;
        private bool _saved = true;
        private bool _closed;
        private DocumentEvents2_CloseEventHandler _close;

        /// <summary>
        /// fullName is the file or webdav address it was opened from; path and name are its two
        /// parts as Word shows them (an address's name unescaped).
        /// </summary>
        internal Document(Application application, string fullName, string path, string name, bool readOnly)
        {
            Application = application;
            FullName = fullName;
            _path = path;
            _name = name;
            ReadOnly = readOnly;
            Selection = new Selection(this);
            ActiveWindow = new Window(this);
        }

        event DocumentEvents2_CloseEventHandler DocumentEvents2_Event.Close
        {
            add { _close += value; }
            remove { _close -= value; }
        }

        internal string FullName { get; private set; }
        internal Selection Selection { get; private set; }
        internal string Password { get; set; } = "";

        public Application Application { get; private set; }
        public Window ActiveWindow { get; private set; }

        /// <summary>
        /// Throws as a COM proxy does once the document has closed, or while Word shows a modal
        /// dialog and the call comes from another thread.
        /// </summary>
        public string Name
        {
            get
            {
                if (_closed) throw new COMException("The object invoked has disconnected from its clients.", unchecked((int)0x80010108));
                if (Application.Busy) throw new COMException("Call was rejected by callee.", unchecked((int)0x8001010A));
                return _name;
            }
        }

        public string Path
        {
            get { return _path; }
        }

        public bool ReadOnly { get; private set; }

        public bool Saved
        {
            get { return _saved; }
            set { _saved = value; Application.OnChanged(); }
        }

        public WdProtectionType ProtectionType { get; internal set; } = WdProtectionType.wdNoProtection;

        public int CompatibilityMode
        {
            get { return (int)(_name.EndsWith(".doc", StringComparison.OrdinalIgnoreCase) ? WdCompatibilityMode.wdWord2003 : WdCompatibilityMode.wdWord2013); }
        }

        public Bookmarks Bookmarks
        {
            get { return new Bookmarks(this, 0, Chars.Length); }
        }

        public Hyperlinks Hyperlinks
        {
            get { return new Hyperlinks(this, 0, Chars.Length); }
        }

        public InlineShapes InlineShapes
        {
            get { return new InlineShapes(this, 0, Chars.Length); }
        }

        /// <summary>
        /// The notes and comments stories: the stand-in's documents have only the main text.
        /// </summary>
        public Comments Comments { get; } = new Comments();
        public Endnotes Endnotes { get; } = new Endnotes();
        public Footnotes Footnotes { get; } = new Footnotes();

        public Range Content
        {
            get { return Range(); }
        }

        public Range Range(object Start = null, object End = null)
        {
            return new Range(this, Given(Start) ? Convert.ToInt32(Start) : 0, Given(End) ? Convert.ToInt32(End) : Chars.Length);
        }

        public void Activate()
        {
            _ = Name;
            Application.OnUiThread(() => Application.Activate(this));
        }

        /// <summary>
        /// Protecting a protected document, or removing its protection, needs its password.
        /// </summary>
        public void Protect(WdProtectionType Type, object NoReset = null, object Password = null, object UseIRM = null, object EnforceStyleLock = null)
        {
            string password = Given(Password) ? Convert.ToString(Password) : "";
            if (ProtectionType != WdProtectionType.wdNoProtection && password != this.Password)
            {
                throw new COMException("The password is incorrect.");
            }
            ProtectionType = Type;
            this.Password = Type == WdProtectionType.wdNoProtection ? "" : password;
            OnChanged();
        }

        /// <summary>
        /// Removing the protection needs its password; a document without protection refuses it.
        /// </summary>
        public void Unprotect(object Password = null)
        {
            if (ProtectionType == WdProtectionType.wdNoProtection)
            {
                throw new COMException("The document is not protected.");
            }
            Protect(WdProtectionType.wdNoProtection, Password: Password);
        }

        /// <summary>
        /// After DocumentBeforeSave, unless it is cancelled, the host writes the file. A read-only
        /// document can only be saved under another name.
        /// </summary>
        public void Save()
        {
            _ = Name;
            Application.OnUiThread(() =>
            {
                if (!Application.OnBeforeSave(this)) return;
                if (ReadOnly) throw new COMException(_name + " is read-only.");
                Application.Store(this);
                Saved = true;
            });
        }

        /// <summary>
        /// After DocumentBeforeClose, unless it is cancelled: asks to save unsaved changes unless
        /// SaveChanges says, raises Close; the document then leaves Documents and its members throw.
        /// </summary>
        public void Close(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null)
        {
            _ = Name;
            Application.OnUiThread(() =>
            {
                if (!Application.OnBeforeClose(this)) return;
                var save = Given(SaveChanges) ? (WdSaveOptions)Convert.ToInt32(SaveChanges) : WdSaveOptions.wdPromptToSaveChanges;
                if (!_saved && save == WdSaveOptions.wdPromptToSaveChanges)
                {
                    DialogResult answer = MessageBox.Show("Do you want to save the changes to " + _name + "?", Application.Caption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                    if (answer == DialogResult.Cancel) return;
                    save = answer == DialogResult.Yes ? WdSaveOptions.wdSaveChanges : WdSaveOptions.wdDoNotSaveChanges;
                }
                if (!_saved && save == WdSaveOptions.wdSaveChanges)
                {
                    Save();
                    if (!_saved) return;
                }
                _close?.Invoke();
                _closed = true;
                Application.Remove(this);
            });
        }

        internal static bool Given(object value)
        {
            return value != null && !(value is System.Reflection.Missing);
        }

        internal void OnChanged()
        {
            Saved = false;
        }

        /// <summary>
        /// Replaces the characters from start to end with text, in which PictureMark stands for
        /// picture. Spans follow the edit; a bookmark or hyperlink whose characters all go, goes too.
        /// </summary>
        internal void Replace(int start, int end, string text, InlineShape picture = null)
        {
            if (ProtectionType == WdProtectionType.wdAllowOnlyReading)
            {
                throw new COMException("This method or property is not available because the document is protected.");
            }
            lock (Chars)
            {
                int first = Marks(0, start);
                Pictures.RemoveRange(first, Marks(start, end));
                if (picture != null) Pictures.Insert(first, picture);
                Chars.Remove(start, end - start).Insert(start, text);

                int Moved(int x, bool after) => x < start ? x : x > end ? x + text.Length - (end - start) : x == end && (end > start || after) ? start + text.Length : start;
                foreach (Span span in BookmarkList.Select(b => b.Span).Concat(HyperlinkList.Select(h => h.Span)).Concat(new[] { Selection.Span }))
                {
                    bool empty = span.Start == span.End;
                    span.Start = Moved(span.Start, true);
                    span.End = Moved(span.End, empty);
                    span.Gone = !empty && span.Start == span.End;
                }
                BookmarkList.RemoveAll(b => b.Span.Gone);
                HyperlinkList.RemoveAll(h => h.Span.Gone);
            }
            OnChanged();
        }

        internal int Marks(int start, int end)
        {
            int count = 0;
            for (int i = start; i < end; i++) if (Chars[i] == PictureMark) count++;
            return count;
        }
    }
}
