using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace BriroVan.OI.OfficeCommon
{
    /// <summary>
    /// The BriroVan ribbon tab of the Excel and Word add-ins. Office calls the callbacks named in the
    /// ribbon XML with the control; each is handed, by the control's id, to the active document's
    /// object. While the active document is not a server workpaper, the tab is hidden.
    /// </summary>
    [ComVisible(true)]
    public abstract class BriroVanRibbon : IRibbonExtensibility
    {
        /// <summary>
        /// The loaded ribbon, which the documents invalidate.
        /// </summary>
        public IRibbonUI OfficeRibbon { get; private set; }

        /// <summary>
        /// The active document's object, or null when it is not a server workpaper.
        /// </summary>
        protected abstract OfficeBaseClass Active { get; }

        /// <summary>
        /// The Office application's version, e.g. "16.0".
        /// </summary>
        protected abstract string OfficeVersion { get; }

        public string GetCustomUI(string ribbonID)
        {
            return OfficeBaseClass.GetRibbonXML(ribbonID, OfficeVersion);
        }

        public virtual void Ribbon_Load(IRibbonUI ribbonUI)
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
