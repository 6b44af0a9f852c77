using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using BriroVan.OI.OfficeCommon;
using BriroVan.OI.WordAddIn;

namespace WordAddIn1
{
    /// <summary>
    /// The BriroVan ribbon tab. Word calls the callbacks named in the ribbon XML with the control;
    /// each is handed, by the control's id, to the active document's WordClass. While the active
    /// document is not a server workpaper, the tab is hidden.
    /// </summary>
    [ComVisible(true)]
    public class WordRibbon : IRibbonExtensibility
    {
        private static WordClass Active => Globals.ThisAddIn.ActiveWordClass;

        public string GetCustomUI(string ribbonID)
        {
            return OfficeBaseClass.GetRibbonXML(ribbonID, Globals.ThisAddIn.Application.Version);
        }

        /// <summary>
        /// WordClass is built without the ribbon, so the loaded one is handed to OfficeBaseClass here
        /// (an instance without a document only takes the ribbon), for every document to invalidate.
        /// </summary>
        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            new OfficeBaseClass(ribbonUI, "", "", "");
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
