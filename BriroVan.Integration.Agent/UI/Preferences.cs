/*
 * Builds the language dialog in code: a drop-down of every culture name from
 * CultureHelper.CultureNames plus a system-default entry, preselected from the stored choice. Save
 * writes the chosen name through LocalSettingsManager and closes with OK. Cancel closes without
 * writing. This form does not change the running program's culture.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using BriroVan.Integration.Agent.UI.Globalization;
using BriroVan.OfficeCommon.Resources.Resources;

namespace BriroVan.Integration.Agent.UI {
    /// <summary>
    /// Tools > Preferences: the language of the program, saved for the user and used from the
    /// next start on.
    /// </summary>
    public class Preferences : Form {
        private readonly LocalSettingsManager settings = new LocalSettingsManager("BriroVan.Integration.Agent");
        private readonly ComboBox language;

        public Preferences() {
            Text = LocalizedResources.Preferences;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(400, 130);

            // Every known culture name, with the same name in any case as its key.
            if (CultureHelper.CultureNames.Lookup.Count == 0) {
                // Filled only while the table is empty, so later dialogs reuse it; each public
                // static field of CultureNames is read as one culture name.
                foreach (FieldInfo field in typeof(CultureHelper.CultureNames).GetFields(BindingFlags.Public | BindingFlags.Static)) {
                    string name = (string)field.GetValue(null);
                    CultureHelper.CultureNames.Lookup[name] = name;
                }
            }
            // The first entry has an empty key for the system default, so choosing it stores an
            // empty string.
            var choices = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>(string.Empty, LocalizedResources.SystemDefault) };
            foreach (string name in CultureHelper.CultureNames.Lookup.Values) {
                // Each entry shows the name and its native name, e.g. "de-DE" gives "de-DE -
                // Deutsch (Deutschland)".
                choices.Add(new KeyValuePair<string, string>(name, name + " - " + DisplayName(name)));
            }

            var label = new Label { Text = LocalizedResources.Language, Location = new Point(12, 15), AutoSize = true };
            language = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(120, 12), Size = new Size(268, 21), Name = "language" };
            language.DisplayMember = "Value";
            language.ValueMember = "Key";
            // The box takes its list, and so the saved choice, once it has a binding context.
            language.BindingContext = BindingContext;
            language.DataSource = choices;
            // Going through the lookup gives the stored name in the list's own spelling. A stored
            // name not in the table leaves saved null, and the box falls back to the
            // system-default entry.
            CultureHelper.CultureNames.Lookup.TryGetValue(settings.GetPreferredCulture(), out string saved);
            // Set only after DataSource, since before that the box has no items for the value to
            // match.
            language.SelectedValue = saved ?? string.Empty;
            var note = new Label { Text = LocalizedResources.LanguageUsedFromNextStart, Location = new Point(12, 50), Size = new Size(376, 30) };
            var save = new Button { Text = LocalizedResources.Save, DialogResult = DialogResult.OK, Location = new Point(232, 95), Size = new Size(75, 25) };
            var cancel = new Button { Text = LocalizedResources.Cancel, DialogResult = DialogResult.Cancel, Location = new Point(313, 95), Size = new Size(75, 25) };
            // Runs before the OK result closes the dialog; the cast holds because every Key is a
            // string.
            save.Click += (s, e) => settings.SetPreferredCulture((string)language.SelectedValue);
            Controls.AddRange(new Control[] { label, language, note, save, cancel });
            AcceptButton = save;
            CancelButton = cancel;
        }

        /// <summary>
        /// Falls back to the bare name when .NET does not know the culture, so the list still
        /// builds.
        /// </summary>
        private static string DisplayName(string name) {
            try {
                return CultureInfo.GetCultureInfo(name).NativeName;
            }
            catch (CultureNotFoundException) {
                return name;
            }
        }
    }
}
