// Stand-in for the Excel application object of Microsoft.Office.Interop.Excel (the Excel PIA). Not a
// spreadsheet program: workbooks are kept in memory by the host program (stubs/OfficeHost), with the
// members the add-in uses and the behaviour of Excel's COM objects it relies on (1-based collections,
// enumerations that tolerate changes, calls from other threads run on Excel's UI thread, members of a
// closed workbook that throw).
using System;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public delegate void WorkbookEventHandler(Workbook Wb);
    public delegate void WorkbookBeforeSaveEventHandler(Workbook Wb, bool SaveAsUI, ref bool Cancel);
    public delegate void WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);

    public class Application
    {
        private readonly UiThread _ui = new UiThread();
        private string _caption;
        private bool _interactive = true;

        /// <summary>
        /// Created on the host's UI thread, which then runs every call that raises events.
        /// </summary>
        internal Application(int hwnd)
        {
            Hwnd = hwnd;
            Workbooks = new Workbooks();
        }

        public event WorkbookEventHandler WorkbookOpen;
        public event WorkbookEventHandler NewWorkbook;
        public event WorkbookBeforeSaveEventHandler WorkbookBeforeSave;
        public event WorkbookBeforeCloseEventHandler WorkbookBeforeClose;

        public Workbooks Workbooks { get; private set; }
        public Workbook ActiveWorkbook { get; private set; }
        public Window ActiveWindow => ActiveWorkbook?.Windows[1];
        public Range ActiveCell => ActiveWorkbook?.ActiveWorksheet.ActiveCell;

        /// <summary>
        /// The selected cells (a Range) or the selected picture (a Picture).
        /// </summary>
        public dynamic Selection => ActiveWorkbook?.Selection;

        /// <summary>
        /// An empty caption gives back the default one.
        /// </summary>
        public string Caption
        {
            get { return string.IsNullOrEmpty(_caption) ? "Excel" : _caption; }
            set { _caption = value; OnChanged(); }
        }

        public XlCutCopyMode CutCopyMode { get; set; }
        public int Hwnd { get; private set; }

        /// <summary>
        /// Excel refuses this while a cell is being edited.
        /// </summary>
        public bool Interactive
        {
            get { return _interactive; }
            set
            {
                if (CellEditing) throw new COMException("Excel is editing a cell.", unchecked((int)0x800AC472));
                _interactive = value;
            }
        }

        public bool ScreenUpdating { get; set; } = true;
        public string Version => "16.0";
        public bool Visible { get; set; } = true;
        public XlWindowState WindowState { get; set; } = XlWindowState.xlNormal;

        /// <summary>
        /// Set by the host while the user edits a cell.
        /// </summary>
        internal bool CellEditing { get; set; }

        /// <summary>
        /// The host's view: the picture or cell at a screen point, or null.
        /// </summary>
        internal Func<int, int, object> ObjectFromPoint { get; set; }

        /// <summary>
        /// The host's part of a save: writes the workbook to its file. Throws when that fails.
        /// </summary>
        internal Action<Workbook> Store { get; set; }

        /// <summary>
        /// Raised, on the thread that made it, after any change the host's view shows.
        /// </summary>
        internal event EventHandler Changed;

        internal void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs an action on Excel's UI thread, as COM runs a call from another thread.
        /// </summary>
        internal void OnUiThread(Action action)
        {
            _ui.Run(action);
        }

        /// <summary>
        /// Adds an opened or a new workbook, makes it active and raises WorkbookOpen or NewWorkbook.
        /// </summary>
        internal void Add(Workbook workbook, bool isNew)
        {
            Workbooks.List.Add(workbook);
            ActiveWorkbook = workbook;
            OnChanged();
            (isNew ? NewWorkbook : WorkbookOpen)?.Invoke(workbook);
        }

        internal void Activate(Workbook workbook)
        {
            ActiveWorkbook = workbook;
            OnChanged();
        }

        internal bool OnBeforeSave(Workbook workbook)
        {
            bool cancel = false;
            WorkbookBeforeSave?.Invoke(workbook, false, ref cancel);
            return !cancel;
        }

        internal bool OnBeforeClose(Workbook workbook)
        {
            bool cancel = false;
            WorkbookBeforeClose?.Invoke(workbook, ref cancel);
            return !cancel;
        }

        internal void Remove(Workbook workbook)
        {
            Workbooks.List.Remove(workbook);
            if (ActiveWorkbook == workbook)
            {
                ActiveWorkbook = Workbooks.List.Items.LastOrDefault();
            }
            OnChanged();
        }
    }

    public class Workbooks : IEnumerable
    {
        internal readonly ItemList<Workbook> List = new ItemList<Workbook>();

        public int Count => List.Items.Count;

        public IEnumerator GetEnumerator()
        {
            return List.Items.GetEnumerator();
        }
    }
}
