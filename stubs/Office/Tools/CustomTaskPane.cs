// Stand-in for the custom task panes of Microsoft.Office.Tools (Microsoft.Office.Tools.Common, the
// VSTO runtime). The collection keeps the panes that the add-in adds; showing them is the host's part:
// it is told of every change.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools
{
    public class CustomTaskPane
    {
        private readonly CustomTaskPaneCollection _collection;
        private bool _visible;

        internal CustomTaskPane(CustomTaskPaneCollection collection, UserControl control, string title, object window)
        {
            _collection = collection;
            Control = control;
            Title = title;
            Window = window;
        }

        public UserControl Control { get; private set; }
        public string Title { get; private set; }
        public object Window { get; private set; }
        public MsoCTPDockPosition DockPosition { get; set; }
        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; _collection.OnChanged(); }
        }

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
            var pane = new CustomTaskPane(this, control, title, window);
            lock (_panes) _panes.Add(pane);
            OnChanged();
            return pane;
        }

        public bool Remove(CustomTaskPane customTaskPane)
        {
            bool removed;
            lock (_panes) removed = _panes.Remove(customTaskPane);
            OnChanged();
            return removed;
        }

        /// <summary>
        /// Raised, on the thread that made the change, when a pane is added, removed, shown or hidden.
        /// </summary>
        internal event EventHandler Changed;

        internal List<CustomTaskPane> Panes
        {
            get { lock (_panes) return _panes.ToList(); }
        }

        internal void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
