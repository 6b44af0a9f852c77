using System;

using System.Collections.Generic;

using System.Diagnostics;

using System.IO;

using System.Net;


using System.Xml;

namespace BriroVan.Helpers

{
    /// <summary>

    /// Class that will store any helper methods

    /// </summary>

    public static class CommandHelper

    {

        /// <summary>
        /// Finds the shell open command registered for the file's extension, searching the current
        /// user classes, then the local machine classes, then the merged classes root, and returns
        /// the first non-empty command. Returns an empty string when none of the three yields a
        /// command. An application from appCollection for ".pdf" comes before the registry.
        /// </summary>
        public static string FindAssociatedCommand(string pvStrFilename, Dictionary<string, string> appCollection = null)

        {

            Trace.WriteLine("FindAssociatedCommand called for " + pvStrFilename);



            string strCmd;



            string ext = Path.GetExtension(pvStrFilename);



            string cmd = string.Empty;



            // IndexOf == 0 means the extension starts with ".pdf", so ".pdfx" also matches; the
            // comparison ignores case, so ".PDF" does too.
            if (ext.IndexOf(".pdf", StringComparison.OrdinalIgnoreCase) == 0)

            {

                if (appCollection != null && appCollection.Count > 0)

                {

                    if (appCollection.ContainsKey(".pdf"))

                    {

                        cmd = appCollection[".pdf"];

                    }

                }

            }



            // A configured application replaces whatever the registry would return. Builds a
            // quoted command such as "C:\Apps\viewer.exe" "%1" so paths with spaces survive, with
            // %1 left for the file name.
            if ( string.IsNullOrWhiteSpace(cmd)== false)

            {

                return "\"" + cmd + "\" \"%1\"";

            }



            // Look first under current user

            string hkey = string.Format(@"HKEY_CURRENT_USER\Software\Classes\{0}", ext);



            // The default value of the extension key names the file class, for example ".txt"
            // gives "txtfile", whose shell\open\command key holds the launch command.
            string cls = Microsoft.Win32.Registry.GetValue(hkey, string.Empty, string.Empty) as string;



            if (string.IsNullOrEmpty(cls) == false)

            {

                Trace.WriteLine("FindAssociatedCommand found registry for " + hkey);



                // Open command key for extension

                hkey = string.Format(

                    @"HKEY_CURRENT_USER\Software\Classes\{0}\shell\open\command", cls);



                strCmd = Microsoft.Win32.Registry.GetValue(

                    hkey, string.Empty, string.Empty) as string;



                if (string.IsNullOrEmpty(strCmd) == false)

                {

                    Trace.WriteLine("FindAssociatedCommand found registry for " + hkey);



                    Trace.WriteLine(string.Format(

                        "\"{0}\" command is associated with {1} extension",

                        strCmd, ext));



                    return strCmd;

                }

                else

                {

                    Trace.WriteLine("FindAssociatedCommand did not find registry for " + hkey);
                }


                

                // Open command key for extension

                hkey = string.Format(

                    @"HKEY_LOCAL_MACHINE\Software\Classes\{0}\shell\open\command", cls);



                strCmd = Microsoft.Win32.Registry.GetValue(

                    hkey, string.Empty, string.Empty) as string;



                if (string.IsNullOrEmpty(strCmd) == false)

                {

                    Trace.WriteLine("FindAssociatedCommand found registry for " + hkey);



                    Trace.WriteLine(string.Format(

                        "\"{0}\" command is associated with {1} extension",

                        strCmd, ext));



                    return strCmd;

                }

                else

                {

                    Trace.WriteLine("FindAssociatedCommand did not find registry for " + hkey);
                }



            }

            else

            {

                Trace.WriteLine("FindAssociatedCommand did not find registry for " + hkey);
            }





            // Look under local machine

            hkey = string.Format(@"HKEY_LOCAL_MACHINE\Software\Classes\{0}", ext);



            cls = Microsoft.Win32.Registry.GetValue(hkey, string.Empty, string.Empty) as string;



            if (string.IsNullOrEmpty(cls) == false)

            {

                Trace.WriteLine("FindAssociatedCommand found registry for " + hkey);



                // Open command key for extension

                hkey = string.Format(

                    @"HKEY_LOCAL_MACHINE\Software\Classes\{0}\shell\open\command", cls);



                strCmd = Microsoft.Win32.Registry.GetValue(

                    hkey, string.Empty, string.Empty) as string;



                if (string.IsNullOrEmpty(strCmd) == false)

                {

                    //add in missing quotes around the associated application

                    if ( strCmd.StartsWith("\"") == false)

                    {

                        int switchIndex = strCmd.IndexOf('/');

                        int strCmdLen = strCmd.Length;



                        if (switchIndex > 0 && switchIndex < strCmdLen && strCmd[switchIndex] == '/')

                        {

                            // Drops the character before the switch, normally the separating
                            // space: "C:\Prog Files\app.exe /open %1" becomes a quoted "C:\Prog
                            // Files\app.exe" followed by "/open %1".
                            string associatedApplication = strCmd.Substring(0, switchIndex-1);

                            string arguments = strCmd.Substring(switchIndex, strCmd.Length - switchIndex);

                            strCmd = "\"" + associatedApplication + "\" " + arguments;

                        }

                       



                    }



                    Trace.WriteLine("FindAssociatedCommand found registry for " + hkey);



                    Trace.WriteLine(string.Format(

                        "\"{0}\" command is associated with {1} extension",

                        strCmd, ext));



                    return strCmd;

                }

                else

                {

                    Trace.WriteLine("FindAssociatedCommand did not find registry for " + hkey);
                }

            }

            else

            {

                Trace.WriteLine("FindAssociatedCommand did not find registry for " + hkey);
            }





            // Look under all classes

            hkey = string.Format(@"HKEY_CLASSES_ROOT\{0}", ext);



            cls = Microsoft.Win32.Registry.GetValue(hkey, string.Empty, string.Empty) as string;



            if (string.IsNullOrEmpty(cls) == false)

            {

                Trace.WriteLine("FindAssociatedCommand found registry for " + hkey);



                // Open command key for extension

                hkey = string.Format(

                    @"HKEY_CLASSES_ROOT\{0}\shell\open\command", cls);



                strCmd = Microsoft.Win32.Registry.GetValue(

                    hkey, string.Empty, string.Empty) as string;



                if (string.IsNullOrEmpty(strCmd) == false)

                {

                    Trace.WriteLine("FindAssociatedCommand found registry for " + hkey);



                    Trace.WriteLine(string.Format(

                        "\"{0}\" command is associated with {1} extension",

                        strCmd, ext));



                    return strCmd;

                }

                else

                {

                    Trace.WriteLine("FindAssociatedCommand did not find registry for " + hkey);
                }

            }

            else

            {

                Trace.WriteLine("FindAssociatedCommand did not find registry for " + hkey);
            }



            // Empty rather than null so callers can test with string.IsNullOrEmpty.
            return "";

        }



        /// <summary>
        /// Returns the first switch in a launch command, from '/' up to the next space: "app.exe /n
        /// /e" gives "/n". Returns empty when there is no '/' or no space follows it.
        /// </summary>
        public static string GetCommandSwitch(string launchPath)

        {

            int commandIndex = launchPath.IndexOf('/');

            if (commandIndex < 0)

            {

                return string.Empty;

            }

            int spaceIndex = launchPath.IndexOf(' ', commandIndex);



            if (spaceIndex >= 0 && launchPath[commandIndex] == '/' && launchPath[spaceIndex] == ' ')

            {

                return launchPath.Substring(commandIndex, (spaceIndex - commandIndex));

            }

            else

            {

                return string.Empty;

            }

        }



        /// <summary>

        /// Gets the storage folder location based on the user's configuration

        /// </summary>

        /// <param name="appName"></param>

        /// <returns></returns>

        public static string GetStorageFolder(string appName)

        {

            // This is the default folder name

            string folder = Path.Combine(

                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),

                "BriroVan",

                appName);



            // Without a configuration file the default is a per-user folder under the roaming
            // application data path, for example ...\AppData\Roaming\BriroVan\<appName>.
            string configFile = CommandHelper.GetConfigurationFileName();



            if (!File.Exists(configFile))

            {

                // No configuration file

                // Using the default folder

                return folder;

            }



            XmlDocument config = new XmlDocument();

            config.Load(configFile);



            bool useSpecificFolder = false;



            // Check to see if the user has specified a specific folder

            if (bool.TryParse(config.SelectSingleNode("//item[@key='stgUseSpecificFolder']/@value")?.Value, out useSpecificFolder) && useSpecificFolder)

            {

                // Read only when stgUseSpecificFolder parses as true; a missing stgSelectedFolder
                // item then throws a NullReferenceException.
                folder = config.SelectSingleNode(

                    "//item[@key='stgSelectedFolder']/@value").Value;



                // append the application folder to it

                folder = Path.Combine(folder, appName);

            }



            return folder;

        }



        /// <summary>
        /// Returns the tblShowMonitor setting, defaulting to false when the file, the item or a
        /// parseable value is missing.
        /// </summary>
        public static bool GetShowMonitor()

        {

            bool showMonitor = false;



            string configFile = CommandHelper.GetConfigurationFileName();



            if (!File.Exists(configFile))

            {

                // No configuration file

                // Using the default (false)

                return showMonitor;

            }



            XmlDocument config = new XmlDocument();

            config.Load(configFile);



            bool.TryParse(config.SelectSingleNode("//item[@key='tblShowMonitor']/@value")?.Value, out showMonitor);



            return showMonitor;

        }



        /// <summary>

        /// Gets the Configuration/Integration file

        /// </summary>

        /// <returns></returns>

        public static string GetConfigurationFileName()

        {

            // this will be the hard coded company name

            string configFile = Path.Combine(

                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),

                "BriroVan");



            // The file sits in a machine-wide folder, so every user on the computer shares the
            // same integration settings.
            configFile = configFile + @"\Integration\BriroVan.Integration.config";



            return configFile;

        }

        

        /// <summary>

        /// Method that will build the applicaton dictionary from the configuration file.  this

        /// makes it so that we don't have to do this in each line of the CLS file.

        /// </summary>

        public static Dictionary<string, string> GetApplicationDictionary()

        {

            // Maps an extension to an application path; the result is what FindAssociatedCommand
            // accepts as appCollection.
            Dictionary<string, string> appDictionary = new Dictionary<string, string>();



            string configFile = CommandHelper.GetConfigurationFileName();



            if (!File.Exists(configFile))

            {

                // No configuration file

                // Using the default folder

                return appDictionary;

            }



            XmlDocument config = new XmlDocument();

            config.Load(configFile);



            //appPathPdf

            string useDefaultPdf = config.SelectSingleNode(

                "//item[@key='appUseDefaultPdf']/@value")?.Value;

            // A missing appUseDefaultPdf item leaves useDefaultPdf null, which keeps the default.
            bool useDefaultPdfValue = false;



            // A custom PDF application is added only when appUseDefaultPdf parses as false; an
            // unparseable value keeps the default.
            if (bool.TryParse(useDefaultPdf, out useDefaultPdfValue) && useDefaultPdfValue == false)

            {

                useDefaultPdf = config.SelectSingleNode(

                "//item[@key='appPathPdf']/@value").Value;

                appDictionary.Add(".pdf", useDefaultPdf);

            }



            return appDictionary;

        }



        /// <summary>
        /// All three outputs start false and are set together from one prxEnableDefaultProxy item,
        /// so they never differ. With duplicate items the last one wins, and a value that is not
        /// "true" or "false" throws a FormatException.
        /// </summary>
        public static void GetProxyConfigurationValues(out bool enableDefaultProxy, out bool useDefaultCredentials, out bool useSystemDefault)

        {

            enableDefaultProxy = false;

            useDefaultCredentials = false;

            useSystemDefault = false;



            string configFile = CommandHelper.GetConfigurationFileName();



            if (!File.Exists(configFile))

            {

                // No configuration file

                // Using the default folder

                return;

            }



            XmlDocument config = new XmlDocument();

            config.Load(configFile);



            foreach (XmlNode node in config.SelectNodes("//item[@key='prxEnableDefaultProxy']"))

            {

                string strKey = node.Attributes["key"].Value;

                bool value = bool.Parse(node.Attributes["value"].Value);

                if (strKey == "prxEnableDefaultProxy")

                {

                    enableDefaultProxy = value;

                    useDefaultCredentials = value;

                    useSystemDefault = value;

                }

            }

        }



        /// <summary>
        /// Returns null when proxy use is off, so callers must handle null.
        /// </summary>
        public static WebProxy GetProxyInstance()

        {

            bool enableDefaultProxy;

            bool useDefaultCredentials;

            bool useSystemDefault;



            GetProxyConfigurationValues(

                out enableDefaultProxy, out useDefaultCredentials,

                out useSystemDefault);



            if (enableDefaultProxy == false)

            {

                return null;

            }



            // With the system default the proxy is the system's own; one without an address goes
            // direct.
#pragma warning disable CS0618
            WebProxy webProxy = useSystemDefault ? WebProxy.GetDefaultProxy() : new WebProxy();
#pragma warning restore CS0618



            if (useDefaultCredentials == true)

            {

                webProxy.UseDefaultCredentials = true;

            }



            if (useSystemDefault == true)

            {

                // Changes the process-wide default proxy for every later WebRequest, not only the
                // returned instance.
                WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();

            }

            

            return webProxy;

        }



        /// <summary>
        /// Appends a system.net/defaultProxy element that turns on the system proxy with default
        /// credentials. The document must already have a root element, and calling this twice adds
        /// a second system.net node.
        /// </summary>
        public static void CreateSystemNetNode(XmlDocument config)

        {

            XmlElement systemNetNode = config.CreateElement("system.net");

            config.DocumentElement.AppendChild(systemNetNode);



            XmlElement defaultProxyNode = config.CreateElement("defaultProxy");

            defaultProxyNode.SetAttribute("enabled", "true");

            defaultProxyNode.SetAttribute("useDefaultCredentials", "true");



            XmlElement proxyNode = config.CreateElement("proxy");

            proxyNode.SetAttribute("usesystemdefault", "true");

            defaultProxyNode.AppendChild(proxyNode);

            systemNetNode.AppendChild(defaultProxyNode);

        }



    }

}
