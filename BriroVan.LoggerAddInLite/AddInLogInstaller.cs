/*
 * At install time, registers the Application event log source that EventLogger writes to, so the
 * source already exists when EventLogger checks for it.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;

namespace BriroVan.LoggerAddInLite
{
    [RunInstaller(true)]
    public class AddInLogInstaller : Installer
    {
        public AddInLogInstaller():base()
        {
            EventLogInstaller eventLogInstaller = new EventLogInstaller();

            eventLogInstaller.Source = "BriroVan.OfficeIntegration.AddIn";
            eventLogInstaller.Log = "Application";

            this.Installers.Add(eventLogInstaller);
        }
    }
}
