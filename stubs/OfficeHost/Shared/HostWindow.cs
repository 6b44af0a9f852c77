// STAND-IN for an Office application's main window and its add-in runtime (VSTO), not a real one. It
// loads the add-in as the runtime does (hands it the application object and the task panes, gets its
// ribbon object, its customUI XML, calls onLoad, raises Startup), shows the ribbon tab, the active
// document's view and the task panes of its window, and raises the add-in's Shutdown at the end.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Tools;

namespace OfficeHost
{
    public class HostWindow : Form, IServiceProvider
    {
        private readonly string _addInPath;
        private readonly Panel _taskPaneArea = new Panel { Dock = DockStyle.Right, Visible = false };
        private AddInBase _addIn;
        private bool _changePosted;
        private List<CustomTaskPane> _shownPanes = new List<CustomTaskPane>();
        private object _shownWindow;

        public HostWindow(IHostedApplication application, string addInPath)
        {
            HostedApplication = application;
            _addInPath = addInPath;
            Width = 1100;
            Height = 700;
            TaskPanes = new CustomTaskPaneCollection();
            Ribbon = new CustomUIRibbon();

            var menu = new MenuStrip();
            var file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add("&New", null, (s, e) => application.New());
            file.DropDownItems.Add("&Open...", null, (s, e) => OpenFile());
            file.DropDownItems.Add(new ToolStripMenuItem("&Save", null, (s, e) => Try(() => { application.Save(); return true; }), Keys.Control | Keys.S));
            file.DropDownItems.Add("&Close", null, (s, e) => Try(() => application.Close(true)));
            file.DropDownItems.Add("E&xit", null, (s, e) => Close());
            menu.Items.Add(file);

            Controls.Add(application.View);
            application.View.Dock = DockStyle.Fill;
            Controls.Add(_taskPaneArea);
            Controls.Add(Ribbon);
            Controls.Add(menu);
            MainMenuStrip = menu;
        }

        public IHostedApplication HostedApplication { get; }
        public CustomUIRibbon Ribbon { get; }
        public CustomTaskPaneCollection TaskPanes { get; }

        /// <summary>
        /// Set once the add-in has started.
        /// </summary>
        public bool AddInStarted { get; private set; }

        /// <summary>
        /// The task panes shown: those the add-in made visible in the active document's window.
        /// </summary>
        public List<CustomTaskPane> ShownTaskPanes
        {
            get { return TaskPanes.Panes.Where(p => p.Visible && p.Window != null && p.Window == HostedApplication.ActiveWindow).ToList(); }
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            return serviceType == typeof(CustomTaskPaneCollection) ? TaskPanes : HostedApplication.GetService(serviceType);
        }

        /// <summary>
        /// Loads the add-in, as the add-in runtime does, before the Load event.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            HostedApplication.Start(this);
            HostedApplication.Changed += (sender, args) => PostChange();
            TaskPanes.Changed += (sender, args) => PostChange();

            // As the add-in runtime does, the add-in's own assemblies come from its folder, in the
            // version found there.
            string addInFolder = Path.GetDirectoryName(Path.GetFullPath(_addInPath));
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                string file = Path.Combine(addInFolder, new AssemblyName(args.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
            Type addInType = Assembly.LoadFrom(_addInPath).GetTypes().First(t => typeof(AddInBase).IsAssignableFrom(t) && !t.IsAbstract);
            _addIn = (AddInBase)Activator.CreateInstance(addInType, true);
            Ribbon.Load(_addIn.Load(this), HostedApplication.RibbonId);
            _addIn.OnStartup();
            AddInStarted = true;
            ShowChange();
            base.OnLoad(e);
        }

        /// <summary>
        /// Closes every document (asking whether to save changes), then unloads the add-in.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            while (HostedApplication.ActiveWindow != null)
            {
                if (!Try(() => HostedApplication.Close(true)))
                {
                    e.Cancel = true;
                    return;
                }
            }
            _addIn?.OnShutdown();
            base.OnFormClosing(e);
        }

        private void OpenFile()
        {
            using (var dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    HostedApplication.Open(dialog.FileName, dialog.ReadOnlyChecked);
                }
            }
        }

        /// <summary>
        /// Runs a command of the user's; a failure (e.g. a save the server refused) is shown.
        /// </summary>
        private bool Try(Func<bool> command)
        {
            try
            {
                return command();
            }
            catch (Exception e)
            {
                MessageBox.Show(this, e.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        private void PostChange()
        {
            if (!IsHandleCreated || _changePosted) return;
            _changePosted = true;
            BeginInvoke(new MethodInvoker(ShowChange));
        }

        /// <summary>
        /// Shows the caption and the task panes of the active window. A change of the active window
        /// is shown to the ribbon too, which asks the add-in again.
        /// </summary>
        private void ShowChange()
        {
            _changePosted = false;
            Text = HostedApplication.Caption;
            List<CustomTaskPane> shown = ShownTaskPanes;
            if (!shown.SequenceEqual(_shownPanes))
            {
                _shownPanes = shown;
                _taskPaneArea.Controls.Clear();
                foreach (CustomTaskPane pane in shown)
                {
                    var box = new GroupBox { Text = pane.Title, Dock = DockStyle.Top, Height = 150 };
                    pane.Control.Dock = DockStyle.Fill;
                    box.Controls.Add(pane.Control);
                    _taskPaneArea.Controls.Add(box);
                }
                _taskPaneArea.Width = shown.Select(p => p.Width).DefaultIfEmpty(0).Max();
                _taskPaneArea.Visible = shown.Count > 0;
            }
            if (_shownWindow != HostedApplication.ActiveWindow)
            {
                _shownWindow = HostedApplication.ActiveWindow;
                Ribbon.PostRefresh();
            }
        }
    }
}
