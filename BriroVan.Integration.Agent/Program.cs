/*
 * Starts the Windows Forms agent so that only one copy runs under the named mutex. It sets the UI
 * culture from a saved preference, or else from the current culture, makes sure the storage folder
 * exists, and parses an optional first argument into file metadata. If another process already
 * holds the mutex, a valid request is passed on as a trigger file in the storage folder and this
 * process exits. Otherwise an invalid request is dropped and the main form runs with the agent
 * instance. Startup exceptions are logged, and the mutex is released on exit.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BriroVan.Integration.Agent.UI.Globalization;
using System.IO;
using BriroVan.Web.Interfaces;
using System.Threading;
using System.Diagnostics;
using System.Globalization;

namespace BriroVan.Integration.Agent
{
    public static class Program
    {
        /// <summary>
        /// Static so that the finally block in Main can reach it after any exception.
        /// </summary>
        static Mutex mutex;

        private static void SetApplicationCulture(string cultureCode)
        {
            LocalizationHelper.SetApplicationCulture(cultureCode);
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                // Registered before anything else, so an exception that escapes Main's own
                // try/catch is still logged and shown.
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                UI.Logger.LogDebug("BriroVan.Integration.Agent Begin");

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // Initialize culture information.
                LocalSettingsManager localSettingsMgr = new LocalSettingsManager("BriroVan.Integration.Agent");

                var userPrefCulture = CultureInfo.CurrentCulture.Name;
                var savedPrefCulture = localSettingsMgr.GetPreferredCulture();
                // An empty saved value means no preference is stored; for example, a saved "fr-FR"
                // overrides a current culture of "en-US".
                if (savedPrefCulture.Length > 0)
                {
                    userPrefCulture = savedPrefCulture;
                }

                SetApplicationCulture(userPrefCulture);

                using (var mainForm = new UI.MainForm())
                {
                    var storageFolder = UI.Agent.GetStorageFolder("BriroVan.Integration.Agent");
                    Directory.CreateDirectory(storageFolder);
                    FileMetadata metadata = null;
                    // Only the first argument is used; any others are ignored.
                    var hasMetadata = args.Count() > 0;
                    if (hasMetadata)
                    {
                        // Backslashes become forward slashes before parsing, so C:\a\b.txt reaches
                        // ParseMetadata as C:/a/b.txt.
                        metadata = FileMetadataHelper.ParseMetadata(args[0].Replace("\\", "/"), storageFolder);
                    }

                    UI.Agent.IsAgentRunningWithoutParams = !hasMetadata;
                    // metadata is still null here when no argument was given.
                    bool requestIsValid = FileMetadataHelper.ValidateRequest(metadata);

                    // If we are already running, create a trigger file and exit.
                    mutex = new Mutex(true, "BriroVan.Integration.Agent", out bool createdNew);
                    // The mutex is owned only if this call created it. If createdNew is false,
                    // another process holds it, so this one only hands the request over.
                    if (!createdNew)
                    {
                        if (requestIsValid)
                        {
                            FileMetadataHelper.SaveMetadataTriggerFile(storageFolder, metadata);
                            UI.Logger.LogDebug("BriroVan.Integration.Agent Agent running, new trigger file created for " + metadata.Filepath);
                        }
                        else
                        {
                            // metadata?.Filepath yields null when no argument was given, so the
                            // message then ends with no path.
                            UI.Logger.LogDebug("BriroVan.Integration.Agent Did not create trigger file because metadata was invalid for " + metadata?.Filepath);
                        }

                        // Returning still runs the finally block and disposes mainForm.
                        return;
                    }
                    // START NORMALLY
                    else
                    {
                        // If the request is not valid, continue normally as if no parameters were supplied.
                        if (!requestIsValid)
                        {
                            // Clearing both the metadata and the flag makes an invalid request
                            // behave exactly like a launch with no arguments.
                            metadata = null;
                            UI.Agent.IsAgentRunningWithoutParams = true;
                        }
                        // If no request, continue normally, as if no parameters were supplied.
                        if (metadata == null || requestIsValid)
                        {
                            // The agent is created only once per process, and it receives the
                            // parsed request, or null when none was given or it is not valid.
                            if (UI.Agent.GetAgent() == null)
                            {
                                UI.Agent.CreateAgentInstance(storageFolder, metadata);
                            }

                            // Blocks until the main form closes; only then do the finally block
                            // and the "End" log run.
                            Application.Run(mainForm);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                UI.Logger.LogError("BriroVan.Integration.Agent Error: " + ex.Message);
            }
            finally
            {
                if (mutex != null)
                {
                    try
                    {
                        // When this process did not create the mutex, it does not own it, so
                        // ReleaseMutex throws; the empty catch absorbs that.
                        mutex.ReleaseMutex();
                    }
                    catch
                    {
                    }
                }
                UI.Logger.LogDebug("BriroVan.Integration.Agent End");
            }
        }

        public static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // If ExceptionObject is not an Exception, the as-cast yields null and this line
                // throws; the empty catch keeps the handler itself from failing.
                UI.Logger.LogDebug("BriroVan.Integration.Agent Unhandled domain Exception " + (e.ExceptionObject as Exception).Message + " " + (e.ExceptionObject as Exception).StackTrace);
                MessageBox.Show((e.ExceptionObject as Exception).Message, "Unhandled domain Exception");
            }
            catch { }
        }
    }
}
