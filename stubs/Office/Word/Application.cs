// Stand-in for the Word application of Microsoft.Office.Interop.Word: its open documents, the active
// window and selection, and the application events that an add-in subscribes. The host program
// creates it on its UI thread; documents are stand-in Documents (see Document.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;

namespace Microsoft.Office.Interop.Word
{
    public delegate void ApplicationEvents4_DocumentOpenEventHandler(Document Doc);
    public delegate void ApplicationEvents4_NewDocumentEventHandler(Document Doc);
    public delegate void ApplicationEvents4_DocumentBeforeSaveEventHandler(Document Doc, ref bool SaveAsUI, ref bool Cancel);
    public delegate void ApplicationEvents4_DocumentBeforeCloseEventHandler(Document Doc, ref bool Cancel);

    public class Application
    {
        private readonly Thread _uiThread = Thread.CurrentThread;

        public Application()
        {
            Documents = new Documents(this);
        }

        public event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
        public event ApplicationEvents4_NewDocumentEventHandler NewDocument;
        public event ApplicationEvents4_DocumentBeforeSaveEventHandler DocumentBeforeSave;
        public event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;

        /// <summary>
        /// Raised by Activate, for the host to bring its window to the front.
        /// </summary>
        public event EventHandler Activated;

        public Documents Documents { get; private set; }
        public Document ActiveDocument { get; internal set; }

        public Window ActiveWindow
        {
            get { return ActiveDocument?.ActiveWindow; }
        }

        public Selection Selection
        {
            get { return ActiveDocument?.Selection; }
        }

        public string Caption { get; set; } = "Word";
        public bool ScreenUpdating { get; set; } = true;
        public string Version { get; } = "16.0";
        public bool Visible { get; set; } = true;
        public WdWindowState WindowState { get; set; } = WdWindowState.wdWindowStateNormal;

        public void Activate()
        {
            Activated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The session of the http(s) documents' server, as the sign-in of an address gives it.
        /// </summary>
        internal CookieContainer Cookies { get; } = new CookieContainer();

        /// <summary>
        /// The text that Selection.Copy took.
        /// </summary>
        internal string Clipboard { get; set; }

        /// <summary>
        /// True while the host shows a modal dialog and the caller is not on the host's UI thread:
        /// COM then refuses calls with RPC_E_SERVERCALL_RETRYLATER.
        /// </summary>
        internal bool Busy
        {
            get { return Thread.CurrentThread != _uiThread && System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList().Any(f => f.Modal); }
        }

        internal void OnDocumentBeforeSave(Document document, ref bool saveAsUI, ref bool cancel)
        {
            DocumentBeforeSave?.Invoke(document, ref saveAsUI, ref cancel);
        }

        internal void OnDocumentBeforeClose(Document document, ref bool cancel)
        {
            DocumentBeforeClose?.Invoke(document, ref cancel);
        }

        internal void OnDocumentOpen(Document document, bool isNew)
        {
            ActiveDocument = document;
            if (isNew) NewDocument?.Invoke(document);
            else DocumentOpen?.Invoke(document);
        }
    }

    public class Documents : IEnumerable
    {
        private readonly Application _application;
        private readonly List<Document> _documents = new List<Document>();
        private int _created;

        internal Documents(Application application)
        {
            _application = application;
        }

        public int Count
        {
            get { return _documents.Count; }
        }

        /// <summary>
        /// Opens a file or an http(s) address (the document already open there is activated instead).
        /// </summary>
        public Document Open(object FileName, object ConfirmConversions = null, object ReadOnly = null)
        {
            Document document = _documents.FirstOrDefault(d => d.FullName == (string)FileName);
            if (document != null)
            {
                document.Activate();
                return document;
            }
            document = new Document(_application, (string)FileName, Document.Given(ReadOnly) && (bool)ReadOnly);
            _documents.Add(document);
            _application.OnDocumentOpen(document, false);
            return document;
        }

        /// <summary>
        /// A new empty document.
        /// </summary>
        public Document Add(object Template = null)
        {
            var document = new Document(_application, null, false) { Number = ++_created };
            _documents.Add(document);
            _application.OnDocumentOpen(document, true);
            return document;
        }

        internal void Remove(Document document)
        {
            _documents.Remove(document);
            if (_application.ActiveDocument == document) _application.ActiveDocument = _documents.LastOrDefault();
        }

        public IEnumerator GetEnumerator()
        {
            return _documents.ToList().GetEnumerator();
        }
    }

    /// <summary>
    /// A document's window.
    /// </summary>
    public class Window
    {
        internal Window(Document document)
        {
            Document = document;
        }

        public Document Document { get; private set; }
        public View View { get; } = new View();
        public bool Visible { get; set; } = true;
        public WdWindowState WindowState { get; set; } = WdWindowState.wdWindowStateNormal;
    }

    public class View
    {
        public WdViewType Type { get; set; } = WdViewType.wdPrintView;
    }
}
