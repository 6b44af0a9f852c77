using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Office.Interop.Excel;
using BriroVan.OI.OfficeCommon;

namespace BriroVan.OI.ExcelAddIn
{
    /// <summary>
    /// The add-in that Excel loads. Every workbook opened from the server (a webdav address, or a
    /// file of the integration agent) gets one ExcelClass, which connects it to the server; the
    /// ribbon's callbacks go to the active workbook's one.
    /// </summary>
    public partial class ThisAddIn
    {
        private readonly Dictionary<string, ExcelClass> _excelClasses = new Dictionary<string, ExcelClass>();

        internal ExcelRibbon ExcelRibbon { get; private set; }

        /// <summary>
        /// The language of the add-in's texts: Office's user interface language.
        /// </summary>
        public CultureInfo LanguageToDisplay => CultureInfo.CurrentUICulture;

        /// <summary>
        /// The ExcelClass of the active workbook, or null when it is not a server workpaper.
        /// </summary>
        internal ExcelClass ActiveExcelClass
        {
            get
            {
                Workbook workbook = Application.ActiveWorkbook;
                ExcelClass excelClass = null;
                if (workbook != null)
                {
                    _excelClasses.TryGetValue(workbook.Path + workbook.Name, out excelClass);
                }
                return excelClass;
            }
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            Application.WorkbookOpen += Application_WorkbookOpen;
            Application.NewWorkbook += Application_WorkbookOpen;
            Application.WorkbookBeforeSave += Application_WorkbookBeforeSave;
            Application.WorkbookBeforeClose += Application_WorkbookBeforeClose;

            // Workbooks that Excel opened before the add-in started.
            foreach (Workbook workbook in Application.Workbooks)
            {
                Application_WorkbookOpen(workbook);
            }
        }

        /// <summary>
        /// Before Excel 2013 all workbooks share one window, and so one task pane.
        /// </summary>
        public bool UseOneTaskPaneForAllWorkbooks()
        {
            return int.Parse(Application.Version.Split('.')[0], CultureInfo.InvariantCulture) < 15;
        }

        public void WorkbookHasClosed(string path, string name)
        {
            _excelClasses.Remove(path + name);
        }

        private void Application_WorkbookOpen(Workbook workbook)
        {
            string key = workbook.Path + workbook.Name;
            if (_excelClasses.ContainsKey(key) || !OfficeBaseClass.IsABriroVanWP(workbook.Path + "\\" + workbook.Name))
            {
                return;
            }

            var excelClass = new ExcelClass(this, workbook, Guid.NewGuid().ToString("N"), workbook.Name);
            excelClass.OriginalName = workbook.Name;
            excelClass.OriginalDictKey = key;
            _excelClasses[key] = excelClass;
            excelClass.BriroVanRibbonShow();

            if (workbook.ReadOnly)
            {
                excelClass.CreateReadOnlyTaskPane(CustomTaskPanes, workbook.Windows[1]);
                excelClass.ShowHideReadOnlyTaskPane(true);
            }
        }

        /// <summary>
        /// The workpaper's rules before a save (OfficeBaseClass.CancelSave).
        /// </summary>
        private void Application_WorkbookBeforeSave(Workbook workbook, bool saveAsUI, ref bool cancel)
        {
            if (_excelClasses.TryGetValue(workbook.Path + workbook.Name, out ExcelClass excelClass) && excelClass.CancelSave(saveAsUI))
            {
                cancel = true;
            }
        }

        /// <summary>
        /// A read-only workpaper with changes stays open.
        /// </summary>
        private void Application_WorkbookBeforeClose(Workbook workbook, ref bool cancel)
        {
            if (_excelClasses.TryGetValue(workbook.Path + workbook.Name, out ExcelClass excelClass) && !excelClass.OnIsOkToExit())
            {
                cancel = true;
            }
        }

        protected override Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return ExcelRibbon = new ExcelRibbon();
        }

        #region VSTO generated code

        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
        }

        #endregion
    }
}
