// STAND-IN for an Office application, not a real one. What one application (Excel, Word) brings to
// the shared host (HostWindow): its object model and the events it raises, and its document view.
using System;
using System.Windows.Forms;

namespace OfficeHost
{
    public interface IHostedApplication
    {
        /// <summary>
        /// The ribbon id that the add-in's GetCustomUI is asked for, e.g. "Microsoft.Excel.Workbook".
        /// </summary>
        string RibbonId { get; }

        /// <summary>
        /// The active document's view, shown in the middle of the main window.
        /// </summary>
        Control View { get; }

        /// <summary>
        /// The window title.
        /// </summary>
        string Caption { get; }

        /// <summary>
        /// The active document's window: the task panes added for it are shown.
        /// </summary>
        object ActiveWindow { get; }

        /// <summary>
        /// Raised, on any thread, when the caption, the active window or a document changes.
        /// </summary>
        event EventHandler Changed;

        /// <summary>
        /// Creates the object model, on the UI thread, once the main window has its handle.
        /// </summary>
        void Start(HostWindow window);

        /// <summary>
        /// The add-in's services from this application: its Application object and the factory of
        /// its VSTO objects.
        /// </summary>
        object GetService(Type serviceType);

        void New();

        /// <summary>
        /// Opens a file, or a document at its webdav address, and raises the open event.
        /// </summary>
        void Open(string path, bool readOnly);

        void Save();

        /// <summary>
        /// Closes the active document; ask: ask first whether to save its changes. False when it
        /// stayed open.
        /// </summary>
        bool Close(bool ask);
    }
}
