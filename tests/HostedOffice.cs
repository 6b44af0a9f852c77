using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using OfficeHost;
using Xunit;

namespace BriroVan.Tests
{
    /// <summary>
    /// The Office host (stubs/OfficeHost) of one application with its add-in loaded, as a user
    /// starts it: its main window on the test process's Office UI thread. Closed on Dispose, which
    /// drops unsaved changes.
    /// </summary>
    internal sealed class HostedOffice : IDisposable
    {
        private DateTime _lastPress;

        /// <summary>
        /// The application's part is made on the UI thread too: its controls belong to it.
        /// </summary>
        public HostedOffice(Func<IHostedApplication> newApplication, string addInFile)
        {
            Window = OfficeUiThread.Invoke(() =>
            {
                var window = new HostWindow(newApplication(), Path.Combine(TestPrograms.BinFolder, addInFile));
                window.Show();
                return window;
            });
        }

        public HostWindow Window { get; private set; }

        /// <summary>
        /// Runs on the UI thread, as a user's action does, and returns once it has run. (Mono's
        /// Invoke may run it on the calling thread; BeginInvoke does not.)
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
        /// Presses a ribbon button as a user does: a second press of the same button comes after the
        /// add-in's half second that drops a double click.
        /// </summary>
        public void Press(string id)
        {
            Thread.Sleep((int)Math.Max(0, 600 - (DateTime.Now - _lastPress).TotalMilliseconds));
            Run(() => Window.Ribbon.Press(id));
            _lastPress = DateTime.Now;
        }

        public bool IsShown(string id)
        {
            return Run(() => Window.Ribbon.IsShown(id));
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
