using Microsoft.Win32;

namespace BriroVan.Integration.Agent.UI.Globalization {
    /// <summary>
    /// The user's own settings of a program, kept under HKEY_CURRENT_USER\Software\BriroVan\&lt;program&gt;.
    /// </summary>
    public class LocalSettingsManager {
        private const string PreferredCultureName = "PreferredCulture";
        private readonly string keyName;

        public LocalSettingsManager(string appName) {
            this.keyName = @"Software\BriroVan\" + appName;
        }

        /// <summary>
        /// The culture name chosen in Preferences, or an empty string when none was chosen.
        /// </summary>
        public string GetPreferredCulture() {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(this.keyName)) {
                return key?.GetValue(PreferredCultureName) as string ?? string.Empty;
            }
        }

        public void SetPreferredCulture(string cultureName) {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(this.keyName)) {
                key.SetValue(PreferredCultureName, cultureName ?? string.Empty);
                key.Flush();
            }
        }
    }
}
