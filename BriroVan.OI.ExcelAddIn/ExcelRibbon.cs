using System.Runtime.InteropServices;
using BriroVan.OI.OfficeCommon;

namespace BriroVan.OI.ExcelAddIn
{
    /// <summary>
    /// The BriroVan ribbon tab in Excel: its callbacks go to the active workbook's ExcelClass.
    /// </summary>
    [ComVisible(true)]
    public class ExcelRibbon : BriroVanRibbon
    {
        protected override OfficeBaseClass Active => Globals.ThisAddIn.ActiveExcelClass;

        protected override string OfficeVersion => Globals.ThisAddIn.Application.Version;
    }
}
