using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Word;
using BriroVan.OI.OfficeCommon;
using BriroVan.OI.WordAddIn;

namespace WordAddIn1
{
    public partial class ThisAddIn
    {
        internal Microsoft.Office.Interop.Word.Application Application;
        internal Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes;

        public void DocumentHasClosed(string path, string name)
        {
        }
    }

    internal static class Globals
    {
        internal static ThisAddIn ThisAddIn { get; set; }
    }
}
