using System.Globalization;
using System.Threading;
using BriroVan.OfficeCommon.Resources.Resources;

namespace BriroVan.Integration.Agent.UI.Globalization {
    public static class LocalizationHelper {
        /// <summary>
        /// Sets the culture of this thread, of threads started later and of the shared strings. An
        /// empty name is the invariant culture; an unknown name leaves the cultures as they are.
        /// </summary>
        public static void SetApplicationCulture(string cultureCode) {
            try {
                CultureInfo culture = CultureInfo.GetCultureInfo(cultureCode ?? string.Empty);
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
                CultureInfo.DefaultThreadCurrentCulture = culture;
                CultureInfo.DefaultThreadCurrentUICulture = culture;
                LocalizedResources.Culture = culture;
            }
            catch (CultureNotFoundException ex) {
                Logger.LogError("SetApplicationCulture: " + ex.Message);
            }
        }
    }
}
