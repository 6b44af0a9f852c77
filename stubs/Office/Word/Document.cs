// Stand-in for the document of Microsoft.Office.Interop.Word: a plain document kept in memory, not a
// word processor. Its text holds characters and inline pictures (one character each, PictureMark, as
// Word's own Range.Text shows them); bookmarks, hyperlinks and the selection are spans of that text
// that follow each edit. Open reads and Save writes a plain XML file, at a local path or at an
// http(s) address (GET and PUT, with the session cookie that the address's own sign-in gives).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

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
        private readonly string _fullName;
        private string _password = "";
        private bool _closed;
        private DocumentEvents2_CloseEventHandler _close;

        /// <summary>
        /// Opens fullName (a path or an http(s) address), or makes a new empty document when it is null.
        /// </summary>
        internal Document(Application application, string fullName, bool readOnly)
        {
            Application = application;
            _fullName = fullName;
            ReadOnly = readOnly || (fullName != null && !IsWeb && new FileInfo(fullName).IsReadOnly);
            Selection = new Selection(this);
            ActiveWindow = new Window(this);
            if (fullName != null)
            {
                Load(IsWeb ? Transfer("GET", null) : File.ReadAllBytes(fullName));
            }
            Saved = true;
        }

        event DocumentEvents2_CloseEventHandler DocumentEvents2_Event.Close
        {
            add { _close += value; }
            remove { _close -= value; }
        }

        /// <summary>
        /// Raised after every change, on the thread that made it (for the host's view).
        /// </summary>
        public event EventHandler Changed;

        public Application Application { get; private set; }
        public Window ActiveWindow { get; private set; }
        internal Selection Selection { get; private set; }
        internal int Number { get; set; }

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
                return _fullName == null ? "Document" + Number : _fullName.Substring(_fullName.LastIndexOfAny(Separators) + 1);
            }
        }

        /// <summary>
        /// The folder or the address without the name, as Word gives it; "" for a new document.
        /// </summary>
        public string Path
        {
            get { return _fullName == null ? "" : _fullName.Substring(0, Math.Max(_fullName.LastIndexOfAny(Separators), 0)); }
        }

        public string FullName
        {
            get { return _fullName ?? Name; }
        }

        public bool ReadOnly { get; private set; }
        public bool Saved { get; set; }
        public WdProtectionType ProtectionType { get; private set; } = WdProtectionType.wdNoProtection;

        public int CompatibilityMode
        {
            get { return (int)(FullName.EndsWith(".doc", StringComparison.OrdinalIgnoreCase) ? WdCompatibilityMode.wdWord2003 : WdCompatibilityMode.wdWord2013); }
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
            Application.ActiveDocument = this;
        }

        /// <summary>
        /// Protecting a protected document, or removing its protection, needs its password.
        /// </summary>
        public void Protect(WdProtectionType Type, object NoReset = null, object Password = null, object UseIRM = null, object EnforceStyleLock = null)
        {
            string password = Given(Password) ? Convert.ToString(Password) : "";
            if (ProtectionType != WdProtectionType.wdNoProtection && password != _password)
            {
                throw new COMException("The password is incorrect.");
            }
            ProtectionType = Type;
            _password = Type == WdProtectionType.wdNoProtection ? "" : password;
            OnChanged();
        }

        /// <summary>
        /// Raises DocumentBeforeSave, then writes the file (or PUTs it to its address).
        /// </summary>
        public void Save()
        {
            _ = Name;
            bool saveAsUI = false, cancel = false;
            Application.OnDocumentBeforeSave(this, ref saveAsUI, ref cancel);
            if (cancel) return;
            if (ReadOnly || _fullName == null) throw new COMException(Name + " is read-only or has never been saved: Save As is not part of this stand-in.");
            byte[] content = Encoding.UTF8.GetBytes(Serialize());
            if (IsWeb) Transfer("PUT", content);
            else File.WriteAllBytes(_fullName, content);
            Saved = true;
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises DocumentBeforeClose; asks to save unsaved changes unless SaveChanges says; raises
        /// Close; the document then leaves Documents and its members throw.
        /// </summary>
        public void Close(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null)
        {
            _ = Name;
            bool cancel = false;
            Application.OnDocumentBeforeClose(this, ref cancel);
            var save = Given(SaveChanges) ? (WdSaveOptions)Convert.ToInt32(SaveChanges) : WdSaveOptions.wdPromptToSaveChanges;
            if (!cancel && !Saved && save == WdSaveOptions.wdPromptToSaveChanges)
            {
                DialogResult answer = MessageBox.Show("Do you want to save the changes to " + Name + "?", "Word", MessageBoxButtons.YesNoCancel);
                cancel = answer == DialogResult.Cancel;
                save = answer == DialogResult.Yes ? WdSaveOptions.wdSaveChanges : WdSaveOptions.wdDoNotSaveChanges;
            }
            if (cancel) return;
            if (!Saved && save == WdSaveOptions.wdSaveChanges) Save();
            _close?.Invoke();
            _closed = true;
            Application.Documents.Remove(this);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        internal bool IsWeb
        {
            get { return _fullName.StartsWith("http:", StringComparison.OrdinalIgnoreCase) || _fullName.StartsWith("https:", StringComparison.OrdinalIgnoreCase); }
        }

        private static readonly char[] Separators = { '/', '\\' };

        internal static bool Given(object value)
        {
            return value != null && !(value is System.Reflection.Missing);
        }

        internal void OnChanged()
        {
            Saved = false;
            Changed?.Invoke(this, EventArgs.Empty);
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

        private byte[] Transfer(string method, byte[] body)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(_fullName);
                request.Method = method;
                request.CookieContainer = Application.Cookies;
                if (body != null)
                {
                    using (Stream stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
                }
                using (WebResponse response = request.GetResponse())
                using (var content = new MemoryStream())
                {
                    response.GetResponseStream().CopyTo(content);
                    return content.ToArray();
                }
            }
            catch (WebException e)
            {
                throw new COMException((body == null ? "Word could not open " : "Word could not save ") + _fullName + ": " + e.Message);
            }
        }

        /// <summary>
        /// The plain file: &lt;document&gt; with text and picture parts in order, then bookmarks and
        /// hyperlinks by character position. Any other file opens as plain text.
        /// </summary>
        private void Load(byte[] content)
        {
            string text = Encoding.UTF8.GetString(content);
            if (!text.StartsWith("<document"))
            {
                Chars.Append(text.Replace(PictureMark.ToString(), ""));
                return;
            }
            XElement document = XElement.Parse(text, LoadOptions.PreserveWhitespace);
            ProtectionType = (WdProtectionType)(int)document.Attribute("protection");
            _password = (string)document.Attribute("password");
            foreach (XElement part in document.Elements())
            {
                int start = (int?)part.Attribute("start") ?? 0, end = (int?)part.Attribute("end") ?? 0;
                switch (part.Name.LocalName)
                {
                    case "text":
                        Chars.Append(part.Value);
                        break;
                    case "picture":
                        Pictures.Add(new InlineShape(this, Convert.FromBase64String(part.Value)) { AlternativeText = (string)part.Attribute("alt"), Hidden = (bool)part.Attribute("hidden") });
                        Chars.Append(PictureMark);
                        break;
                    case "bookmark":
                        BookmarkList.Add(new Bookmark(this, (string)part.Attribute("name"), start, end));
                        break;
                    case "hyperlink":
                        HyperlinkList.Add(new Hyperlink(this, start, end) { Address = (string)part.Attribute("address"), SubAddress = (string)part.Attribute("subaddress"), ScreenTip = (string)part.Attribute("screentip") });
                        break;
                }
            }
        }

        private string Serialize()
        {
            var document = new XElement("document", new XAttribute("protection", (int)ProtectionType), new XAttribute("password", _password));
            lock (Chars)
            {
                string[] parts = Chars.ToString().Split(PictureMark);
                for (int i = 0; i < parts.Length; i++)
                {
                    if (parts[i].Length > 0) document.Add(new XElement("text", parts[i]));
                    if (i < Pictures.Count) document.Add(new XElement("picture", new XAttribute("alt", Pictures[i].AlternativeText ?? ""), new XAttribute("hidden", Pictures[i].Hidden), Convert.ToBase64String(Pictures[i].Picture)));
                }
                document.Add(BookmarkList.Select(b => new XElement("bookmark", new XAttribute("name", b.Name), new XAttribute("start", b.Span.Start), new XAttribute("end", b.Span.End))));
                document.Add(HyperlinkList.Select(h => new XElement("hyperlink", new XAttribute("start", h.Span.Start), new XAttribute("end", h.Span.End),
                    new XAttribute("address", h.Address ?? ""), new XAttribute("subaddress", h.SubAddress ?? ""), new XAttribute("screentip", h.ScreenTip ?? ""))));
            }
            var file = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(file, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true, NewLineHandling = NewLineHandling.Entitize }))
            {
                document.WriteTo(writer);
            }
            return file.ToString();
        }
    }
}
