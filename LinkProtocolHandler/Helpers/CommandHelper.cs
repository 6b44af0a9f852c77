/*
 * Reads the integration's machine-wide XML configuration and the Windows registry to answer launch
 * questions: which command opens a file type, where an application stores its files, whether a
 * monitor is shown, and which proxy outbound requests use. Every configuration reader builds the
 * file path through GetConfigurationFileName, returns its default when the file is missing, and
 * loads the document again on each call, so edits take effect without a restart.
 * FindAssociatedCommand takes the dictionary built by GetApplicationDictionary, which lets a
 * configured PDF application win over registry associations. GetProxyInstance depends on
 * GetProxyConfigurationValues and also changes the process-wide default proxy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Xml;
using Microsoft.Win32;
using System.Net;
using System.IO;

namespace BriroVan.Helpers
{
    public static class CommandHelper
    {
        /// <summary>
        /// Returns the shell open command for the file's extension, or an empty string when none is
        /// found. The search stops at the first hit, in this order: a configured PDF application;
        /// the HKCU extension's ProgID, with its command under HKCU and then under HKLM; the HKLM
        /// extension's ProgID; and finally HKEY_CLASSES_ROOT. The returned text keeps its
        /// placeholders, for example "C:\Apps\Reader.exe" "%1" with both parts quoted.
        /// </summary>
        public static string FindAssociatedCommand(string pvStrFilename, Dictionary<string, string> appCollection = null)
        {
            Trace.WriteLine("FindAssociatedCommand called for " + pvStrFilename);

            string extension = Path.GetExtension(pvStrFilename);

            string use_pdf = string.Empty;
            // IndexOf(...) == 0 means the extension begins with ".pdf", ignoring case, so ".PDF"
            // also matches; the configured path is used only when the dictionary holds a ".pdf"
            // entry.
            if (extension.IndexOf(".pdf", StringComparison.OrdinalIgnoreCase) == 0 && (appCollection?.Count > 0 && appCollection.ContainsKey(".pdf")))
            {
                use_pdf = appCollection[".pdf"];
            }

            // The configured PDF application comes before any association in the registry.
            if (!string.IsNullOrWhiteSpace(use_pdf))
            {
                // The configured path is wrapped in the same quoted "%1" form that a registry
                // command uses, so callers can strip it the same way; D:\Pdf\viewer.exe becomes
                // "D:\Pdf\viewer.exe" "%1".
                return "\"" + use_pdf + "\" \"%1\"";
            }

            string registryPath = string.Format(@"HKEY_CURRENT_USER\Software\Classes\{0}", extension);
            // Registry.GetValue returns null when the key is missing and the empty default when
            // the value is missing, and the as cast turns any non-string value into null, so
            // IsNullOrEmpty treats all three cases as not found.
            string progId = Registry.GetValue(registryPath, string.Empty, string.Empty) as string;
            if (!string.IsNullOrEmpty(progId))
            {
                Trace.WriteLine("FindAssociatedCommand found registry for " + registryPath);
                string path = string.Format("HKEY_CURRENT_USER\\Software\\Classes\\{0}\\shell\\open\\command", progId);
                string command = Registry.GetValue(path, string.Empty, string.Empty) as string;
                if (!string.IsNullOrEmpty(command))
                {
                    Trace.WriteLine("FindAssociatedCommand found registry for " + path);
                    Trace.WriteLine(string.Format("\"{0}\" command is associated with {1} extension", command, extension));
                    return command;
                }
                else
                {
                    Trace.WriteLine("FindAssociatedCommand did not find registry for " + path);

                    // The ProgID named under HKCU is tried again under HKLM before the search
                    // moves on to the next hive's extension key.
                    path = string.Format("HKEY_LOCAL_MACHINE\\Software\\Classes\\{0}\\shell\\open\\command", progId);
                    command = Registry.GetValue(path, string.Empty, string.Empty) as string;
                    if (!string.IsNullOrEmpty(command))
                    {
                        Trace.WriteLine("FindAssociatedCommand found registry for " + path);
                        Trace.WriteLine(string.Format("\"{0}\" command is associated with {1} extension", command, extension));
                        return command;
                    }
                    else
                    {
                        Trace.WriteLine("FindAssociatedCommand did not find registry for " + path);
                    }
                }
            }
            else
            {
                Trace.WriteLine("FindAssociatedCommand did not find registry for " + registryPath);
            }

            // Reached when the HKCU lookups found nothing; the extension is looked up again under
            // HKLM, which may name a different ProgID.
            registryPath = string.Format(@"HKEY_LOCAL_MACHINE\Software\Classes\{0}", extension);
            progId = Registry.GetValue(registryPath, string.Empty, string.Empty) as string;
            if (!string.IsNullOrEmpty(progId))
            {
                Trace.WriteLine("FindAssociatedCommand found registry for " + registryPath);
                string path = string.Format(@"HKEY_LOCAL_MACHINE\Software\Classes\{0}\shell\open\command", progId);
                string command = Registry.GetValue(path, string.Empty, string.Empty) as string;
                if (!string.IsNullOrEmpty(command))
                {
                    // An unquoted command is quoted up to its first slash. For C:\App\viewer.exe
                    // /n the slash is at index 18, so the executable is Substring(0, 17), giving
                    // C:\App\viewer.exe, and the arguments are "/n". The result is the quoted
                    // executable followed by " /n". The character just before the slash is
                    // dropped. A command with no slash after its first character is returned
                    // unquoted.
                    if (!command.StartsWith("\""))
                    {
                        int index = command.IndexOf('/');
                        int oldLength = command.Length;
                        if (index > 0 && index < oldLength && command[index] == '/')
                        {
                            string executable = command.Substring(0, index - 1);
                            string arguments = command.Substring(index, command.Length - index);
                            command = "\"" + executable + "\"" + " " + arguments;
                        }
                    }
                    Trace.WriteLine("FindAssociatedCommand found registry for " + path);
                    Trace.WriteLine(string.Format("\"{0}\" command is associated with {1} extension", command, extension));
                    return command;
                }
                else
                {
                    Trace.WriteLine("FindAssociatedCommand did not find registry for " + path);
                }
            }
            else
            {
                Trace.WriteLine("FindAssociatedCommand did not find registry for " + registryPath);
            }

            // As a last resort the extension is looked up under HKEY_CLASSES_ROOT, the merged view
            // of per-user and machine classes.
            registryPath = string.Format(@"HKEY_CLASSES_ROOT\{0}", extension);
            progId = Registry.GetValue(registryPath, string.Empty, string.Empty) as string;
            if (!string.IsNullOrEmpty(progId))
            {
                Trace.WriteLine("FindAssociatedCommand found registry for " + registryPath);
                string path = string.Format(@"HKEY_CLASSES_ROOT\{0}\shell\open\command", progId);
                string command = Registry.GetValue(path, string.Empty, string.Empty) as string;
                if (!string.IsNullOrEmpty(command))
                {
                    Trace.WriteLine("FindAssociatedCommand found registry for " + path);
                    Trace.WriteLine(string.Format("\"{0}\" command is associated with {1} extension", command, extension));
                    return command;
                }
                else
                {
                    Trace.WriteLine("FindAssociatedCommand did not find registry for " + path);
                }
            }
            else
            {
                Trace.WriteLine("FindAssociatedCommand did not find registry for " + registryPath);
            }
            // The result is empty, never null, when nothing matched.
            return "";
        }

        /// <summary>
        /// Returns the first switch in a launch command, from the first '/' up to but not including
        /// the next space: "viewer.exe /n file.pdf" gives "/n". With no '/' or no space after it,
        /// the result is empty.
        /// </summary>
        public static String GetCommandSwitch(String launchPath)
        {
            int index = launchPath.IndexOf('/');
            int spaceIndex = index >= 0 ? launchPath.IndexOf(' ', index) : -1;
            if (index >= 0 && spaceIndex >= 0 && launchPath[index] == '/' && launchPath[spaceIndex] == ' ')
            {
                return launchPath.Substring(index, spaceIndex - index);
            }

            return String.Empty;
        }

        /// <summary>
        /// Returns where the named application keeps its files. By default this is
        /// BriroVan\&lt;appName&gt; under the current user's roaming application data folder. When
        /// the configuration turns stgUseSpecificFolder on, it is
        /// &lt;stgSelectedFolder&gt;\&lt;appName&gt; instead.
        /// </summary>
        public static string GetStorageFolder(string appName)
        {
            var data = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "BriroVan", appName);

            if (!File.Exists(GetConfigurationFileName()))
                return data;

            var config = new XmlDocument();
            config.Load(GetConfigurationFileName());

            // The override applies only when stgUseSpecificFolder parses as true; a missing or
            // non-boolean value keeps the default folder.
            if (bool.TryParse(config.SelectSingleNode("//item[@key='stgUseSpecificFolder']/@value")?.Value,
                    out var useCustomDir) && useCustomDir)
            {
                // Once the switch is on, the stgSelectedFolder item must exist; without it the
                // Value access throws to the caller.
                data = config.SelectSingleNode("//item[@key='stgSelectedFolder']/@value").Value;
                data = Path.Combine(data, appName);
            }

            return data;
        }

        /// <summary>
        /// Reads tblShowMonitor and returns false when the file, the item or a valid boolean is
        /// missing.
        /// </summary>
        public static bool GetShowMonitor()
        {
            var showMonitor = false;

            if (!File.Exists(GetConfigurationFileName()))
                return showMonitor;

            var config = new XmlDocument();
            config.Load(GetConfigurationFileName());

            // On failure TryParse leaves showMonitor false, which is also the default result.
            bool.TryParse(config.SelectSingleNode("//item[@key='tblShowMonitor']/@value")?.Value,
                out showMonitor);

            return showMonitor;
        }

        /// <summary>
        /// Builds the machine-wide path of the integration configuration; every reader in this
        /// class checks that this file exists and loads it on each call.
        /// </summary>
        public static string GetConfigurationFileName()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                   @"\BriroVan\Integration\BriroVan.Integration.config";
        }

        /// <summary>
        /// Maps extensions to configured applications. The only entry it can hold is ".pdf", which
        /// is added when appUseDefaultPdf parses as false.
        /// </summary>
        public static Dictionary<string, string> GetApplicationDictionary()
        {
            var appCollection = new Dictionary<string, string>();
            if (!File.Exists(GetConfigurationFileName()))
                return appCollection;

            var config = new XmlDocument();
            config.Load(GetConfigurationFileName());

            var use_pdf = config.SelectSingleNode("//item[@key='appUseDefaultPdf']/@value")?.Value;
            // A missing appUseDefaultPdf and a true one both leave the dictionary empty, so
            // FindAssociatedCommand falls back to the registry.
            if (bool.TryParse(use_pdf, out bool result) && result == false)
            {
                use_pdf = config.SelectSingleNode("//item[@key='appPathPdf']/@value").Value;
                appCollection.Add(".pdf", use_pdf);
            }
            return appCollection;
        }

        /// <summary>
        /// All three outputs start false and stay false when the file or the item is missing.
        /// </summary>
        public static void GetProxyConfigurationValues(out bool enableDefaultProxy, out bool useDefaultCredentials, out bool useSystemDefault)
        {
            enableDefaultProxy = false;
            useDefaultCredentials = false;
            useSystemDefault = false;

            if (!File.Exists(GetConfigurationFileName()))
                return;

            var config = new XmlDocument();
            config.Load(GetConfigurationFileName());

            // Only prxEnableDefaultProxy items are selected, so the key test below always holds;
            // with several such items, the last one wins.
            var settingsNodes = config.SelectNodes("//item[@key='prxEnableDefaultProxy']");

            foreach (XmlNode node in settingsNodes)
            {
                var key = node.Attributes["key"].Value;
                // bool.Parse throws on any value other than true or false, and the exception
                // reaches the caller.
                var value = bool.Parse(node.Attributes["value"].Value);

                if (key == "prxEnableDefaultProxy")
                {
                    // apply the same setting from App config value to these three values
                    enableDefaultProxy = value;
                    useDefaultCredentials = value;
                    useSystemDefault = value;
                }
            }
        }

        /// <summary>
        /// Builds the proxy for outbound requests, or returns null when the configuration leaves
        /// the proxy disabled.
        /// </summary>
        public static WebProxy GetProxyInstance()
        {
            GetProxyConfigurationValues(out var enableDefaultProxy, out var useDefaultCredentials, out var useSystemDefault);

            // Because one key sets all three values, an enabled proxy always comes with default
            // credentials and the system default proxy.
            if (!enableDefaultProxy)
                return null;

            // With the system default the proxy is the system's own; one without an address goes direct.
#pragma warning disable CS0618
            var webProxy = useSystemDefault ? WebProxy.GetDefaultProxy() : new WebProxy();
#pragma warning restore CS0618

            if (useDefaultCredentials)
            {
                webProxy.UseDefaultCredentials = true;
            }

            if (useSystemDefault)
            {
                // Besides returning the proxy, this replaces the process-wide default proxy, which
                // every later WebRequest uses unless it sets its own.
                WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
            }

            return webProxy;
        }

        /// <summary>
        /// Adds a system.net element under the document's root element. It holds a defaultProxy
        /// element, enabled and using default credentials, which holds a proxy element with
        /// usesystemdefault set to true. It does not look for an existing system.net element and
        /// does not save the document; calling it twice adds a second element.
        /// </summary>
        public static void CreateSystemNetNode(XmlDocument config)
        {
            var systemNetNode = config.CreateElement("system.net");
            config.DocumentElement.AppendChild(systemNetNode);

            var defaultProxyNode = config.CreateElement("defaultProxy");
            defaultProxyNode.SetAttribute("enabled", "true");
            defaultProxyNode.SetAttribute("useDefaultCredentials", "true");

            var useSystemDefaultNode = config.CreateElement("proxy");
            useSystemDefaultNode.SetAttribute("usesystemdefault", "true");

            defaultProxyNode.AppendChild(useSystemDefaultNode);
            systemNetNode.AppendChild(defaultProxyNode);
        }
    }
}
