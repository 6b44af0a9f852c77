// Stand-in for the workbook objects of Microsoft.Office.Interop.Excel (the Excel PIA): a workbook, its
// sheets, names and window, in memory. The host program reads and writes the file.
using System;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public class Workbook
    {
        private readonly Application _application;
        private readonly string _path;
        private readonly string _name;
        private readonly Window _window;
        private bool _saved = true;
        private bool _closed;
        private bool _inactiveListBorderVisible = true;

        /// <summary>
        /// fullName is the file or webdav address it was opened from; path and name are its two
        /// parts as Excel shows them (an address's name unescaped).
        /// </summary>
        internal Workbook(Application application, string fullName, string path, string name, bool readOnly)
        {
            _application = application;
            FullName = fullName;
            _path = path;
            _name = name;
            ReadOnly = readOnly;
            _window = new Window(this);
            Names = new Names(this);
            Worksheets = new Sheets();
        }

        internal string FullName { get; private set; }
        internal Worksheet ActiveWorksheet { get; private set; }

        /// <summary>
        /// The selected cells (a Range) or picture (a Picture) of this workbook's window.
        /// </summary>
        internal object Selection { get; private set; }

        /// <summary>
        /// Raised when the workbook closes, while its objects still work.
        /// </summary>
        internal event EventHandler Closing;

        public Application Application => Live(_application);
        public string Name => Live(_name);
        public string Path => Live(_path);
        public bool ReadOnly { get; private set; }
        public Names Names { get; private set; }
        public Sheets Worksheets { get; private set; }
        public Windows Windows => new Windows(Live(_window));
        public dynamic ActiveSheet => Live(ActiveWorksheet);

        /// <summary>
        /// True for a workbook in the Excel 97-2003 file format.
        /// </summary>
        public bool Excel8CompatibilityMode => _name.EndsWith(".xls", StringComparison.OrdinalIgnoreCase);

        public bool Saved
        {
            get { return Live(_saved); }
            set { _saved = Live(value); _application.OnChanged(); }
        }

        /// <summary>
        /// Excel refuses to change this while it is busy with a modal dialog.
        /// </summary>
        public bool InactiveListBorderVisible
        {
            get { return _inactiveListBorderVisible; }
            set
            {
                if (System.Windows.Forms.Application.OpenForms.Cast<Form>().Any(f => f.Modal))
                {
                    throw new COMException("Excel is busy.", -2146777998);
                }
                _inactiveListBorderVisible = value;
            }
        }

        public void Activate()
        {
            Live(this);
            _application.OnUiThread(() => _application.Activate(this));
        }

        /// <summary>
        /// After WorkbookBeforeSave, unless it is cancelled, the host writes the file. A read-only
        /// workbook can only be saved under another name.
        /// </summary>
        public void Save()
        {
            Live(this);
            _application.OnUiThread(() =>
            {
                if (!_application.OnBeforeSave(this)) return;
                if (ReadOnly) throw new COMException(_name + " is read-only.", unchecked((int)0x800A03EC));
                _application.Store(this);
                Saved = true;
            });
        }

        /// <summary>
        /// After WorkbookBeforeClose, unless it is cancelled. SaveChanges true saves first; otherwise
        /// changes are dropped.
        /// </summary>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            Live(this);
            _application.OnUiThread(() =>
            {
                if (!_application.OnBeforeClose(this)) return;
                if (SaveChanges is bool save && save && !_saved) Save();
                Closing?.Invoke(this, EventArgs.Empty);
                _closed = true;
                _application.Remove(this);
            });
        }

        internal Worksheet AddSheet(string name)
        {
            var sheet = new Worksheet(this, name);
            Worksheets.List.Add(sheet);
            if (ActiveWorksheet == null) Select(sheet.ActiveCell);
            return sheet;
        }

        internal void Activate(Worksheet sheet)
        {
            Select(sheet.ActiveCell);
        }

        /// <summary>
        /// Selects cells (the first becomes their sheet's active cell) or a picture, and activates
        /// their sheet.
        /// </summary>
        internal void Select(object selection)
        {
            if (selection is Range range)
            {
                ActiveWorksheet = range.Worksheet;
                range.Worksheet.ActiveCell = range.Cell(1, 1);
            }
            else if (selection is Picture picture)
            {
                ActiveWorksheet = picture.Shape.Sheet;
            }
            Selection = selection;
            _application.OnChanged();
        }

        /// <summary>
        /// Marks a change that the next save writes.
        /// </summary>
        internal void Touch()
        {
            Saved = false;
        }

        /// <summary>
        /// A closed workbook's members throw, as those of a released COM object.
        /// </summary>
        private T Live<T>(T value)
        {
            if (_closed) throw new InvalidComObjectException("The workbook has been closed.");
            return value;
        }
    }

    public class Sheets : IEnumerable
    {
        internal readonly ItemList<Worksheet> List = new ItemList<Worksheet>();

        public IEnumerator GetEnumerator()
        {
            return List.Items.GetEnumerator();
        }
    }

    /// <summary>
    /// A defined name of a workbook. An interface, as in the PIA, because it has a member of its own name.
    /// </summary>
    public interface Name
    {
        string Name { get; set; }
        Range RefersToRange { get; }
    }

    public class Names : IEnumerable
    {
        private readonly Workbook _workbook;
        internal readonly ItemList<DefinedName> List = new ItemList<DefinedName>();

        internal Names(Workbook workbook)
        {
            _workbook = workbook;
        }

        /// <summary>
        /// RefersTo is a Range. A name that exists (ignoring case) is given the new range.
        /// </summary>
        public Name Add(object Name = null, object RefersTo = null)
        {
            var range = (Range)RefersTo;
            DefinedName name = List.Items.FirstOrDefault(n => string.Equals(n.Name, (string)Name, StringComparison.OrdinalIgnoreCase));
            if (name == null)
            {
                List.Add(name = new DefinedName(_workbook, (string)Name, range));
            }
            name.RefersToRange = range;
            _workbook.Touch();
            return name;
        }

        public IEnumerator GetEnumerator()
        {
            return List.Items.GetEnumerator();
        }
    }

    internal class DefinedName : Name
    {
        private readonly Workbook _workbook;
        private string _name;

        internal DefinedName(Workbook workbook, string name, Range range)
        {
            _workbook = workbook;
            _name = name;
            RefersToRange = range;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; _workbook.Touch(); }
        }

        public Range RefersToRange { get; internal set; }
    }

    public class Windows
    {
        private readonly Window _window;

        internal Windows(Window window)
        {
            _window = window;
        }

        /// <summary>
        /// A workbook has one window, Windows[1].
        /// </summary>
        public Window this[object Index] => Convert.ToInt32(Index) == 1 ? _window : throw new COMException("The index is out of range.", unchecked((int)0x8002000B));
    }

    public class Window
    {
        internal Window(Workbook workbook)
        {
            Workbook = workbook;
        }

        internal Workbook Workbook { get; private set; }

        public bool Visible { get; set; } = true;
        public XlWindowState WindowState { get; set; } = XlWindowState.xlNormal;

        /// <summary>
        /// The picture (a Shape) or the cell (a Range) at a point of the screen, or null.
        /// </summary>
        public dynamic RangeFromPoint(int x, int y)
        {
            return Workbook.Application.ObjectFromPoint?.Invoke(x, y);
        }
    }
}
