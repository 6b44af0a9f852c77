using System;
using Microsoft.Office.Interop.Excel;
using BriroVan.OI.OfficeCommon;

namespace BriroVan.OI.ExcelAddIn
{
    /// <summary>
    /// The workbook chores of ExcelClass: the named cell that marks where a link is to go, and
    /// finding a link again.
    /// </summary>
    public class ExcelClassHelpers
    {
        /// <summary>
        /// Names the active cell "TMP" plus a new id, and returns the id. Once the server's link is
        /// drawn there the name becomes "TMB" plus the id (ExcelClass.ChangeTempBookmark).
        /// </summary>
        public string CreateNamedCell(Workbook workbook)
        {
            string id = OfficeBaseClass.GetBookmarkName();
            workbook.Names.Add(OfficeBaseClass.TMTempBookmarkPrefix + id, workbook.Application.ActiveCell);
            return id;
        }

        /// <summary>
        /// Selects the cell under the link whose address is url, on its sheet. Excel keeps the guids
        /// of addresses in lower case, so addresses are compared ignoring case.
        /// </summary>
        public bool SelectHyperlinkNamedCell(Workbook workbook, string url)
        {
            foreach (Worksheet sheet in workbook.Worksheets)
            {
                foreach (Hyperlink link in sheet.Hyperlinks)
                {
                    if (link.Shape != null && string.Equals(link.Address, url, StringComparison.OrdinalIgnoreCase))
                    {
                        sheet.Activate();
                        link.Shape.TopLeftCell.Select();
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True for a workbook in the Excel 97-2003 format.
        /// </summary>
        public static bool IsOpenInCompatibiltyMode(Workbook workbook)
        {
            return workbook.Excel8CompatibilityMode;
        }
    }
}
