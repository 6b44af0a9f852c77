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
    /// an add-in loaded, on a thread of its own that runs the message loop. Closed on Dispose, which
    /// drops unsaved changes.
    /// </summary>
    internal sealed class HostedOffice : IDisposable
    {
        private readonly Thread _thread;

        /// <summary>
        /// The application's part is made on the UI thread too: its controls must belong to it.
        /// </summary>
        public HostedOffice(Func<IHostedApplication> newApplication, string addInFile)
        {
            var loaded = new ManualResetEventSlim();
            _thread = new Thread(() =>
            {
                WindowsFormsSynchronizationContext.AutoInstall = false;
                SynchronizationContext.SetSynchronizationContext(new ThreadContext());
                Window = new HostWindow(newApplication(), Path.Combine(TestPrograms.BinFolder, addInFile));
                Window.Load += (sender, e) => loaded.Set();
                System.Windows.Forms.Application.Run(Window);
            });
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.Start();
            Assert.True(loaded.Wait(30000), "The host did not start");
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
        /// first control, which in a test run is another test's thread.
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
                Window.BeginInvoke(new MethodInvoker(Window.Close));
                _thread.Join(30000);
            }
        }
    }
}
