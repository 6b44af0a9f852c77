using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using OfficeHost;
using Xunit;

namespace BriroVan.Tests
{
    /// <summary>
    /// The Office host (stubs/OfficeHost) in this process, as a user starts it: its main window with
    /// an add-in loaded, on the UI thread, which runs the message loop for every host of the test
    /// run, as Office's one UI thread does. Closed on Dispose, which drops unsaved changes.
    /// </summary>
    internal sealed class HostedOffice : IDisposable
    {
        private static readonly Control UiThread = StartUiThread();

        /// <summary>
        /// The application's part is made on the UI thread too: its controls must belong to it.
        /// </summary>
        public HostedOffice(Func<IHostedApplication> newApplication, string addInFile)
        {
            Window = (HostWindow)UiThread.EndInvoke(UiThread.BeginInvoke(new Func<HostWindow>(() =>
            {
                var window = new HostWindow(newApplication(), Path.Combine(TestPrograms.BinFolder, addInFile));
                window.Show();
                return window;
            })));
        }

        private static Control StartUiThread()
        {
            Control control = null;
            using (var started = new ManualResetEventSlim())
            {
                var thread = new Thread(() =>
                {
                    WindowsFormsSynchronizationContext.AutoInstall = false;
                    SynchronizationContext.SetSynchronizationContext(new ThreadContext());
                    control = new Control();
                    control.CreateControl();
                    started.Set();
                    System.Windows.Forms.Application.Run();
                }) { IsBackground = true };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                started.Wait();
            }
            return control;
        }

        public HostWindow Window { get; private set; }

        /// <summary>
        /// Runs on the host's UI thread, as a user's action does, and returns once it has run.
        /// (Mono's Invoke may run it on the calling thread; BeginInvoke does not.)
        /// </summary>
        public void Run(Action action)
        {
            Run(() =>
            {
                action();
                return true;
            });
        }

        public T Run<T>(Func<T> function)
        {
            try
            {
                return (T)Window.EndInvoke(Window.BeginInvoke(function));
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// Presses a ribbon button as the user does.
        /// </summary>
        public void Press(string id)
        {
            Run(() => Window.Ribbon.Press(id));
        }

        public bool IsShown(string id)
        {
            return Run(() => Window.Ribbon.IsShown(id));
        }

        /// <summary>
        /// What WindowsFormsSynchronizationContext is on Windows: it runs what is posted on this
        /// thread's message loop. Mono's sends everything to the thread that made the process's
        /// first control, which in a test run may be another test's thread.
        /// </summary>
        private sealed class ThreadContext : SynchronizationContext
        {
            private readonly Thread _thread = Thread.CurrentThread;
            private readonly Control _control = new Control();

            public ThreadContext()
            {
                _control.CreateControl();
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                _control.BeginInvoke(d, state);
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == _thread) d(state);
                else _control.EndInvoke(_control.BeginInvoke(d, state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }

        public void Dispose()
        {
            using (MessageBoxes.Answer(DialogResult.No))
            {
                Run(() => Window.Close());
            }
        }
    }
}
