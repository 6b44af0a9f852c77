/*
 * Persists the state of WinForms input controls to an XML file for each registered form and
 * restores it when the form loads. Register creates a UISettingState for the form and reads the
 * file into its KeyValues at once. It also hooks Load to copy those values onto the controls, and
 * FormClosing and Ctrl+S to collect values and rewrite the file. Saving and applying walk the
 * control tree recursively by control Name, skip excluded names, and raise Before/After events to
 * the form's handler around each pass. The map of form states is locked on registration, lookup
 * and removal, while the settings path is one static value shared by all forms.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.IO;

namespace BriroVan.Integration.Agent.UI.FormSettings
{
    public static class UISettingManager
    {
        // members
        private static Dictionary<Form, UISettingState> _formStates = new Dictionary<Form, UISettingState>();
        /// <summary>
        /// One path for every registered form: each Register call overwrites it, and when it is
        /// blank GetFileName falls back to a per-key file name.
        /// </summary>
        private static string _settingsFilePath;

        // private methods
        private static string GenerateKey()
        {

            Assembly asm = System.Reflection.Assembly.GetEntryAssembly();
            AssemblyName name = asm.GetName();
            return string.Format("{0}_{1}", name.Name, name.Version);
        }

        // public methods

        public static void Register(Form form, Control[] excludedControls)
        {
            Register(form, null, null, excludedControls);
        }

        public static void Register(Form form)
        {
            Register(form, null, null, null);
        }
        

        public static void Register(Form form, UISettingManagerEventHandler handler)
        {
            Register(form, handler, null, null);
        }
        
        public static void Register(Form form, UISettingManagerEventHandler handler, Control[] excludedControls)
        {
            Register(form, handler, null, excludedControls);
        }

        public static void Register(Form form, UISettingManagerEventHandler handler, string key)
        {
            Register(form, handler, key, null);
        }

        /// <summary>
        /// All other Register overloads end here. A null or empty key takes the assembly-derived
        /// one. A form that is already registered is left untouched, so a second call adds neither
        /// its handler nor its exclusions. Register has to run before the form's Load event fires,
        /// because only the Load handler copies stored values onto the controls.
        /// </summary>
        public static void Register(Form form, UISettingManagerEventHandler handler, string key, Control[] excludedControls, string settingsFilePath = "")
        {
            // Set before any check, so even a duplicate registration changes the file used by
            // every form.
            _settingsFilePath = settingsFilePath;

            if (string.IsNullOrEmpty(key))
            {
                key = GenerateKey();
            }

            lock (_formStates)
            {
                if (!_formStates.ContainsKey(form))
                {
                    UISettingState state = new UISettingState(form, key);
                    state.OnUISettingManagerEvent += handler;
                    _formStates.Add(form, state);

                    // Saves on close only when DialogResult is Yes, OK or None, so a form closed
                    // as Cancel, No, Abort, Retry or Ignore leaves the file as it was.
                    form.FormClosing += delegate(object sender, FormClosingEventArgs e)
                    {
                        if ((sender as Form).DialogResult == DialogResult.Yes
                            || (sender as Form).DialogResult == DialogResult.OK
                            || (sender as Form).DialogResult == DialogResult.None)
                        {
                            SaveSettings((Form)sender);
                        }
                    };

                    // KeyPreview lets the form see key presses before the focused control does, so
                    // Ctrl+S saves from anywhere on the form.
                    form.KeyPreview = true;
                    form.KeyDown += delegate(object sender, KeyEventArgs e)
                    {
                        if (e.Control == true)
                        {
                            if (e.KeyCode.ToString().ToUpperInvariant() == "S")
                            {
                                SaveSettings((Form)sender);
                            }
                        }
                    };

                    form.Load += delegate(object sender, EventArgs e)
                    {
                        GetSettings((Form)sender);
                    };

                    // Exclusions are stored by control Name, so any control sharing an excluded
                    // name is skipped too, together with everything nested inside it.
                    if (excludedControls != null)
                    {
                        foreach (Control exclude in excludedControls)
                        {
                            state.ExcludedControls.Add(exclude.Name);
                        }
                    }

                    // Reads the file into the state now; the controls are filled later by the Load
                    // handler.
                    LoadSettings(form);
                }
            }
        }

        /// <summary>
        /// Lets control event handlers tell a programmatic restore from a user change: this is true
        /// only while GetSettings applies values, and unregistered forms report false.
        /// </summary>
        public static bool IsLoading(Form form)
        {
            bool returnValue = false;
            UISettingState state = null;
            if (_formStates.TryGetValue(form, out state))
            {
                returnValue = state.IsLoading;
            }
            return returnValue;
           
        }

        /// <summary>
        ///  Public function which returns whether the settings file exists.  
        /// </summary>
        /// <param name="form">the form to be passed and to be used in the Getfilename</param>
        public static bool ConfigurationFileExists(Form form)
        {
            return File.Exists(GetFileName(form)); 
        }

        /// <summary>
        /// Handlers receive a null sender; the event type is the only payload.
        /// </summary>
        private static void OnEventImpl(Form form, UISettingManagerEventType eventType)
        {

            UISettingManagerEventHandler handler = GetSettingState(form).OnUISettingManagerEvent;
            if (handler != null)
            {
                handler(null, new UISettingManagerEventArgs(eventType));
            }
        }

        /// <summary>
        /// Replaces the state's KeyValues with the /root/items/item entries of the file and drops
        /// excluded keys. A missing file leaves the current values in place. Because XmlResolver is
        /// null, the document's external references are not resolved while loading.
        /// </summary>
        private static void LoadSettings(Form form)
        {
            
                string fileName = GetFileName(form);
                if (File.Exists(fileName))
                {
                    UISettingState state = GetSettingState(form);
                    state.KeyValues.Clear();

                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(fileName);
                    XmlNodeList nodes = doc.SelectNodes("/root/items/item");
                    foreach (XmlNode node in nodes)
                    {
                        string keyname = node.Attributes["key"].Value;
                        if (!state.ExcludedControls.Contains(keyname))
                        {
                            state.AddValue(keyname, node.Attributes["value"].Value);
                        }
                    }
                }
        }

        private static UISettingState GetSettingState(Form form)
        {
            UISettingState returnValue = null;
            lock (_formStates)
            {
                _formStates.TryGetValue(form, out returnValue);
            }
            return returnValue;
        }

        public static void Unregister(Form form)
        {
            lock (_formStates)
            {
                if (_formStates.ContainsKey(form))
                {
                    _formStates[form].OnUISettingManagerEvent = null;
                    _formStates.Remove(form);
                }
            }
        }

        /// <summary>
        /// Without a configured path the name is relative, so it resolves against the process's
        /// current directory.
        /// </summary>
        private static string GetFileName(Form form)
        {
            
            UISettingState state = GetSettingState(form);
            return string.IsNullOrWhiteSpace(_settingsFilePath) ? "settings." + state.Key + ".xml" : _settingsFilePath;
        }

        /// <summary>
        /// Entry point for explicit saves. Unlike the event-driven paths, an unregistered form
        /// raises ArgumentException here instead of being ignored.
        /// </summary>
        public static void Save(Form form)
        {
            if (_formStates.ContainsKey(form))
            {
                SaveSettings(form);
            }
            else
            {
                throw new ArgumentException("The provided form is not registered with the SettingManager");
            }
        }

        private static void SaveSettings(Form form)
        {
            UISettingState state = GetSettingState(form);
            // An unregistered form keeps its closing and key handlers, but has nothing to save.
            if (state == null) return;
            OnEventImpl(form, UISettingManagerEventType.BeforeSave);

            // Cleared first so the file holds only controls found in this pass; stored keys with
            // no matching control are dropped on save.
            state.KeyValues.Clear();
            SaveSettingsImpl(state, form.Controls);

            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", Encoding.UTF8.WebName, null));
            XmlElement items = XmlHelper.AddChildElement(XmlHelper.AddChildElement(doc, "root"), "items");
            foreach (KeyValuePair<string, object> keyValue in state.KeyValues)
            {
                XmlElement item = XmlHelper.AddChildElement(items, "item");
                XmlHelper.AddAttribute(item, "key", keyValue.Key);
                // Values are written via ToString, so a checked box is stored as True, which
                // Convert.ToBoolean reads back on load.
                XmlHelper.AddAttribute(item, "value", keyValue.Value.ToString());
            }
            string fileName = GetFileName(state.Form);
            // The old file is removed before the new document is written.
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            doc.Save(fileName);

            OnEventImpl(form, UISettingManagerEventType.AfterSave);
        }

        /// <summary>
        /// Recurses into children before handling the control itself, and an excluded container
        /// hides its whole subtree. Keys are matched without regard to case, so two controls whose
        /// names differ only in case share one entry and the later one wins.
        /// </summary>
        private static void SaveSettingsImpl(UISettingState state, Control.ControlCollection controls)
        {
            foreach (Control control in controls)
            {
                if (!state.ExcludedControls.Contains(control.Name))
                {
                    SaveSettingsImpl(state, control.Controls);
                    if (control is TextBox)
                    {
                        state.AddValue(control.Name, ((TextBox)control).Text);
                    }
                    else if (control is CheckBox)
                    {
                        state.AddValue(control.Name, ((CheckBox)control).Checked);
                    }
                    else if (control is RadioButton)
                    {
                        state.AddValue(control.Name, ((RadioButton)control).Checked);
                    }
                    else if (control is TabControl)
                    {
                        state.AddValue(control.Name, ((TabControl)control).SelectedIndex);
                    }
                    else if (control is ComboBox)
                    {
                        ComboBox cbo = (ComboBox)control;
                        object selItem = cbo.SelectedItem;
                        // Every combo first stores its selected item's text, or an empty string
                        // when nothing is selected.
                        state.AddValue(cbo.Name, selItem == null ? string.Empty : selItem.ToString());
                        // Editable combos also store their item list and then overwrite the main
                        // entry with the typed text. For example, a combo X with items A and B and
                        // text C gives X_Items as A and B each followed by the separator
                        // character, and X as C.
                        if (cbo.DropDownStyle != ComboBoxStyle.DropDownList)
                        {
                            string items = "";
                            foreach (object item in cbo.Items)
                            {
                                items += item.ToString() + "\x01";
                            }
                            state.AddValue(cbo.Name + "_Items", items);
                            state.AddValue(cbo.Name, cbo.Text);
                        }
                    }
                    else if (control is NumericUpDown)
                    {
                        state.AddValue(control.Name, ((NumericUpDown)control).Value);
                    }
                }
            }
        }

        /// <summary>
        /// Applies stored values to the controls between BeforeGet and AfterGet; IsLoading stays
        /// true until the AfterGet handlers have run.
        /// </summary>
        private static void GetSettings(Form form)
        {
            UISettingState state = GetSettingState(form);
            OnEventImpl(form, UISettingManagerEventType.BeforeGet);
            state.IsLoading = true;
            GetSettingsImpl(state, form.Controls);
            OnEventImpl(form, UISettingManagerEventType.AfterGet);
            state.IsLoading = false;
        }
        /// <summary>
        /// Walks up the Parent chain to the owning Form, then returns the stored string for the
        /// control's Name, or null when no entry exists.
        /// </summary>
        public static object GetSetting(Control c)
        {
            Control curNode = c;
            while (!(curNode is Form) && curNode != null)
                curNode = curNode.Parent;

            // A freshly created value, cast to string, serves as the default so that a missing key
            // can be told apart from a stored empty string.
            TMGuid noValue = TMGuid.NewTMGuid();

            string retVal = GetSetting(GetSettingState((Form)curNode), c.Name, (string)noValue);
            if (retVal != (string)noValue)
                return retVal;
            else
                return null;
        }
        /// <summary>
        /// The typed GetSetting overloads are passed the control's current value as the default, so
        /// a control with no stored entry keeps its designed value.
        /// </summary>
        private static string GetSetting(UISettingState state, string key, string defaultValue)
        {
            string returnValue = defaultValue;
            if (state.KeyValues.ContainsKey(key))
            {
                returnValue = state.KeyValues[key].ToString();
            }
            return returnValue;
        }

        private static bool GetSetting(UISettingState state, string key, bool defaultValue)
        {
            bool returnValue = defaultValue;
            if (state.KeyValues.ContainsKey(key))
            {
                // Values loaded from the file are strings such as True or False, which
                // Convert.ToBoolean parses.
                returnValue = Convert.ToBoolean(state.KeyValues[key]);
            }
            return returnValue;
        }

        private static int GetSetting(UISettingState state, string key, int defaultValue)
        {
            int returnvalue = defaultValue;
            if (state.KeyValues.ContainsKey(key))
            {
                returnvalue = Misc.SafeInt(state.KeyValues[key]);
            }
            return returnvalue;
        }

        private static decimal GetSetting(UISettingState state, string key, decimal defaultValue)
        {
            decimal returnvalue = defaultValue;
            if (state.KeyValues.ContainsKey(key))
            {
                returnvalue = Misc.SafeDecimal(state.KeyValues[key]);
            }
            return returnvalue;
        }

        /// <summary>
        /// Mirrors SaveSettingsImpl with the same recursion and exclusion rules, handling children
        /// before parents. For example, a TabControl's pages are restored before its SelectedIndex.
        /// </summary>
        private static void GetSettingsImpl(UISettingState state, Control.ControlCollection controls)
        {
            foreach (Control control in controls)
            {
                if (!state.ExcludedControls.Contains(control.Name))
                {
                    GetSettingsImpl(state, control.Controls);
                    if (control is TextBox)
                    {
                        ((TextBox)control).Text = GetSetting(state, control.Name, ((TextBox)control).Text);
                    }
                    else if (control is CheckBox)
                    {
                        ((CheckBox)control).Checked = GetSetting(state, control.Name, ((CheckBox)control).Checked);

                    }
                    else if (control is RadioButton)
                    {
                        ((RadioButton)control).Checked = GetSetting(state, control.Name, ((RadioButton)control).Checked);
                    }
                    else if (control is TabControl)
                    {
                        ((TabControl)control).SelectedIndex = GetSetting(state, control.Name, ((TabControl)control).SelectedIndex);

                    }
                    else if (control is ComboBox)
                    {
                        ComboBox cbo = (ComboBox)control;
                        // The saved text falls back to the combo's current text when no entry
                        // exists.
                        string selItem = GetSetting(state, cbo.Name, cbo.Text);
                        
                        if (cbo.DropDownStyle != ComboBoxStyle.DropDownList)
                        {
                            string itemsText = GetSetting(state, cbo.Name + "_Items", "");
                            // The trailing separator leaves an empty last piece, which the length
                            // check below skips. For example, A and B each followed by the
                            // separator split into A, B and an empty string.
                            string[] items = itemsText.Split('\x01');
                            foreach (string item in items)
                            {
                                if (item.Length > 0 && !cbo.Items.Contains(item))
                                {
                                    // Saved items are added after any items the designer already
                                    // holds; an item already listed is not added again.
                                    cbo.Items.Add(item);
                                }
                            }
                        }
                        // SELECT ITEM
                        int selectedIndex = -1;
                        // Picks the first item whose text matches the saved text through EqualsCI.
                        for (int i = 0; i < cbo.Items.Count; i++)
                        {
                            if (cbo.Items[i].ToString().EqualsCI(selItem))
                            {
                                selectedIndex = i;
                                break;
                            }
                        }
                        cbo.SelectedIndex = selectedIndex; // -1 if not found
                        // An editable box keeps saved text that is not among its items.
                        if (selectedIndex == -1 && cbo.DropDownStyle != ComboBoxStyle.DropDownList) cbo.Text = selItem;

                    }
                    else if (control is NumericUpDown)
                    {
                        ((NumericUpDown)control).Value = GetSetting(state, control.Name, ((NumericUpDown)control).Value);
                    }
                }
            }
        }

        /// <summary>
        /// Per-form bookkeeping: the key that names the file, the excluded control names, the last
        /// loaded or collected values, the event handler and the loading flag.
        /// </summary>
        internal class UISettingState
        {
            private Form _form;
            internal UISettingManagerEventHandler OnUISettingManagerEvent = null;
            public bool IsLoading { get; set; } = false;

            private string _key = string.Empty;
            private StringHashList _excludedControls = new StringHashList();
            /// <summary>
            /// Case-insensitive keys, so on both load and save, names that differ only in case map
            /// to one value.
            /// </summary>
            internal Dictionary<string, object> KeyValues = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);

            internal UISettingState(Form form, string key)
            {
                _form = form;
                _key = key;
            }

            internal Form Form
            {
                get { return _form; }
            }

            internal string Key
            {
                get { return _key; }
            }

            /// <summary>
            /// Inserts or overwrites the entry; keys for which IsEmpty holds are not stored.
            /// </summary>
            internal void AddValue(string key, object value)
            {
                if (!key.IsEmpty())
                {
                    if (KeyValues.ContainsKey(key))
                    {
                        KeyValues[key] = value;
                    }
                    else
                    {
                        KeyValues.Add(key, value);
                    }
                }
            }

            internal StringHashList ExcludedControls
            {
                get { return _excludedControls; }
            }
        }
    }
}
