using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Word;
using BriroVan.OI.OfficeCommon;
using BriroVan.OI.WordAddIn;

namespace WordAddIn1
{
    /// <summary>
    /// The add-in that Word loads. Every document opened from the server (a webdav address, or a
    /// file of the integration agent) gets one WordClass, which connects it to the server; the
    /// ribbon's callbacks go to the active document's one.
    /// </summary>
    public partial class ThisAddIn
    {
        private readonly Dictionary<string, WordClass> _wordClasses = new Dictionary<string, WordClass>();

        /// <summary>
        /// The WordClass of the active document, or null when it is not a server workpaper.
        /// </summary>
        internal WordClass ActiveWordClass
        {
            get
            {
                Document document = Application.ActiveDocument;
                WordClass wordClass = null;
                if (document != null)
                {
                    _wordClasses.TryGetValue(document.Path + document.Name, out wordClass);
                }
                return wordClass;
            }
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            Application.DocumentOpen += Application_DocumentOpen;
            Application.NewDocument += Application_DocumentOpen;
            Application.DocumentBeforeSave += Application_DocumentBeforeSave;
            Application.DocumentBeforeClose += Application_DocumentBeforeClose;

            // Documents that Word opened before the add-in started.
            foreach (Document document in Application.Documents)
            {
                Application_DocumentOpen(document);
            }
        }

        public void DocumentHasClosed(string path, string name)
        {
            _wordClasses.Remove(path + name);
        }

        private void Application_DocumentOpen(Document document)
        {
            string key = document.Path + document.Name;
            if (_wordClasses.ContainsKey(key) || !OfficeBaseClass.IsABriroVanWP(document.Path + "\\" + document.Name))
            {
                return;
            }

            var wordClass = new WordClass(document, Guid.NewGuid().ToString("N"), document.Name);
            wordClass.OriginalName = document.Name;
            wordClass.OriginalDictKey = key;
            _wordClasses[key] = wordClass;
            wordClass.BriroVanRibbonShow();

            if (document.ReadOnly)
            {
                wordClass.CreateReadOnlyTaskPane(CustomTaskPanes, document.ActiveWindow);
                wordClass.ShowHideReadOnlyTaskPane(true);
            }
        }

        /// <summary>
        /// The workpaper's rules before a save (OfficeBaseClass.CancelSave).
        /// </summary>
        private void Application_DocumentBeforeSave(Document document, ref bool saveAsUI, ref bool cancel)
        {
            if (_wordClasses.TryGetValue(document.Path + document.Name, out WordClass wordClass) && wordClass.CancelSave(saveAsUI))
            {
                cancel = true;
            }
        }

        /// <summary>
        /// A read-only workpaper with changes stays open.
        /// </summary>
        private void Application_DocumentBeforeClose(Document document, ref bool cancel)
        {
            if (_wordClasses.TryGetValue(document.Path + document.Name, out WordClass wordClass) && !wordClass.OnIsOkToExit())
            {
                cancel = true;
            }
        }

        protected override Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new WordRibbon();
        }

        #region VSTO generated code

        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
        }

        #endregion
    }
}
