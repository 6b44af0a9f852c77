// Stand-in for the Word application of Microsoft.Office.Interop.Word: its open documents, the active
// window and selection, and the application events that an add-in subscribes. Not a word processor:
// the host program (stubs/OfficeHost) creates it on its UI thread and opens, shows and stores the
// documents. As Word's COM objects: calls from other threads that raise events (Save, Close,
// Activate) run on the host's UI thread, and calls from other threads are refused while a modal
// dialog is open.
using System;
using System.Collections;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    public delegate void ApplicationEvents4_DocumentOpenEventHandler(Document Doc);
    public delegate void ApplicationEvents4_NewDocumentEventHandler(Document Doc);
    public delegate void ApplicationEvents4_DocumentBeforeSaveEventHandler(Document Doc, ref bool SaveAsUI, ref bool Cancel);
    public delegate void ApplicationEvents4_DocumentBeforeCloseEventHandler(Document Doc, ref bool Cancel);

    public class Application
    {
        private readonly UiThread _ui = new UiThread();
        private string _caption;

        /// <summary>
        /// Created on the host's UI thread, which then runs every call that raises events.
        /// </summary>
        internal Application()
        {
            Documents = new Documents();
        }

        public event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
        public event ApplicationEvents4_NewDocumentEventHandler NewDocument;
        public event ApplicationEvents4_DocumentBeforeSaveEventHandler DocumentBeforeSave;
        public event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;

        public Documents Documents { get; private set; }
        public Document ActiveDocument { get; private set; }
        public Window ActiveWindow => ActiveDocument?.ActiveWindow;
        public Selection Selection => ActiveDocument?.Selection;

        /// <summary>
        /// An empty caption gives back the default one.
        /// </summary>
        public string Caption
        {
            get { return string.IsNullOrEmpty(_caption) ? "Word" : _caption; }
            set { _caption = value; OnChanged(); }
        }

        public bool ScreenUpdating { get; set; } = true;
        public string Version => "16.0";
        public bool Visible { get; set; } = true;
        public WdWindowState WindowState { get; set; } = WdWindowState.wdWindowStateNormal;

        /// <summary>
        /// Brings Word's window to the front (the host is told through Changed).
        /// </summary>
        public void Activate()
        {
            OnChanged();
        }

        /// <summary>
        /// The text that Selection.Copy took.
        /// </summary>
        internal string Clipboard { get; set; }

        /// <summary>
        /// The host's part of a save: writes the document to its file. Throws when that fails.
        /// </summary>
        internal Action<Document> Store { get; set; }

        /// <summary>
        /// Raised, on the thread that made it, after any change the host's view shows.
        /// </summary>
        internal event EventHandler Changed;

        /// <summary>
        /// True while the host shows a modal dialog and the caller is not on the host's UI thread:
        /// COM then refuses the call with RPC_E_SERVERCALL_RETRYLATER.
        /// </summary>
        internal bool Busy
        {
            get { return !_ui.IsCurrent && System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList().Any(f => f.Modal); }
        }

        internal void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs an action on Word's UI thread, as COM runs a call from another thread.
        /// </summary>
        internal void OnUiThread(Action action)
        {
            _ui.Run(action);
        }

        /// <summary>
        /// Adds an opened or a new document, makes it active and raises DocumentOpen or NewDocument.
        /// </summary>
        internal void Add(Document document, bool isNew)
        {
            Documents.List.Add(document);
            ActiveDocument = document;
            OnChanged();
            if (isNew) NewDocument?.Invoke(document);
            else DocumentOpen?.Invoke(document);
        }

        internal void Activate(Document document)
        {
            ActiveDocument = document;
            OnChanged();
        }

        internal bool OnBeforeSave(Document document)
        {
            bool saveAsUI = false, cancel = false;
            DocumentBeforeSave?.Invoke(document, ref saveAsUI, ref cancel);
            return !cancel;
        }

        internal bool OnBeforeClose(Document document)
        {
            bool cancel = false;
            DocumentBeforeClose?.Invoke(document, ref cancel);
            return !cancel;
        }

        internal void Remove(Document document)
        {
            Documents.List.Remove(document);
            if (ActiveDocument == document)
            {
                ActiveDocument = Documents.List.Items.LastOrDefault();
            }
            OnChanged();
        }
    }

    public class Documents : IEnumerable
    {
        internal readonly ItemList<Document> List = new ItemList<Document>();

        public int Count => List.Items.Count;

        public IEnumerator GetEnumerator()
        {
            return List.Items.GetEnumerator();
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
            View = new View(document.Application);
        }

        public Document Document { get; private set; }
        public View View { get; private set; }
        public bool Visible { get; set; } = true;
        public WdWindowState WindowState { get; set; } = WdWindowState.wdWindowStateNormal;
    }

    public class View
    {
        private readonly Application _application;
        private WdViewType _type = WdViewType.wdPrintView;

        internal View(Application application)
        {
            _application = application;
        }

        public WdViewType Type
        {
            get { return _type; }
            set { _type = value; _application.OnChanged(); }
        }
    }
}
