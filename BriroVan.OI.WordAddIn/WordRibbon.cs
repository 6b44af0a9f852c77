using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using BriroVan.OI.OfficeCommon;

namespace WordAddIn1
{
    /// <summary>
    /// The BriroVan ribbon tab in Word: its callbacks go to the active document's WordClass.
    /// </summary>
    [ComVisible(true)]
    public class WordRibbon : BriroVanRibbon
    {
        protected override OfficeBaseClass Active => Globals.ThisAddIn.ActiveWordClass;

        protected override string OfficeVersion => Globals.ThisAddIn.Application.Version;

        /// <summary>
        /// WordClass is built without the ribbon, so the loaded one is handed to OfficeBaseClass here
        /// (an instance without a document only takes the ribbon), for every document to invalidate.
        /// </summary>
        public override void Ribbon_Load(IRibbonUI ribbonUI)
        {
            base.Ribbon_Load(ribbonUI);
            new OfficeBaseClass(ribbonUI, "", "", "");
        }
    }
}
