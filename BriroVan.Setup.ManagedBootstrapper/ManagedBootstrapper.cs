#nullable disable
using System;
using System.Windows;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

using System.Windows.Threading;

// Names the class that the Burn engine's managed host creates from this assembly.
[assembly: BootstrapperApplication(typeof(BriroVan.Setup.ManagedBootstrapper.ManagedBootstrapper))]

namespace BriroVan.Setup.ManagedBootstrapper
{
    /// <summary>
    /// Burn entry point. It runs detection, shows the window unless quiet, and keeps the WPF
    /// dispatcher running until exit.
    /// </summary>
    public class ManagedBootstrapper : BootstrapperApplication
    {
        public static Dispatcher BootstrapperDispatcher { get; private set; }

        protected override void Run()
        {
            Engine.Log(LogLevel.Verbose, "Launching custom BriroVan.Setup.ManagedBootstrapper UX");

            // Create the current dispatcher for the current thread
            BootstrapperDispatcher = Dispatcher.CurrentDispatcher;

            bool isQuietMode = false;
            foreach (string commandLineArg in Environment.GetCommandLineArgs())
            {
                // Any argument containing "quiet", in any case, hides the window. The same test in
                // the view model enables automatic actions.
                if(commandLineArg.ToLower().Contains("quiet"))
                {
                    isQuietMode = true;
                    break;
                }
            }

            var viewModel = new MainViewModel(this);
            // Detect is asynchronous, and its events are handled while Dispatcher.Run pumps
            // messages below.
            viewModel.Bootstrapper.Engine.Detect();

            MainView view = new MainView();
            view.DataContext = viewModel;
            view.Closed += (sender, e) =>
            {
                BootstrapperDispatcher.InvokeShutdown();
            };
            if(!isQuietMode)
            {
                view.Show();
            }

            // Run the current thread's dispatcher until we exit from our UX
            Dispatcher.Run();

            // The exit code is always 0, whatever the outcome of apply.
            Engine.Quit(0);
        }
    }
}
