// Stand-in for the custom task panes of Microsoft.Office.Tools (Microsoft.Office.Tools.Common, the
// VSTO runtime). The collection keeps the panes that the add-in adds; showing them is the host's part.
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools
{
    public class CustomTaskPane
    {
        internal CustomTaskPane(UserControl control, string title, object window)
        {
            Control = control;
            Title = title;
            Window = window;
        }

        public UserControl Control { get; private set; }
        public string Title { get; private set; }
        public object Window { get; private set; }
        public MsoCTPDockPosition DockPosition { get; set; }
        public bool Visible { get; set; }
        public int Width { get; set; }
    }

    public class CustomTaskPaneCollection
    {
        private readonly List<CustomTaskPane> _panes = new List<CustomTaskPane>();

        /// <summary>
        /// Adds a pane that shows control in the given document window.
        /// </summary>
        public CustomTaskPane Add(UserControl control, string title, object window)
        {
            var pane = new CustomTaskPane(control, title, window);
            _panes.Add(pane);
            return pane;
        }

        public bool Remove(CustomTaskPane customTaskPane)
        {
            return _panes.Remove(customTaskPane);
        }
    }
}
