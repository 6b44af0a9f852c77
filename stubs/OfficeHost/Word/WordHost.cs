// STAND-IN for Word, not a word processor: Word's part in the host. It keeps the open documents in the
// object model of stubs/Office/Word, reads and writes their files (DocumentFile, through the shared
// DocumentStore), raises Word's application events and shows the active document.
using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;

namespace OfficeHost.Word
{
    public class WordHost : IHostedApplication
    {
        private readonly DocumentStore _store = new DocumentStore();
        private readonly DocumentView _view = new DocumentView();
        private int _newDocuments;

        public event EventHandler Changed;

        public Microsoft.Office.Interop.Word.Application Application { get; private set; }

        public string RibbonId => "Microsoft.Word.Document";
        public Control View => _view;
        public object ActiveWindow => Application.ActiveWindow;

        public string Caption
        {
            get
            {
                Document document = Application.ActiveDocument;
                return document == null ? Application.Caption : document.Name + (document.ReadOnly ? " [Read-Only]" : "") + " - " + Application.Caption;
            }
        }

        public void Start(HostWindow window)
        {
            Application = new Microsoft.Office.Interop.Word.Application();
            Application.Store = document => _store.Write(document.FullName, DocumentFile.Write(document));
            Application.Changed += (sender, e) => Changed?.Invoke(this, EventArgs.Empty);
            _view.Show(Application);
        }

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(Microsoft.Office.Interop.Word.Application) ? Application : null;
        }

        public void New()
        {
            string name = "Document" + ++_newDocuments;
            Application.Add(DocumentFile.Read(Application, "", "", name, new byte[0], false), true);
        }

        public void Open(string path, bool readOnly)
        {
            string name = DocumentStore.SplitPath(path, out string folder);
            Document document = DocumentFile.Read(Application, path, folder, name, _store.Read(path), readOnly || _store.IsReadOnly(path));
            Application.Add(document, false);
        }

        public void Save()
        {
            Application.ActiveDocument?.Save();
        }

        /// <summary>
        /// Word itself asks whether to save the changes (ask), or drops them.
        /// </summary>
        public bool Close(bool ask)
        {
            Document document = Application.ActiveDocument;
            if (document == null) return true;
            document.Close(ask ? null : (object)WdSaveOptions.wdDoNotSaveChanges);
            return Application.ActiveDocument != document;
        }
    }
}
