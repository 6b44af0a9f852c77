// STAND-IN for an Office application's ribbon, not a real one: the add-in's tabs from its customUI
// XML, as plain WinForms buttons. Like Office it calls the add-in's callbacks by the names in the XML
// (onLoad, getLabel, getVisible, getEnabled, getScreentip, onAction, onChange) with the
// control, and calls the get* ones again when the add-in invalidates the ribbon. Images are left out
// (loadImage gives OLE pictures, which only Windows has).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace OfficeHost
{
    public class CustomUIRibbon : FlowLayoutPanel, IRibbonUI
    {
        private readonly List<RibbonControl> _controls = new List<RibbonControl>();
        private readonly ToolTip _toolTip = new ToolTip();
        private IRibbonExtensibility _ribbon;
        private bool _refreshPosted;

        public CustomUIRibbon()
        {
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Dock = DockStyle.Top;
            WrapContents = true;
        }

        /// <summary>
        /// The object of the add-in's ribbon, whose callbacks are called.
        /// </summary>
        public object Callbacks => _ribbon;

        /// <summary>
        /// Builds the tabs of the add-in's customUI XML and calls its onLoad.
        /// </summary>
        internal void Load(IRibbonExtensibility ribbon, string ribbonId)
        {
            _ribbon = ribbon;
            string xml = ribbon?.GetCustomUI(ribbonId);
            if (string.IsNullOrEmpty(xml)) return;
            XElement customUI = XElement.Parse(xml);
            foreach (XElement tab in customUI.Descendants().Where(e => e.Name.LocalName == "tab"))
            {
                RibbonControl tabControl = Add(tab, null, new Label { AutoSize = true, Font = new Font(Font, FontStyle.Bold), Margin = new Padding(6, 8, 6, 0) }, this);
                foreach (XElement group in tab.Elements().Where(e => e.Name.LocalName == "group"))
                {
                    var box = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, BorderStyle = BorderStyle.FixedSingle };
                    RibbonControl groupControl = Add(group, tabControl, box, this);
                    foreach (XElement item in group.Elements())
                    {
                        Add(item, groupControl, NewControl(item), box);
                    }
                }
            }
            Call(customUI, "onLoad", this);
            Requery();
        }

        void IRibbonUI.Invalidate()
        {
            PostRefresh();
        }

        void IRibbonUI.InvalidateControl(string ControlID)
        {
            PostRefresh();
        }

        /// <summary>
        /// Presses a button, flips a toggle button or enters an edit box's text, as a user does; only
        /// a control that is shown and enabled.
        /// </summary>
        public void Press(string id, string text = null)
        {
            RibbonControl control = Find(id);
            if (!control.Shown || !control.Control.Enabled) throw new InvalidOperationException(id + " is not shown or not enabled");
            if (control.Control is CheckBox toggle) toggle.Checked = !toggle.Checked;
            if (control.Control is TextBox box) box.Text = text;
            OnAction(control);
        }

        public bool IsShown(string id) => Find(id).Shown;

        public bool IsEnabled(string id) => Find(id).Control.Enabled;

        public string LabelOf(string id) => Find(id).Control.Text;

        private RibbonControl Find(string id)
        {
            return _controls.First(c => c.Id == id);
        }

        private RibbonControl Add(XElement element, RibbonControl parent, Control control, Control container)
        {
            var ribbonControl = new RibbonControl(element, parent, control);
            _controls.Add(ribbonControl);
            container.Controls.Add(control);
            return ribbonControl;
        }

        private Control NewControl(XElement item)
        {
            Control control;
            switch (item.Name.LocalName)
            {
                case "toggleButton":
                    control = new CheckBox { Appearance = Appearance.Button, AutoSize = true };
                    break;
                case "editBox":
                    control = new TextBox { Width = 60 };
                    control.Leave += (sender, e) => OnAction(_controls.First(c => c.Control == sender));
                    return control;
                default:
                    control = new Button { AutoSize = true };
                    break;
            }
            control.Click += (sender, e) => OnAction(_controls.First(c => c.Control == sender));
            return control;
        }

        private void OnAction(RibbonControl control)
        {
            switch (control.Control)
            {
                case CheckBox toggle:
                    Call(control.Element, "onAction", control, toggle.Checked);
                    break;
                case TextBox box:
                    Call(control.Element, "onChange", control, box.Text);
                    break;
                default:
                    Call(control.Element, "onAction", control);
                    break;
            }
        }

        /// <summary>
        /// Asks the add-in again for every control's state, soon on the UI thread.
        /// </summary>
        internal void PostRefresh()
        {
            if (!IsHandleCreated || _refreshPosted) return;
            _refreshPosted = true;
            BeginInvoke(new MethodInvoker(() =>
            {
                _refreshPosted = false;
                Requery();
            }));
        }

        /// <summary>
        /// Asks the add-in for every control's label, visibility, enabled state and tip.
        /// </summary>
        private void Requery()
        {
            foreach (RibbonControl control in _controls)
            {
                XElement element = control.Element;
                control.Shown = (control.Parent == null || control.Parent.Shown) && (bool)(Get(element, "visible", control) ?? true);
                control.Control.Visible = control.Shown;
                control.Control.Enabled = (bool)(Get(element, "enabled", control) ?? true);
                if (!(control.Control is TextBox)) control.Control.Text = (string)Get(element, "label", control) ?? control.Id;
                _toolTip.SetToolTip(control.Control, (string)Get(element, "screentip", control));
            }
        }

        /// <summary>
        /// The value of a property: a get* callback's answer or the attribute, or null without either.
        /// </summary>
        private object Get(XElement element, string property, RibbonControl control)
        {
            string callback = "get" + char.ToUpperInvariant(property[0]) + property.Substring(1);
            if (element.Attribute(callback) != null) return Call(element, callback, control);
            string value = (string)element.Attribute(property);
            return value == null ? null : property == "visible" || property == "enabled" ? (object)(value == "true" || value == "1") : value;
        }

        /// <summary>
        /// Calls the callback that an attribute names. As in Office, a callback that fails is left
        /// out (its trace is written).
        /// </summary>
        private object Call(XElement element, string attribute, params object[] arguments)
        {
            string name = (string)element.Attribute(attribute);
            MethodInfo method = name == null || _ribbon == null ? null : _ribbon.GetType().GetMethod(name);
            if (method == null) return null;
            try
            {
                return method.Invoke(_ribbon, arguments);
            }
            catch (TargetInvocationException e)
            {
                Trace.WriteLine("Ribbon callback " + name + " failed: " + e.InnerException);
                return null;
            }
        }

        private class RibbonControl : IRibbonControl
        {
            public RibbonControl(XElement element, RibbonControl parent, Control control)
            {
                Element = element;
                Parent = parent;
                Control = control;
            }

            public string Id => (string)Element.Attribute("id");
            public XElement Element { get; }
            public RibbonControl Parent { get; }
            public Control Control { get; }
            public bool Shown { get; set; }
        }
    }
}
