using System;

namespace WordAddIn1
{
    /// <summary>
    /// The part of ThisAddIn that Visual Studio's Office tools generate: the fields that the add-in
    /// runtime fills from Word, and Globals.
    /// </summary>
    public partial class ThisAddIn : Microsoft.Office.Tools.AddInBase
    {
        internal Microsoft.Office.Interop.Word.Application Application;
        internal Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes;

        protected override void Initialize(IServiceProvider host)
        {
            base.Initialize(host);
            this.Application = (Microsoft.Office.Interop.Word.Application)host.GetService(typeof(Microsoft.Office.Interop.Word.Application));
            this.CustomTaskPanes = (Microsoft.Office.Tools.CustomTaskPaneCollection)host.GetService(typeof(Microsoft.Office.Tools.CustomTaskPaneCollection));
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
    }
}
