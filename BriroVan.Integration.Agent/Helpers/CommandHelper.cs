/*
 * Reads the agent's shared XML configuration file and the Windows registry to decide how files are
 * opened, where per-application data is stored, whether the monitor is shown and how the HTTP
 * proxy is set up. Each configuration reader gets the file path from GetConfigurationFileName and
 * loads the file again on every call, returning defaults when the file is absent.
 * GetApplicationDictionary yields the optional PDF viewer path that FindAssociatedCommand accepts
 * as appCollection, which it tries before searching the registry. GetProxyInstance builds on
 * GetProxyConfigurationValues, and CreateSystemNetNode writes a matching proxy section into a
 * given XML document.
 */
using System.Collections.Generic;
using System.Net;
using System.Xml;

namespace BriroVan.Helpers
{
    using Microsoft.Win32;
    using System;
    using System.Diagnostics;
    using System.IO;

    public static class CommandHelper
    {
        /// <summary>
        /// Returns a command-line template for opening the file, or an empty string when neither
        /// the configured viewer nor any registry hive yields one. The hives are tried in the order
        /// HKCU, HKLM, HKCR, and the first non-empty open command is returned.
        /// </summary>
        public static string FindAssociatedCommand(string pvStrFilename, Dictionary<string, string> appCollection = null)
        {
            Trace.WriteLine("FindAssociatedCommand called for " + pvStrFilename);
            string ext = Path.GetExtension(pvStrFilename);
            string launchPath = string.Empty;

            // IndexOf(".pdf") == 0 matches any extension that starts with ".pdf", in any case. The
            // configured viewer comes before any association in the registry, with the file
            // placeholder quoted as "%1".
            if (ext.IndexOf(".pdf", StringComparison.OrdinalIgnoreCase) == 0 && appCollection?.Count > 0)
            {
                if (appCollection.ContainsKey(".pdf"))
                {
                    launchPath = appCollection[".pdf"];

                }

            }

            if (!string.IsNullOrWhiteSpace(launchPath))
            {
                // Example: a viewer path of C:\Tools\view.exe gives "C:\Tools\view.exe" "%1",
                // leaving the file name for the caller to substitute.
                return "\"" + launchPath + "\" " + "\"%1\"";
            }

            // First, check HKEY_CURRENT_USER
            string registryPath = string.Format("HKEY_CURRENT_USER\\Software\\Classes\\{0}", ext);
            // The default (unnamed) value of the extension key holds the ProgID. Registry.GetValue
            // returns null when the key is absent and the supplied empty default when the value is
            // absent, so both cases fall to the else branch.
            string progId = Registry.GetValue(registryPath, string.Empty, string.Empty) as string;
            if (!string.IsNullOrEmpty(progId))
            {
                Trace.WriteLine("FindAssociatedCommand found registry for " + registryPath);
                string commandKey = string.Format("HKEY_CURRENT_USER\\Software\\Classes\\{0}\\shell\\open\\command", progId);
                string cmd = Registry.GetValue(commandKey, string.Empty, string.Empty) as string;
                if (!string.IsNullOrEmpty(cmd))
                {
                    Trace.WriteLine("FindAssociatedCommand found registry for " + commandKey);
                    Trace.WriteLine(string.Format("\"{0}\" command is associated with {1} extension", cmd, ext));
                    return cmd;
                }
                Trace.WriteLine("FindAssociatedCommand did not find registry for " + commandKey);
                // A ProgID found under HKCU may have its open command only under HKLM, so that
                // hive is checked for the same ProgID before the search moves on.
                commandKey = string.Format("HKEY_LOCAL_MACHINE\\Software\\Classes\\{0}\\shell\\open\\command", progId);
                cmd = Registry.GetValue(commandKey, string.Empty, string.Empty) as string;
                if (!string.IsNullOrEmpty(cmd))
                {
                    Trace.WriteLine("FindAssociatedCommand found registry for " + commandKey);
                    Trace.WriteLine(string.Format("\"{0}\" command is associated with {1} extension", cmd, ext));
                    return cmd;
                }
                Trace.WriteLine("FindAssociatedCommand did not find registry for " + commandKey);
            }
            else
            {
                Trace.WriteLine("FindAssociatedCommand did not find registry for " + registryPath);
            }

            // Then, check HKEY_LOCAL_MACHINE
            registryPath = string.Format("HKEY_LOCAL_MACHINE\\Software\\Classes\\{0}", ext);
            progId = Registry.GetValue(registryPath, string.Empty, string.Empty) as string;
            if (!string.IsNullOrEmpty(progId))
            {
                Trace.WriteLine("FindAssociatedCommand found registry for " + registryPath);
                string commandKey = string.Format("HKEY_LOCAL_MACHINE\\Software\\Classes\\{0}\\shell\\open\\command", progId);
                string cmd = Registry.GetValue(commandKey, string.Empty, string.Empty) as string;

                if (!string.IsNullOrEmpty(cmd))
                {
                    // Only this branch re-quotes commands; those from HKCU and HKCR are returned
                    // as stored. An unquoted command is split at its first '/' so that the
                    // executable part can be wrapped in quotes.
                    if (!cmd.StartsWith(@""""))
                    {
                        var switchIndex = cmd.IndexOf('/');
                        var nonQuotedLength = cmd.Length;
                        if (switchIndex > 0 && switchIndex < nonQuotedLength && cmd[switchIndex] == '/')
                        {
                            // Using switchIndex - 1 drops the character just before the switch,
                            // which is taken to be the separating space. Example: "C:\app\x.exe
                            // /dde" has '/' at 13, giving executable "C:\app\x.exe", arguments
                            // "/dde" and the result "C:\app\x.exe" /dde with the path quoted.
                            var executable = cmd.Substring(0, switchIndex - 1);
                            var arguments = cmd.Substring(switchIndex, cmd.Length - switchIndex);
                            cmd = "\"" + executable + "\" " + arguments;
                        }
                    }

                    Trace.WriteLine("FindAssociatedCommand found registry for " + commandKey);
                    Trace.WriteLine(string.Format("\"{0}\" command is associated with {1} extension", cmd, ext));
                    return cmd;
                }


                Trace.WriteLine("FindAssociatedCommand did not find registry for " + commandKey);
            }
            else
            {
                Trace.WriteLine("FindAssociatedCommand did not find registry for " + registryPath);
            }

            // Then, check HKEY_CLASSES_ROOT
            registryPath = string.Format("HKEY_CLASSES_ROOT\\{0}", ext);
            progId = Registry.GetValue(registryPath, string.Empty, string.Empty) as string;
            if (!string.IsNullOrEmpty(progId))
            {
                Trace.WriteLine("FindAssociatedCommand found registry for " + registryPath);
                string commandKey = string.Format("HKEY_CLASSES_ROOT\\{0}\\shell\\open\\command", progId);
                string cmd = Registry.GetValue(commandKey, string.Empty, string.Empty) as string;
                if (!string.IsNullOrEmpty(cmd))
                {
                    Trace.WriteLine("FindAssociatedCommand found registry for " + commandKey);
                    Trace.WriteLine(string.Format("\"{0}\" command is associated with {1} extension", cmd, ext));
                    return cmd;
                }
                Trace.WriteLine("FindAssociatedCommand did not find registry for " + commandKey);
            }
            else
            {
                Trace.WriteLine("FindAssociatedCommand did not find registry for " + registryPath);
            }
            // Reached when no hive gives a non-empty command.
            return "";
        }

        /// <summary>
        /// Returns the first '/' switch token, up to but not including the next space. Example:
        /// "x.exe /dde %1" has '/' at 6 and a space at 10, giving "/dde". A switch with no space
        /// after it, as at the end of "x.exe /dde", yields an empty string, as does a path with no
        /// '/'.
        /// </summary>
        public static string GetCommandSwitch(string launchPath)
        {
            var switchIndex = launchPath.IndexOf('/');
            if (switchIndex < 0)
            {
                return string.Empty;
            }

            var spaceIndex = launchPath.IndexOf(' ', switchIndex);
            if (spaceIndex >= 0 && launchPath[switchIndex] == '/' && launchPath[spaceIndex] == ' ')
            {
                return launchPath.Substring(switchIndex, spaceIndex - switchIndex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Example: appName "Viewer" gives %AppData%\BriroVan\Viewer by default, or D:\Docs\Viewer
        /// when the flag is true and stgSelectedFolder is D:\Docs.
        /// </summary>
        public static string GetStorageFolder(string appName)
        {
            string storageFolder = Path.Combine(
                                                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                "BriroVan",
                                                appName);

            var configFile = GetConfigurationFileName();

            if (!File.Exists(configFile)) return storageFolder;

            XmlDocument config = new XmlDocument();
            config.Load(configFile);

            // The XPath finds an item element with the given key anywhere in the document and
            // reads its value attribute. The null-conditional yields null when no such item
            // exists, and TryParse rejects null.
            var useSpecificFolder = config.SelectSingleNode("//item[@key='stgUseSpecificFolder']/@value")?.Value;

            // A missing or unparsable flag keeps the default folder under AppData\BriroVan. When
            // the flag is true, the stgSelectedFolder item must exist.
            if (bool.TryParse(useSpecificFolder, out var useSpecificFolderValue) && useSpecificFolderValue)
            {
                storageFolder = config.SelectSingleNode("//item[@key='stgSelectedFolder']/@value").Value;
                storageFolder = Path.Combine(storageFolder, appName);
            }

            return storageFolder;
        }

        public static bool GetShowMonitor()
        {
            bool showMonitor = false;
            var configFile = GetConfigurationFileName();

            if (!File.Exists(configFile)) return showMonitor;

            XmlDocument config = new XmlDocument();
            config.Load(configFile);

            var showMonitorString = config.SelectSingleNode("//item[@key='tblShowMonitor']/@value")?.Value;

            // TryParse sets showMonitor to false when the text is null or not a boolean, so a
            // missing or malformed tblShowMonitor item means false.
            bool.TryParse(showMonitorString, out showMonitor);

            return showMonitor;
        }

        public static string GetConfigurationFileName()
        {
            // The file lives under the machine-wide common application data folder, shared by all
            // users, not under the per-user AppData folder used by GetStorageFolder.
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\BriroVan\Integration\BriroVan.Integration.config";
        }

        public static Dictionary<string, string> GetApplicationDictionary()
        {
            // Holds at most one entry, keyed ".pdf", which is the key FindAssociatedCommand looks
            // up.
            Dictionary<string, string> appDictionary = new Dictionary<string, string>();
            var configFile = GetConfigurationFileName();

            if (!File.Exists(configFile)) return appDictionary;

            XmlDocument config = new XmlDocument();
            config.Load(configFile);
            // Without an appUseDefaultPdf item the default program is used. When it is "false",
            // appPathPdf must also exist.
            string useDefaultPdf = config.SelectSingleNode("//item[@key='appUseDefaultPdf']/@value")?.Value;
            // Only a parsable "false" adds the entry; "true", an unparsable value or a missing
            // item leaves the dictionary empty.
            if (bool.TryParse(useDefaultPdf, out bool useDefaultPdfValue))
            {
                if (!useDefaultPdfValue)
                {
                    useDefaultPdf = config.SelectSingleNode("//item[@key='appPathPdf']/@value").Value;
                    appDictionary.Add(".pdf", useDefaultPdf);
                }
            }

            return appDictionary;
        }
        /// <summary>
        /// All three outputs start false and stay false when the file is missing or has no
        /// prxEnableDefaultProxy item.
        /// </summary>
        public static void GetProxyConfigurationValues(out bool enableDefaultProxy, out bool useDefaultCredentials, out bool useSystemDefault)
        {
            enableDefaultProxy = false;
            useDefaultCredentials = false;
            useSystemDefault = false;
            var configFile = GetConfigurationFileName();

            if (!File.Exists(configFile)) return;

            XmlDocument config = new XmlDocument();
            config.Load(configFile);

            var nodes = config.SelectNodes("//item[@key='prxEnableDefaultProxy']");

            foreach (XmlNode node in nodes)
            {
                var key = node.Attributes["key"].Value;
                // bool.Parse accepts only "true" or "false", ignoring case and surrounding
                // whitespace; any other text throws a FormatException out of this method.
                var boolValue = bool.Parse(node.Attributes["value"].Value);
                if (key == "prxEnableDefaultProxy")
                {
                    // One setting drives all three outputs, so they always come out equal. When
                    // several matching items exist, the last one wins.
                    enableDefaultProxy = boolValue;
                    useDefaultCredentials = boolValue;
                    useSystemDefault = boolValue;
                }

            }
        }
        public static WebProxy GetProxyInstance()
        {
            var enableDefaultProxy = false;
            var useDefaultCredentials = false;
            var useSystemDefault = false;

            GetProxyConfigurationValues(out enableDefaultProxy, out useDefaultCredentials, out useSystemDefault);

            // A null result means no proxy is to be set.
            if (!enableDefaultProxy) return null;

            // With the system default the proxy is the system's own; one without an address goes
            // direct.
#pragma warning disable CS0618
            WebProxy webProxy = useSystemDefault ? WebProxy.GetDefaultProxy() : new WebProxy();
#pragma warning restore CS0618
            if (useDefaultCredentials)
            {
                webProxy.UseDefaultCredentials = true;
            }

            if (useSystemDefault)
            {
                // Building the instance also replaces the process-wide WebRequest.DefaultWebProxy
                // as a side effect.
                WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
            }

            return webProxy;
        }

        /// <summary>
        /// Appends to the document element, so config must already have a root. The section mirrors
        /// what GetProxyInstance does when the setting is on: proxy enabled, default credentials,
        /// and the system default proxy.
        /// </summary>
        public static void CreateSystemNetNode(XmlDocument config)
        {
            XmlElement systemNet = config.CreateElement("system.net");
            // Each call appends a new system.net element without checking whether one is already
            // present.
            config.DocumentElement.AppendChild(systemNet);

            XmlElement defaultProxy = config.CreateElement("defaultProxy");
            defaultProxy.SetAttribute("enabled", "true");
            defaultProxy.SetAttribute("useDefaultCredentials", "true");
            XmlElement proxy = config.CreateElement("proxy");
            proxy.SetAttribute("usesystemdefault", "true");
            defaultProxy.AppendChild(proxy);
            systemNet.AppendChild(defaultProxy);
        }
    }
}
