// STAND-IN for Excel, not a spreadsheet program: Excel's part in the host. It keeps the open workbooks
// in the object model of stubs/Office/Excel, reads and writes their files (WorkbookFile, through the
// shared DocumentStore), raises Excel's application events and shows the active workbook.
using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using ApplicationFactory = Microsoft.Office.Tools.Excel.ApplicationFactory;

namespace OfficeHost.Excel
{
    public class ExcelHost : IHostedApplication
    {
        private readonly DocumentStore _store = new DocumentStore();
        private readonly WorkbookView _view = new WorkbookView();
        private ApplicationFactory _factory;
        private int _newWorkbooks;

        public event EventHandler Changed;

        public Microsoft.Office.Interop.Excel.Application Application { get; private set; }

        public string RibbonId => "Microsoft.Excel.Workbook";
        public Control View => _view;
        public object ActiveWindow => Application.ActiveWindow;

        public string Caption
        {
            get
            {
                Workbook workbook = Application.ActiveWorkbook;
                return workbook == null ? Application.Caption : workbook.Name + (workbook.ReadOnly ? " [Read-Only]" : "") + " - " + Application.Caption;
            }
        }

        public void Start(HostWindow window)
        {
            Application = new Microsoft.Office.Interop.Excel.Application(unchecked((int)window.Handle.ToInt64()));
            _factory = new ApplicationFactory();
            Application.Store = workbook => _store.Write(workbook.FullName, WorkbookFile.Write(workbook));
            Application.ObjectFromPoint = _view.ObjectAt;
            Application.Changed += (sender, e) => Changed?.Invoke(this, EventArgs.Empty);
            _view.Show(Application);
        }

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(Microsoft.Office.Interop.Excel.Application) ? Application : serviceType == typeof(ApplicationFactory) ? (object)_factory : null;
        }

        public void New()
        {
            string name = "Book" + ++_newWorkbooks;
            Application.Add(WorkbookFile.Read(Application, "", "", name, new byte[0], false), true);
        }

        public void Open(string path, bool readOnly)
        {
            string name = DocumentStore.SplitPath(path, out string folder);
            Workbook workbook = WorkbookFile.Read(Application, path, folder, name, _store.Read(path), readOnly || _store.IsReadOnly(path));
            Application.Add(workbook, false);
        }

        public void Save()
        {
            Application.ActiveWorkbook?.Save();
        }

        public bool Close(bool ask)
        {
            Workbook workbook = Application.ActiveWorkbook;
            if (workbook == null) return true;
            if (ask && !workbook.Saved)
            {
                switch (MessageBox.Show("Save the changes to " + workbook.Name + "?", Application.Caption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning))
                {
                    case DialogResult.Cancel:
                        return false;
                    case DialogResult.Yes:
                        workbook.Save();
                        if (!workbook.Saved) return false;
                        break;
                }
            }
            workbook.Close();
            return Application.ActiveWorkbook != workbook;
        }

        /// <summary>
        /// Types a text into a cell of the active sheet, as the user does.
        /// </summary>
        public void Type(string address, string text)
        {
            Application.ActiveWorkbook.ActiveWorksheet.Cell(address).Value = text;
        }

        /// <summary>
        /// Selects a cell of the active sheet, as the user does.
        /// </summary>
        public void SelectCell(string address)
        {
            Application.ActiveWorkbook.ActiveWorksheet.Cell(address).Select();
        }

        /// <summary>
        /// The address of the active cell, e.g. "A1".
        /// </summary>
        public string ActiveCellAddress => Application.ActiveCell.Address;
    }
}
