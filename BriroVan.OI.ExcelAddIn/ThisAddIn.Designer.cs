using System;

namespace BriroVan.OI.ExcelAddIn
{
    /// <summary>
    /// The part of ThisAddIn that Visual Studio's Office tools generate: the fields that the add-in
    /// runtime fills from Excel, and Globals.
    /// </summary>
    public partial class ThisAddIn : Microsoft.Office.Tools.AddInBase
    {
        internal Microsoft.Office.Interop.Excel.Application Application;
        internal Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes;

        protected override void Initialize(IServiceProvider host)
        {
            base.Initialize(host);
            this.Application = (Microsoft.Office.Interop.Excel.Application)host.GetService(typeof(Microsoft.Office.Interop.Excel.Application));
            this.CustomTaskPanes = (Microsoft.Office.Tools.CustomTaskPaneCollection)host.GetService(typeof(Microsoft.Office.Tools.CustomTaskPaneCollection));
            Globals.Factory = (Microsoft.Office.Tools.Excel.ApplicationFactory)host.GetService(typeof(Microsoft.Office.Tools.Excel.ApplicationFactory));
            Globals.ThisAddIn = this;
            this.InternalStartup();
        }
    }

    internal sealed partial class Globals
    {
        private Globals()
        {
        }

        internal static ThisAddIn ThisAddIn { get; set; }

        internal static Microsoft.Office.Tools.Excel.ApplicationFactory Factory { get; set; }
    }
}
