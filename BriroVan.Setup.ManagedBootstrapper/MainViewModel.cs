/*
 * Drives a WiX Burn bootstrapper UI: it subscribes to the engine's detect, plan and apply events,
 * turns their results into bindable flags for the window, and starts install or uninstall planning
 * from commands. During detection it records related bundle and MSI versions and reads
 * command-line switches. On DetectComplete it decides whether to show the install controls or a
 * version mismatch message, and in quiet mode it runs the matching command itself. Executing a
 * command writes command-line values and names derived from the executable's file name into engine
 * string variables before calling Plan. A successful plan triggers Apply, and apply completion
 * shuts down the dispatcher.
 */
#nullable disable

using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using BriroVan.Common.DomainParser;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using System.Net;

namespace BriroVan.Setup.ManagedBootstrapper
{
    public class MainViewModel : ViewModelBase
    {
        private bool _installEnabled;
        private bool _uninstallEnabled;
        private bool _showVersionMismatch = false;
        private bool _isThinking = false;
        private WindowState _currentWindowState;
        /// <summary>
        /// These are set from the process arguments in OnDetectPackageComplete and read in
        /// OnDetectComplete to decide whether a command runs without user input.
        /// </summary>
        public bool QuietArgument = false;
        public bool InstallArgument = false;
        public bool UninstallArgument = false;

        private RelayCommand _installCommand;

        private RelayCommand _uninstallCommand;

        private RelayCommand _exitCommand;

        /// <summary>
        /// Handlers are attached here, before ManagedBootstrapper.Run calls Engine.Detect, so the
        /// detect events reach this instance.
        /// </summary>
        public MainViewModel( BootstrapperApplication bootstrapper)
        {
            Bootstrapper = bootstrapper;
            Bootstrapper.Error += new EventHandler<Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs>(OnError);
            Bootstrapper.DetectBegin += new EventHandler<DetectBeginEventArgs>(OnDetectBegin);
            Bootstrapper.DetectRelatedMsiPackage += new EventHandler<DetectRelatedMsiPackageEventArgs>(OnDetectRelatedMsiPackage);
            Bootstrapper.DetectRelatedBundle += new EventHandler<DetectRelatedBundleEventArgs>(OnDetectRelatedBundle);
            Bootstrapper.DetectPackageComplete += new EventHandler<DetectPackageCompleteEventArgs>(OnDetectPackageComplete);
            Bootstrapper.DetectComplete += new EventHandler<DetectCompleteEventArgs>(OnDetectComplete);
            Bootstrapper.ApplyComplete += new EventHandler<ApplyCompleteEventArgs>(OnApplyComplete);
            Bootstrapper.PlanComplete += new EventHandler<PlanCompleteEventArgs>(OnPlanComplete);
        }

        // Variables for handling mismatched versions
        public Version WixBundleVersion { get; set; }
        /// <summary>
        /// Set from DetectRelatedBundle; any non-null value makes OnDetectComplete show the
        /// mismatch message instead of the install controls.
        /// </summary>
        public Version RelatedBundleVersion { get; set; }
        public Version RelatedMSIVersion { get; set; }
        /// <summary>
        /// Becomes true once any related MSI is reported with a version, and nothing here resets
        /// it.
        /// </summary>
        public bool RelatedMSIVersionMismatch { get; set; } = false;
        public string WixBundleName { get; set; }
        public string RelatedMSIDisplayName { get; set; }
        /// <summary>
        /// Product code of the last related MSI reported; used to find that product's DisplayName
        /// under the machine Uninstall key.
        /// </summary>
        public string RelatedMsiPackageCode { get; set; }
        

        /// <summary>
        /// Becomes true when the BriroVan_ package is detected absent, and InstallCommand's
        /// CanExecute reads it.
        /// </summary>
        public bool InstallEnabled
        {
            get => _installEnabled;
            set
            {
                _installEnabled = value;
                RaisePropertyChanged(nameof(InstallEnabled));
            }
        }

        public bool UninstallEnabled
        {
            get => _uninstallEnabled;
            set
            {
                _uninstallEnabled = value;
                RaisePropertyChanged(nameof(UninstallEnabled));
            }
        }

        public bool ShowVersionMismatch
        {
            get => _showVersionMismatch;
            set
            {
                _showVersionMismatch = value;
                RaisePropertyChanged(nameof(ShowVersionMismatch));
            }
        }

        /// <summary>
        /// Starts true and turns false only when a mismatch is found; while it is false, quiet mode
        /// runs neither command.
        /// </summary>
        private bool _showInstall = true;
        public bool ShowInstall
        {
            get => _showInstall;
            set
            {
                _showInstall = value;
                RaisePropertyChanged(nameof(ShowInstall));
            }
        }


        public bool IsThinking
        {
            get => _isThinking;
            set
            {
                _isThinking = value;
                RaisePropertyChanged(nameof(IsThinking));
            }
        }

        private string _isThinkingMessage = string.Empty;

        public string IsThinkingMessage
        {
            get => _isThinkingMessage;
            set
            {
                _isThinkingMessage = value;
                RaisePropertyChanged(nameof(IsThinkingMessage));
            }
        }

        private bool _notStarted = true;

        public bool NotStarted
        {
            get => _notStarted;
            set
            {
                _notStarted = value;
                // Passing false also minimizes the window, so starting an operation hides the UI
                // while the engine works.
                if (!value)
                {
                    CurrentWindowState = WindowState.Minimized;
                }
                RaisePropertyChanged(nameof(NotStarted));
            }
        }

        public WindowState CurrentWindowState
        {
            get => _currentWindowState;
            set
            {
                _currentWindowState = value;
                RaisePropertyChanged(nameof(CurrentWindowState));
            }
        }

      /// <summary>
      /// Each command is created once on first access; its CanExecute reads the enabled flag, so
      /// the command follows the detected package state.
      /// </summary>
      public RelayCommand InstallCommand => _installCommand ?? (_installCommand = new RelayCommand(InstallExecute, () => InstallEnabled == true));

      public RelayCommand UninstallCommand => _uninstallCommand ?? (_uninstallCommand = new RelayCommand(UninstallExecute, () => UninstallEnabled == true));

      public RelayCommand ExitCommand => _exitCommand ?? (_exitCommand = new RelayCommand(ExitExecute));

      public BootstrapperApplication Bootstrapper { get; private set; }

        /// <summary>
        /// Clears both enabled flags first so that no second command can start, then copies install
        /// options into engine variables and requests an install plan.
        /// </summary>
        private void InstallExecute()
      {
            Bootstrapper.Engine.Log(LogLevel.Standard,"InstallExecute()");

            IsThinking = true;
            IsThinkingMessage = "Installation in progress...";
            NotStarted = false;

            InstallEnabled = false;
            UninstallEnabled = false;

            try
            {
                // This is the whole raw command line, including the executable path, so each check
                // is a case-sensitive substring match; for example, DISABLETOOLS=1 anywhere sets
                // DISABLETOOLS to "1".
                string commandLineArgs = Environment.CommandLine;
                if (commandLineArgs.Contains("SECUREWEBSITEMODE=0"))
                {
                    Bootstrapper.Engine.Log(LogLevel.Standard, "SECUREWEBSITEMODE=0 argument found, setting SECUREWEBSITEMODE variable");
                    Bootstrapper.Engine.StringVariables["SECUREWEBSITEMODE"] = "0";
                }
                string[] commandLineFlags = new string[]
                {
                    "DISABLEWEBSITE",
                    "DISABLETOOLS",
                    "DISABLESERVICES",
                    "UNSAFEMACHINEKEY"
                };
                foreach (string checkForFlag in commandLineFlags)
                {
                    if (commandLineArgs.Contains(checkForFlag + "=1"))
                    {
                        Bootstrapper.Engine.Log(LogLevel.Standard, checkForFlag + "=1 argument found, setting " + checkForFlag + " variable");
                        Bootstrapper.Engine.StringVariables[checkForFlag] = "1";
                    }
                }
                string[] overridevariables = new string[]
                {
                    "OVERRIDEWEBINSTALLDIR",
                    "OVERRIDEAPPINSTALLDIR"
                };
                //NOTE: Possible values without and with quote characters
                // OVERRIDEWEBINSTALLDIR=D:\Websites
                // OVERRIDEAPPINSTALLDIR="D:\Program Files\BriroVan"
                foreach (string checkForVariable in overridevariables)
                {
                    string value = "";
                    if (commandLineArgs.Contains(checkForVariable + "="))
                    {
                        // posStart is the first character after the equals sign of the first
                        // occurrence; if nothing follows it, the next line throws and the outer
                        // catch logs it, skipping the remaining steps.
                        int posStart = commandLineArgs.IndexOf(checkForVariable + "=") + checkForVariable.Length + 1;
                        if (commandLineArgs[posStart] == '"')
                        {
                            // Find the matching closing quote; without one the value runs to the end of the line
                            int posEnd = commandLineArgs.IndexOf('"', posStart + 1);
                            if (posEnd < 0) posEnd = commandLineArgs.Length;
                            // The quotes are stripped, so "D:\Program Files\BriroVan" is stored as
                            // D:\Program Files\BriroVan.
                            value = commandLineArgs.Substring(posStart + 1, posEnd - (posStart + 1));
                            Bootstrapper.Engine.Log(LogLevel.Standard, checkForVariable + " argument found, value " + value + ", setting variable");
                            Bootstrapper.Engine.StringVariables[checkForVariable] = value;
                        }
                        else
                        {
                            // An unquoted value ends at the next space or at the end of the line;
                            // for example, OVERRIDEWEBINSTALLDIR=D:\Websites /quiet gives
                            // D:\Websites.
                            int posEnd = commandLineArgs.IndexOf(' ', posStart + 1);
                            if (posEnd > -1)
                            {
                                value = commandLineArgs.Substring(posStart, posEnd - posStart);
                            }
                            else
                            {
                                value = commandLineArgs.Substring(posStart);
                            }
                            Bootstrapper.Engine.Log(LogLevel.Standard, checkForVariable + " argument found, value " + value + ", setting variable");
                            Bootstrapper.Engine.StringVariables[checkForVariable] = value;
                        }
                    }
                }
                // The server name is taken from the running executable's own path, which is
                // URL-decoded first so that percent-escaped characters in the file name are
                // restored.
                string servername = FileNameToDomainName.GetServerNameFromFileName(WebUtility.UrlDecode(Process.GetCurrentProcess().MainModule.FileName));
                FileNameToDomainName fileNameToDomainName = new FileNameToDomainName();
                // If the conversion fails, no domain, IP or protocol variable is set; a DNS result
                // fills the domain variables, and an IP result fills the IP value plus a free zone
                // range name.
                if (fileNameToDomainName.ConvertFileNameToDomainName(servername))
                {
                    if (fileNameToDomainName.IsDNSType)
                    {
                        Bootstrapper.Engine.StringVariables["DOMAINNAME"] = fileNameToDomainName.ServerDomainAndSuffix;
                        Bootstrapper.Engine.StringVariables["SUBDOMAINNAME"] = fileNameToDomainName.ServerSubdomainName;
                    }
                    else if (fileNameToDomainName.IsIPType)
                    {
                        Bootstrapper.Engine.StringVariables["RANGEIPKEYVALUE"] = fileNameToDomainName.IPAddress;
                        Bootstrapper.Engine.StringVariables["RANGEIPKEYNAME"] = FindRangeKey();
                    }
                    // AllowBothProtocols maps to "*", otherwise "https".
                    Bootstrapper.Engine.StringVariables["PROTOCOLVALUE"] = fileNameToDomainName.AllowBothProtocols ? "*" : "https";
                }

            }
            catch (Exception ex)
            {
                // A failure is only logged; variables already set keep their values, and planning
                // still goes ahead.
                Bootstrapper.Engine.Log(LogLevel.Error, "InstallExecute exception " + ex.Message);
            }

            // Planning finishes in OnPlanComplete, which starts Apply.
            Bootstrapper.Engine.Plan(LaunchAction.Install);
        }

        /// <summary>
        /// Returns the first name from Range1 to Range999 that is not yet a subkey of the current
        /// user's zone map Ranges key. It returns an empty string when the key is missing, every
        /// name is taken or reading fails.
        /// </summary>
        private string FindRangeKey()
        {
            string freeRangeName = string.Empty;
            try
            {
                string regpath = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Ranges\";
                using (RegistryKey rangekeys = Registry.CurrentUser.OpenSubKey(regpath, false))
                    if (rangekeys != null)
                {
                    string[] subkeynames = rangekeys.GetSubKeyNames();
                    // For example, existing Range1 and Range2 give Range3; the name match is
                    // case-sensitive.
                    for(int i = 1; i<1000; i++)
                    {
                        if (!subkeynames.Contains("Range" + i.ToString()))
                        {
                            freeRangeName = "Range" + i.ToString();
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Bootstrapper.Engine.Log(LogLevel.Error, "FindRangeKey exception " + ex.Message);
            }
            return freeRangeName;
       }
        /// <summary>
        /// Follows the same steps as InstallExecute but sets no variables and plans an uninstall.
        /// </summary>
        private void UninstallExecute()
        {
            IsThinking = true;
            IsThinkingMessage = "Uninstallation in progress...";
            NotStarted = false;

            InstallEnabled = false;
            UninstallEnabled = false;
            Bootstrapper.Engine.Plan(LaunchAction.Uninstall);
        }

        /// <summary>
        /// Shutting down the dispatcher ends Dispatcher.Run in ManagedBootstrapper.Run, which then
        /// calls Engine.Quit(0).
        /// </summary>
        private void ExitExecute()
        {
            ManagedBootstrapper.BootstrapperDispatcher.InvokeShutdown();
        }

        /// <summary>
        /// Engine errors are only logged, and no UI state changes.
        /// </summary>
        private void OnError(object sender, ErrorEventArgs e)
        {
            Bootstrapper.Engine.Log(LogLevel.Standard, "OnError ErrorMessage: " + e.ErrorMessage + " ErrorCode: " + e.ErrorCode.ToString());
        }

        /// <summary>
        /// Exits without checking e.Status, so a failed apply also closes the installer.
        /// </summary>
        private void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            IsThinking = false;
            InstallEnabled = false;
            UninstallEnabled = false;
            ExitExecute();
        }

        /// <summary>
        /// Reads the bundle's own version and name for the comparisons in OnDetectComplete.
        /// </summary>
        private void OnDetectBegin(object sender, DetectBeginEventArgs e)
        {
            WixBundleVersion = new Version(Bootstrapper.Engine.StringVariables["WixBundleVersion"]);
            WixBundleName = Bootstrapper.Engine.StringVariables["WixBundleName"];
            Bootstrapper.Engine.Log(LogLevel.Standard, "OnDetectBegin WixBundleVersion: " + WixBundleVersion?.ToString());
        }

        /// <summary>
        /// Runs after the per-package events, so the enabled flags and related versions are settled
        /// here. Checks run in order: a related bundle, then a related MSI version, then a
        /// display-name difference; any one of them hides the install controls.
        /// </summary>
        private void OnDetectComplete(object sender, DetectCompleteEventArgs e)
        {
            // Enable or disable buttons
            Bootstrapper.Engine.Log(LogLevel.Standard, "OnDetectComplete WixBundleVersion: " + WixBundleVersion?.ToString() + " RelatedBundleVersion: " + RelatedBundleVersion?.ToString());
            Bootstrapper.Engine.Log(LogLevel.Standard, "OnDetectComplete RelatedMSIVersionMismatch: " + RelatedMSIVersionMismatch.ToString() + " RelatedMSIDisplayName: " + RelatedMSIDisplayName);
            // Version.TryParse on an existing Version's text succeeds, so this branch is taken
            // whenever a related bundle was reported.
            if(RelatedBundleVersion!=null && Version.TryParse(RelatedBundleVersion.ToString(),out _))
            {
                ShowVersionMismatch = true;
                ShowInstall = false;
                Bootstrapper.Engine.Log(LogLevel.Standard, "OnDetectComplete BundleVersionMismatch detected");
            }
            else if(RelatedMSIVersionMismatch)
            {
                ShowVersionMismatch = true;
                ShowInstall = false;
                Bootstrapper.Engine.Log(LogLevel.Standard, "OnDetectComplete RelatedMSIVersionMismatch detected");
            }
            else
            {
                Bootstrapper.Engine.Log(LogLevel.Standard, "OnDetectComplete RelatedMSIDisplayName: " + RelatedMSIDisplayName + " WixBundleName: " + WixBundleName);
                // The name compare ignores case, so names that differ only in case don't count; an
                // empty display name never triggers the message.
                if(!string.IsNullOrEmpty(RelatedMSIDisplayName) && string.Compare(WixBundleName,RelatedMSIDisplayName,true) != 0)
                {
                    Bootstrapper.Engine.Log(LogLevel.Standard, "Displaying RelatedMSIDisplayName message");
                    ShowVersionMismatch = true;
                    ShowInstall = false;
                }
            }
            Bootstrapper.Engine.Log(LogLevel.Standard, string.Format("OnDetectComplete ShowInstall {0} InstallArgument {1} UninstallArgument {2} QuietMode {3}" , ShowInstall, InstallArgument, UninstallArgument,QuietArgument));
            // Quiet auto-run needs ShowInstall, that is, no mismatch. If both arguments are given,
            // install wins: InstallExecute clears UninstallEnabled before the uninstall check
            // runs.
            if (ShowInstall && QuietArgument)
            {
                if(InstallArgument && InstallEnabled && InstallCommand.CanExecute(null))
                {
                    CurrentWindowState = WindowState.Minimized;
                    InstallCommand.Execute(null);
                }
                if (UninstallArgument && UninstallEnabled && UninstallCommand.CanExecute(null))
                {
                    CurrentWindowState = WindowState.Minimized;
                    UninstallCommand.Execute(null);
                }
            }
        }

        private void OnDetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            // Only the last related bundle's version is kept.
            RelatedBundleVersion = e.Version;
            Bootstrapper.Engine.Log(LogLevel.Standard, "OnDetectRelatedBundle e.Version: " + RelatedBundleVersion?.ToString() + " e.ProductCode: " + e.ProductCode);
        }

        private void OnDetectRelatedMsiPackage(object sender, DetectRelatedMsiPackageEventArgs e)
        {
            Bootstrapper.Engine.Log(LogLevel.Standard, "OnDetectRelatedMsiPackage e.Version: " + e.Version?.ToString() + " e.ProductCode: " + e.ProductCode);
            RelatedMsiPackageCode = e.ProductCode;
            RelatedMSIVersion = e.Version;
            // As with bundles, this parse succeeds for any non-null version, so any related MSI
            // with a version sets the mismatch flag.
            if (RelatedMSIVersion!=null && Version.TryParse(RelatedMSIVersion.ToString(), out _))
            {
                RelatedMSIVersionMismatch = true;
                Bootstrapper.Engine.Log(LogLevel.Standard, "OnDetectRelatedMsiPackage MSI Version Mismatch detected.");
            }
        }

        private void OnDetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            Bootstrapper.Engine.Log(LogLevel.Standard, "OnDetectPackageComplete " + e.PackageId + " State: " + e.State.ToString());
            // Only packages whose id starts with "BriroVan_" drive the buttons and argument
            // parsing. Other packages are just logged.
            if (e.PackageId.StartsWith("BriroVan_"))
            {
                Bootstrapper.Engine.Log(LogLevel.Standard, "BriroVan_ package detected");

                // Check the arguments to see if we can do an automatic install/uninstall
                foreach (string commandLineArg in Environment.GetCommandLineArgs())
                {
                    // This is a substring match, so /quiet, -quiet or any argument containing
                    // quiet turns quiet mode on. The variable gets " /quiet" with a leading space.
                    // The flags only ever become true, so rescanning for each BriroVan_ package
                    // changes nothing.
                    if (commandLineArg.ToLower().Contains("quiet"))
                    {
                        Bootstrapper.Engine.StringVariables["QuietInstallArg"] = " /quiet";
                        QuietArgument = true; 
                    }
                    // uninstall is tested first because it contains install; the else keeps an
                    // uninstall argument from also setting InstallArgument.
                    if (commandLineArg.ToLower().Contains("uninstall"))
                    {
                        UninstallArgument = true;
                    }
                    else if (commandLineArg.ToLower().Contains("install"))
                    {
                        InstallArgument = true;
                    }
                }

                // A package in any other state enables neither command.
                if (e.State == PackageState.Absent)
                {
                    Bootstrapper.Engine.Log(LogLevel.Standard, "OnDetectPackageComplete PackageState.Absent detected, InstallEnabled");
                    InstallEnabled = true;
                }
                if (e.State == PackageState.Present)
                {
                    Bootstrapper.Engine.Log(LogLevel.Standard, "OnDetectPackageComplete PackageState.Present detected, UninstallEnabled");
                    UninstallEnabled = true;
                }

                // Runs only for an installed package: the related MSI's product code names its key
                // under the machine Uninstall path, and that key's DisplayName feeds the name
                // check in OnDetectComplete.
                if(e.State == PackageState.Present && !string.IsNullOrEmpty(RelatedMsiPackageCode))
                {
                    string regKeyPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + RelatedMsiPackageCode;
                    Bootstrapper.Engine.Log(LogLevel.Standard,"OnDetectPackageComplete checking registry path for display name of related package: " + regKeyPath);
                    using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(regKeyPath,false))
                    {
                        if(regKey != null)
                        {
                            // A missing DisplayName value yields null, which the name check treats
                            // as no mismatch.
                            RelatedMSIDisplayName = (string)regKey.GetValue("DisplayName");
                            Bootstrapper.Engine.Log(LogLevel.Standard, "OnDetectPackageComplete RelatedMSIDisplayName: " + RelatedMSIDisplayName);
                        }
                    }
                }
            }
        }
        private void OnPlanComplete(object sender, PlanCompleteEventArgs e)
        {
            // Status is an HRESULT: a negative value means planning failed, and then Apply is not
            // started. IntPtr.Zero passes no parent window handle.
            if (e.Status >= 0)
            {
                Bootstrapper.Engine.Apply(IntPtr.Zero);
            }
        }
    }
}
