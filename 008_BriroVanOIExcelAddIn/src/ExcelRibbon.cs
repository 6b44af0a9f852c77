using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using BriroVan.OI.OfficeCommon;

namespace BriroVan.OI.ExcelAddIn
{
    /// <summary>
    /// The BriroVan ribbon tab. Excel calls the callbacks named in the ribbon XML with the control;
    /// each is handed, by the control's id, to the active workbook's ExcelClass. While the active
    /// workbook is not a server workpaper, the tab is hidden.
    /// </summary>
    [ComVisible(true)]
    public class ExcelRibbon : IRibbonExtensibility
    {
        /// <summary>
        /// The loaded ribbon, which ExcelClass invalidates.
        /// </summary>
        public IRibbonUI OfficeRibbon { get; private set; }

        private static ExcelClass Active => Globals.ThisAddIn.ActiveExcelClass;

        public string GetCustomUI(string ribbonID)
        {
            return OfficeBaseClass.GetRibbonXML(ribbonID, Globals.ThisAddIn.Application.Version);
        }

        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            OfficeRibbon = ribbonUI;
        }

        public stdole.IPictureDisp GetImageForRibbons(string imageName)
        {
            return OfficeBaseClass.GetImageForRibbons(imageName);
        }

        public void OnAction(IRibbonControl control)
        {
            Active?.OnAction(control.Id);
        }

        public void OnActionToggleBtn(IRibbonControl control, bool isPressed)
        {
            Active?.OnActionToggleBtn(control, isPressed);
        }

        public void OnChange(IRibbonControl control, string text)
        {
            Active?.OnChange(control, text);
        }

        public string GetLabelEx(IRibbonControl control)
        {
            return Active?.GetLabelEx(control.Id);
        }

        public string GetScreentip(IRibbonControl control)
        {
            return Active?.GetScreentip(control.Id);
        }

        public bool GetEnabled(IRibbonControl control)
        {
            return Active != null && Active.GetEnabled(control.Id);
        }

        public bool GetVisible(IRibbonControl control)
        {
            return Active != null && Active.GetVisible(control.Id);
        }
    }
}
