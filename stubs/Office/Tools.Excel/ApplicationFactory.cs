// Stand-in for the Excel part of the VSTO runtime (Microsoft.Office.Tools.Excel): the VSTO object of a
// workbook, whose Shutdown is raised when the workbook closes, while its objects still work.
using System;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Tools.Excel
{
    public class ApplicationFactory
    {
        private readonly ConditionalWeakTable<Interop.Excel.Workbook, Workbook> _workbooks = new ConditionalWeakTable<Interop.Excel.Workbook, Workbook>();

        internal ApplicationFactory()
        {
        }

        /// <summary>
        /// The one VSTO object of a workbook.
        /// </summary>
        public Workbook GetVstoObject(Interop.Excel.Workbook workbook)
        {
            return _workbooks.GetValue(workbook, w => new Workbook(w));
        }
    }

    public class Workbook
    {
        internal Workbook(Interop.Excel.Workbook workbook)
        {
            workbook.Closing += (sender, e) => Shutdown?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler Shutdown;
    }
}
