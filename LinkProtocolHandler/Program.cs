/*
 * Handles a single "brirovanlink:" URL passed on the command line and dispatches it one of three
 * ways. Main decodes the argument, checks the prefix and restores the scheme. An "ofe|u|" payload
 * opens a local or webdav file with its associated application through LaunchCommand. A "tia|u|"
 * payload hands a path to the integration agent through LaunchAgent. An http or https link is
 * rewritten to the server's relay endpoint and posted as a form. For PDF files, both launch paths
 * may first align Acrobat registry values, controlled by the ConfigureAcrobatRegistrySettings app
 * setting. Called with no arguments, the program shows which command the registry associates with
 * .pdf.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Windows.Forms;
using BriroVan.Helpers;
using BriroVan.Web.Interfaces;
using Microsoft.Win32;

namespace LinkProtocolHandler
{
    class ProgramLinkProtocol
    {
        /// <summary>
        /// Compared case-sensitively with the start of the decoded argument; its length is also how
        /// much Main strips before reading the rest.
        /// </summary>
        private const string TmLinkPrefix = "brirovanlink:";

        /// <summary>
        /// Registers an ETW provider by GUID. A zero return means success, and RegHandle then
        /// identifies the registration for EventWrite and EventUnregister.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true)]
        public static extern UInt32 EventRegister(
            ref Guid guid,
            [Optional] IntPtr EnableCallback,
            [Optional] IntPtr CallbackContext,
            [In, Out] ref long RegHandle);

        /// <summary>
        /// Writes one event for a registered provider; StartWebclientService passes a count of zero
        /// and a null data pointer, so the event carries no payload.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true)]
        public static extern unsafe UInt32 EventWrite(
            long RegHandle,
            EVENT_DESCRIPTOR EventDescriptor,
            uint UserDataCount,
            EventData* UserData);

        [DllImport("Advapi32.dll", SetLastError = true)]
        public static extern UInt32 EventUnregister(
            long RegHandle
            );

        static void Main(string[] args)
        {
            try
            {
                Trace.WriteLine("BriroVan.LinkProtocolHanlder - Begin");

                // With no arguments the program runs as a diagnostic: a message box shows the
                // registry key and command found for .pdf, both empty when none is found.
                if (args.Count() == 0)
                {
                    Trace.WriteLine("No parameters passed, troubleshooting command for PDF");

                    string searchPath = "";
                    string command = ProgramLinkProtocol.FindAssociatedCommand(".pdf", out searchPath);
                    string message = "Troubleshooting:\n" + searchPath + "\n\n.pdf is associated with: " + command + "\n";
                    Trace.WriteLine(message);
                    MessageBox.Show(message, "LinkProtocolHandler.exe");

                    return;
                }

                // Any count other than one is traced and ignored.
                if (args.Count() != 1)
                {
                    Trace.WriteLine("Correct number of arguments was not passed in, ignoring the navigate request");
                    return;
                }

                // Pluses are escaped to %2B first so UrlDecode keeps them as literal plus signs
                // instead of turning them into spaces; "a+b%20c" decodes to "a+b c".
                var link = WebUtility.UrlDecode(args[0].Replace("+", "%2B"));

                // A link shorter than the prefix makes Substring throw, and the outer catch only
                // traces the exception, so the process exits without acting.
                if (link.Substring(0, TmLinkPrefix.Length) != TmLinkPrefix)
                {
                    Trace.WriteLine("BriroVan.LinkProtocolHanlder - doesn't begin with TM link prefix");
                    return;
                }

                var url = link.Remove(0, TmLinkPrefix.Length);
                if (url.Substring(0, 2) == "//" && url.Length > 2)
                    url = url.Substring(2);
                if (url.Substring(0, 5).Equals("https"))
                {
                    url = url.Replace("https/", "https://");
                }
                else if (url.Substring(0, 4).Equals("http"))
                {
                    url = url.Replace("http/", "http://");
                }
                else
                {
                    // After "ofe|u|" the rest is a file path for LaunchCommand; the Length check
                    // keeps an empty path from being passed on.
                    if (url.Substring(0, 6).Equals("ofe|u|") && url.Length > 6)
                    {
                        Trace.WriteLine("BriroVan.LinkProtocolHanlder - launch command received");
                        LaunchCommand(url.Substring(6));
                        return;
                    }

                    // After "tia|u|" the rest goes to LaunchAgent unchanged apart from dropping
                    // the six-character marker.
                    if (url.Substring(0, 6).Equals("tia|u|") && url.Length > 6)
                    {
                        Trace.WriteLine("BriroVan.Integration.Agent - launch command received");
                        LaunchAgent(url.Substring(6));
                        return;
                    }

                    Trace.WriteLine("BriroVan.LinkProtocolHanlder - doesn't begin with http or https");
                    return;
                }

                var uri = new Uri(url);
                var hostWebsite = uri.Host;
                // The port is added only when it differs from the scheme's default, so the text
                // matches how AbsoluteUri writes the host.
                if (!uri.IsDefaultPort)
                    hostWebsite += ":" + uri.Port;
                hostWebsite += "/" + uri.Segments[1];

                //Since we know the format of the URL, no need to parse, just get the index
                var workpaperId = uri.Segments[2].Replace("/", "");
                var groupId = uri.Segments[3].Replace("/", "");
                var bookmarkGuid = uri.Segments[4].Replace("/", "");
                bookmarkGuid = bookmarkGuid + " " + Assembly.GetExecutingAssembly().GetName().Version.ToString();

                // Only an exact sixth segment "NotVisible" stops the request; as the last segment
                // it has no trailing slash.
                if (uri.Segments.Count() > 5 && uri.Segments[5] == "NotVisible")
                {
                    return;
                }

                var newUrl = uri.AbsoluteUri.Replace(hostWebsite, hostWebsite + "WebdavMsofba/RelayNavigateLink/");

                // The three values go into the form body exactly as they were read from the path.
                var postData =
                    $"workpaperId={workpaperId}&groupId={groupId}&bookmarkGuid={bookmarkGuid}";

                Trace.WriteLine(string.Format("BriroVan.LinkProtocolHanlder - url: {0}", newUrl));

                TlsSecurityProtocol.TlsInitialize();

                var request = HttpWebRequest.Create(newUrl) as HttpWebRequest;
                if (request != null)
                {
                    // link to proxy
                    var webProxy = CommandHelper.GetProxyInstance();
                    if (webProxy != null)
                    {
                        request.Proxy = webProxy;
                    }

                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    // Redirects are not followed; a 3xx answer comes back as the response, and
                    // only its status description is traced.
                    request.AllowAutoRedirect = false;
                    // ContentLength is the UTF-8 byte count, which exceeds the string length once
                    // non-ASCII characters appear.
                    var data = Encoding.UTF8.GetBytes(postData);
                    request.ContentLength = data.Length;

                    using (var stream = request.GetRequestStream())
                        stream.Write(data, 0, data.Length);

                    // An error status from the server surfaces as a WebException from GetResponse
                    // and ends in the catch below.
                    using (var response = request.GetResponse() as HttpWebResponse)
                    {
                        if (response != null)
                            Trace.WriteLine(response.StatusDescription);
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure in Main, from a malformed link to a failed request, ends here with
                // only a trace line.
                Trace.WriteLine("BriroVan.LinkProtocolHanlder - caught an exception: " + e.Message);
            }
        }

        /// <summary>
        /// Opens a file with the application registered for its extension. The file must lie in the
        /// agent's storage folder or a UNC webdav folder. For PDFs it may first adjust Acrobat's
        /// registry values, and it nudges the webclient service before starting the process.
        /// </summary>
        private static void LaunchCommand(String path)
        {
            // A link may name any path: only a file in the integration's storage folder, or in a
            // server's webdav folder (\\host@SSL\app\webdav\..., reached through the webclient service
            // below), is opened.
            string storageFolder = Path.GetFullPath(CommandHelper.GetStorageFolder("BriroVan.Integration.Agent")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The path is normalised the same way as the launch argument below, with slashes
            // turned into separators and quotes removed. It is then made absolute so that ".."
            // segments are resolved before the prefix test. The storage folder has a trailing
            // separator, so a sibling such as "...\Agent2" does not match "...\Agent".
            string fullPath = Path.GetFullPath(path.Replace('/', Path.DirectorySeparatorChar).Replace("\"", ""));
            // Both tests ignore case; a drive-letter path outside the storage folder is always
            // refused.
            if (!fullPath.StartsWith(storageFolder, StringComparison.OrdinalIgnoreCase) &&
                !(fullPath.StartsWith(@"\\") && fullPath.IndexOf(@"\webdav\", StringComparison.OrdinalIgnoreCase) > 0))
            {
                Trace.WriteLine("BriroVan.LinkProtocolHanlder - not in the storage folder " + storageFolder + " or a webdav folder, ignoring " + path);
                return;
            }

            Trace.WriteLine("BriroVan.LinkProtocolHanlder - looking up registered app for " + path);
            string searchPath = "";
            // Only the file name is passed, so the lookup depends on the extension alone; an empty
            // result skips the launch without a further trace.
            string command = ProgramLinkProtocol.FindAssociatedCommand(Path.GetFileName(path), out searchPath);
            if (command.Length > 0)
            {
                Trace.WriteLine("BriroVan.LinkProtocolHanlder - associated command " + command);

                // Before electing to launch Acrobat DC, make sure the configuration for the executable is set correctly
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                // Reads this executable's own .config file; the location comes from the assembly's
                // CodeBase URI, unescaped so that escaped characters such as spaces form a real
                // path.
                var appSettings = ConfigurationManager.OpenExeConfiguration(Uri.UnescapeDataString(uri.Path)).AppSettings.Settings;
                var configureAcrobatRegistry = true;
                if (appSettings.AllKeys.Contains("ConfigureAcrobatRegistrySettings"))
                {
                    // TryParse sets the flag to false when the value is not a boolean, so a value
                    // such as "yes" turns the Acrobat step off; the flag stays true only when the
                    // key is absent or parses as true.
                    Boolean.TryParse(appSettings["ConfigureAcrobatRegistrySettings"].Value, out configureAcrobatRegistry);
                }
                if (path.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) && configureAcrobatRegistry)
                {
                    ConfigureAcrobatRegistrySettings();
                }

                // Strips the registry's placeholders so that only the executable remains: a quoted
                // C:\Apps\Reader.exe followed by /n and a quoted %1 becomes just the quoted
                // executable. Other switches, or an unquoted %1, are kept.
                command = command.Replace(" /n", "");
                command = command.Replace(" \"%1\"", "");

                ProcessStartInfo StartInfo = new ProcessStartInfo(path);
                // The file is passed as one quoted argument, built from the path as received
                // rather than from the resolved fullPath.
                StartInfo.Arguments = "\"" + path.Replace('/', Path.DirectorySeparatorChar).Replace("\"", "") + "\"";
                StartInfo.UseShellExecute = true;
                // On Windows NT the working directory receives the whole command string; elsewhere
                // it receives the command's directory part.
                StartInfo.WorkingDirectory = Environment.OSVersion.Platform == PlatformID.Win32NT ? command : Path.GetDirectoryName(command);
                StartInfo.FileName = command;
                StartInfo.Verb = "OPEN";

                Trace.WriteLine("BriroVan.LinkProtocolHanlder - filename " + StartInfo.FileName + " arguments " + StartInfo.Arguments);

                // The webclient service exists only on Windows; elsewhere ServiceController is not implemented.
                ServiceController webclientService = Environment.OSVersion.Platform == PlatformID.Win32NT ? new ServiceController("webclient") : null;
                if (webclientService == null)
                {
                    Trace.WriteLine("BriroVan.LinkProtocolHanlder webclient service is Windows-only");
                }
                else if (webclientService.Status != ServiceControllerStatus.Running)
                {
                    Trace.WriteLine("BriroVan.LinkProtocolHanlder webclient service does not appear to be running: " + webclientService.Status.ToString());
                    StartWebclientService();
                }
                else
                {
                    Trace.WriteLine("BriroVan.LinkProtocolHanlder webclient service appears to be running");
                }

                Trace.WriteLine("BriroVan.LinkProtocolHanlder - Executing: " + StartInfo.FileName + " " + StartInfo.Arguments);
                // With UseShellExecute and the OPEN verb, the executable named in FileName starts
                // with the quoted file path as its argument.
                Process.Start(StartInfo);
            }
        }

        /// <summary>
        /// Applies the same per-version changes for both product names, in this order.
        /// </summary>
        private static void ConfigureAcrobatRegistrySettings()
        {
            Trace.WriteLine("BriroVan.LinkProtocolHanlder - ConfigureAcrobatRegistrySettings: Begin");
            ConfigureAcrobatRegistrySettings("Adobe Acrobat");
            ConfigureAcrobatRegistrySettings("Acrobat Reader");
        }

        /// <summary>
        /// For each listed version, sets AVGeneral\bToggleCustomSaveExperience to 1 under the
        /// current user. It then copies Privileged\bProtectedMode from the machine key into the
        /// user key when the two differ.
        /// </summary>
        private static void ConfigureAcrobatRegistrySettings(String basename)
        {
            // Only these version folders are touched; any other installed version is left as it
            // is.
            var versions = new String[] { "DC", "2015", "2017", "2019", "2020", "2021", "2022" };
            string subkeyHKCU = "AVGeneral";
            string valueNameHKCU = "bToggleCustomSaveExperience";
            string subkeyHKLM = "Privileged";
            string valueNameHKLM = "bProtectedMode";
            try
            {
                RegistryKey registryHKCU = Registry.CurrentUser;
                RegistryKey registryHKLM = Registry.LocalMachine;
                foreach (String version in versions)
                {
                    String fullSubKey = @"Software\Adobe\" + basename + @"\" + version + @"\" + subkeyHKCU;
                    // Only an existing user key is opened for writing; when it is missing, nothing
                    // is created and the loop goes on to the machine check.
                    RegistryKey CUkey = registryHKCU.OpenSubKey(fullSubKey, true);
                    if (CUkey != null)
                    {
                        // If the key exists, but the value is not 1, change it to 1.
                        // If the key doesn't exist, it must be created and set to 1.
                        var existingValue = CUkey.GetValue(valueNameHKCU, null);
                        // Both branches write DWORD 1 and differ only in the trace message, so a
                        // value already at 1 is rewritten unchanged.
                        if (existingValue != null && Convert.ToInt32(existingValue) != 1)
                        {
                            Trace.WriteLine(string.Format("BriroVan.LinkProtocolHanlder - ConfigureAcrobatRegistrySettings: Changing {0}\\{1} from {2} to 1", fullSubKey, valueNameHKCU, existingValue));
                            CUkey.SetValue(valueNameHKCU, 1, RegistryValueKind.DWord);
                        }
                        else
                        {
                            Trace.WriteLine("BriroVan.LinkProtocolHanlder - ConfigureAcrobatRegistrySettings: Adding " + fullSubKey + @"\" + valueNameHKCU + " to 1");
                            CUkey.SetValue(valueNameHKCU, 1, RegistryValueKind.DWord);
                        }
                        CUkey.Close();
                    }

                    // The user's value must be set to the number set for the system
                    fullSubKey = @"Software\Adobe\" + basename + @"\" + version + @"\" + subkeyHKLM;
                    // The machine key is opened read-only; only the user's copy is ever changed.
                    var LMkey = registryHKLM.OpenSubKey(fullSubKey, false);
                    if (LMkey != null)
                    {
                        var existingLMValue = LMkey.GetValue(valueNameHKLM, null);
                        if (existingLMValue != null)
                        {
                            // The user value changes only when the user key and its bProtectedMode
                            // value both already exist. With the machine value at 0 and the user
                            // value at 1, the user value becomes 0; a missing user value stays
                            // missing.
                            CUkey = registryHKCU.OpenSubKey(fullSubKey, true);
                            if (CUkey != null)
                            {
                                // Convert.ToInt32 accepts a DWORD or a numeric string; any other
                                // content throws into the catch below.
                                int systemSettingValue = Convert.ToInt32(existingLMValue);
                                existingLMValue = CUkey.GetValue(valueNameHKLM, null);
                                if (existingLMValue != null && Convert.ToInt32(existingLMValue) != systemSettingValue)
                                {
                                    Trace.WriteLine(string.Format("BriroVan.LinkProtocolHanlder - ConfigureAcrobatRegistrySettings: Changing {0}\\{1} from {2} to {3}", fullSubKey, valueNameHKLM, existingLMValue, systemSettingValue));
                                    CUkey.SetValue(valueNameHKLM, systemSettingValue, RegistryValueKind.DWord);
                                }
                                CUkey.Close();
                            }
                        }
                        LMkey.Close();
                    }
                }
            }
            catch (Exception e)
            {
                // An exception ends the loop for the remaining versions of this product name only;
                // the other name is handled by a separate call.
                Trace.WriteLine("BriroVan.LinkProtocolHanlder - ConfigureAcrobatRegistrySettings: Error " + e.Message);
            }
        }

        /// <summary>
        /// Hands the path to BriroVan.Integration.Agent.exe in this program's own folder instead of
        /// resolving a file association. Unlike LaunchCommand, it applies no folder check, and the
        /// Acrobat step runs only for .pdf paths.
        /// </summary>
        private static void LaunchAgent(String path)
        {
            Trace.WriteLine("BriroVan.LinkProtocolHanlder LaunchAgent " + path);

            // Before electing to launch Acrobat DC, make sure the configuration for the executable is set correctly
            if (path.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
            {
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                var appSettings = ConfigurationManager.OpenExeConfiguration(Uri.UnescapeDataString(uri.Path)).AppSettings.Settings;
                var configureAcrobatRegistry = true;
                if (appSettings.AllKeys.Contains("ConfigureAcrobatRegistrySettings"))
                {
                    // As in LaunchCommand, a value that does not parse turns the Acrobat step off.
                    Boolean.TryParse(appSettings["ConfigureAcrobatRegistrySettings"].Value, out configureAcrobatRegistry);
                }
                if (configureAcrobatRegistry)
                {
                    ConfigureAcrobatRegistrySettings();
                }
            }

            ProcessStartInfo StartInfo = new ProcessStartInfo();
            // The agent receives the path as one quoted argument, with slashes turned into the
            // platform separator and quotes removed.
            StartInfo.Arguments = "\"" + path.Replace('/', Path.DirectorySeparatorChar).Replace("\"", "") + "\"";
            StartInfo.UseShellExecute = true;
            StartInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            StartInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BriroVan.Integration.Agent.exe");
            StartInfo.Verb = "OPEN";
            Trace.WriteLine("BriroVan.LinkProtocolHanlder - Executing: " + StartInfo.FileName + " " + StartInfo.Arguments);
            Process.Start(StartInfo);
        }

        /// <summary>
        /// Registers the provider named by the GUID below, writes a single empty event and
        /// unregisters at once; the method does not wait for the service to start.
        /// </summary>
        private static unsafe void StartWebclientService()
        {
            // The webclient service can be slow to wake up (~5 seconds)
            // Since we don't ship the Win SDK, we don't have QueryTraceProcessingHandle
            // Use a LAW event to wake it up: Provider GUID: {22B6D684-FA63-4578-87C9-EFFCBE6643C7}

            Guid guid = new Guid(0x22b6d684, 0xfa63, 0x4578, 0x87, 0xc9, 0xef, 0xfc, 0xbe, 0x66, 0x43, 0xc7);
            // EventRegister fills regHandle, which is used only when the returned status is zero.
            long regHandle = 0;
            UInt32 err = EventRegister(ref guid, IntPtr.Zero, IntPtr.Zero, ref regHandle);
            if (err == 0)
            {
                Trace.WriteLine("BriroVan.LinkProtocolHanlder StartWebclientService sending event");
                // A fresh descriptor carries Id 1 and level 4, with every other field zero.
                EVENT_DESCRIPTOR descriptor = new EVENT_DESCRIPTOR();

                EventWrite(regHandle, descriptor, 0, null);
                EventUnregister(regHandle);
            }
            else
            {
                // The Win32 error code from registration is traced, and no event is sent.
                Trace.WriteLine("BriroVan.LinkProtocolHanlder StartWebclientService unable to register event: " + err.ToString());
            }
        }

        /// <summary>
        /// Uses the same search order as CommandHelper.FindAssociatedCommand, but without the
        /// configured PDF application and without quoting bare HKLM commands. Through searchPath it
        /// also reports the key and value that matched, for the troubleshooting message.
        /// </summary>
        private static String FindAssociatedCommand(String pvStrFilename, out string searchPath)
        {
            Trace.WriteLine("FindAssociatedCommand called for " + pvStrFilename);

            string extension = Path.GetExtension(pvStrFilename);
            string registryPath = string.Format(@"HKEY_CURRENT_USER\Software\Classes\{0}", extension);
            string progId = Registry.GetValue(registryPath, string.Empty, string.Empty) as string;
            if (!string.IsNullOrEmpty(progId))
            {
                Trace.WriteLine("FindAssociatedCommand found registry for " + registryPath);
                string commandKey = string.Format("HKEY_CURRENT_USER\\Software\\Classes\\{0}\\shell\\open\\command", progId);
                string command = Registry.GetValue(commandKey, string.Empty, string.Empty) as string;
                if (!string.IsNullOrEmpty(command))
                {
                    Trace.WriteLine("FindAssociatedCommand found registry for " + commandKey);
                    Trace.WriteLine(string.Format("\"{0}\" command is associated with {1} extension", command, extension));
                    // searchPath takes the form "Path: <key> Value: <command>".
                    searchPath = "Path: " + commandKey + " Value: " + command;
                    return command;
                }
                else
                {
                    Trace.WriteLine("FindAssociatedCommand did not find registry for " + commandKey);
                    commandKey = string.Format("HKEY_LOCAL_MACHINE\\Software\\Classes\\{0}\\shell\\open\\command", progId);
                    command = Registry.GetValue(commandKey, string.Empty, string.Empty) as string;
                    if (!string.IsNullOrEmpty(command))
                    {
                        Trace.WriteLine("FindAssociatedCommand found registry for " + commandKey);
                        Trace.WriteLine(string.Format("\"{0}\" command is associated with {1} extension", command, extension));
                        searchPath = "Path: " + commandKey + " Value: " + command;
                        return command;
                    }
                    else
                    {
                        Trace.WriteLine("FindAssociatedCommand did not find registry for " + commandKey);
                    }
                }
            }
            else
            {
                Trace.WriteLine("FindAssociatedCommand did not find registry for " + registryPath);
            }

            registryPath = string.Format(@"HKEY_LOCAL_MACHINE\Software\Classes\{0}", extension);
            progId = Registry.GetValue(registryPath, string.Empty, string.Empty) as string;
            if (!string.IsNullOrEmpty(progId))
            {
                Trace.WriteLine("FindAssociatedCommand found registry for " + registryPath);
                string commandKey = string.Format("HKEY_LOCAL_MACHINE\\Software\\Classes\\{0}\\shell\\open\\command", progId);
                string command = Registry.GetValue(commandKey, string.Empty, string.Empty) as string;
                if (!string.IsNullOrEmpty(command))
                {
                    Trace.WriteLine("FindAssociatedCommand found registry for " + commandKey);
                    Trace.WriteLine(string.Format("\"{0}\" command is associated with {1} extension", command, extension));
                    searchPath = "Path: " + commandKey + " Value: " + command;
                    return command;
                }
                else
                {
                    Trace.WriteLine("FindAssociatedCommand did not find registry for " + commandKey);
                }
            }
            else
            {
                Trace.WriteLine("FindAssociatedCommand did not find registry for " + registryPath);
            }

            registryPath = string.Format(@"HKEY_CLASSES_ROOT\{0}", extension);
            progId = Registry.GetValue(registryPath, string.Empty, string.Empty) as string;
            if (!string.IsNullOrEmpty(progId))
            {
                Trace.WriteLine("FindAssociatedCommand found registry for " + registryPath);
                string commandKey = string.Format(@"HKEY_CLASSES_ROOT\{0}\shell\open\command", progId);
                string command = Registry.GetValue(commandKey, string.Empty, string.Empty) as string;
                if (!string.IsNullOrEmpty(command))
                {
                    Trace.WriteLine("FindAssociatedCommand found registry for " + commandKey);
                    Trace.WriteLine(string.Format("\"{0}\" command is associated with {1} extension", command, extension));
                    searchPath = "Path: " + commandKey + " Value: " + command;
                    return command;
                }
                else
                {
                    Trace.WriteLine("FindAssociatedCommand did not find registry for " + commandKey);
                }
            }
            else
            {
                Trace.WriteLine("FindAssociatedCommand did not find registry for " + registryPath);
            }
            // Both results are empty when no hive yields a command, so callers test the command's
            // Length.
            searchPath = "";
            return "";
        }

        /// <summary>
        /// Declared as a class, so passing it by value to EventWrite marshals a pointer to these 16
        /// bytes, which matches the native descriptor pointer parameter. The explicit offsets
        /// reproduce the native EVENT_DESCRIPTOR layout.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 16)]
        public class EVENT_DESCRIPTOR
        {
            [FieldOffset(0)] private UInt16 Id = 1;
            [FieldOffset(2)] private Byte Version;
            [FieldOffset(3)] private Byte Channel;
            [FieldOffset(4)] private Byte Level = 4; // Information level
            [FieldOffset(5)] private Byte Opcode;
            [FieldOffset(6)] private UInt16 Task;
            [FieldOffset(8)] private Int64 Keyword;
        }

        /// <summary>
        /// Mirrors the native EVENT_DATA_DESCRIPTOR: a 64-bit data address, its size in bytes and a
        /// reserved field. StartWebclientService passes none of these.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 16)]
        public struct EventData
        {
            [FieldOffset(0)]
            internal UInt64 DataPointer;
            [FieldOffset(8)]
            internal UInt32 Size;
            [FieldOffset(12)]
            internal Int32 Reserved;
        }
    }
}
