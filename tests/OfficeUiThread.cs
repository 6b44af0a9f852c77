using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace BriroVan.Tests
{
    /// <summary>
    /// The one WinForms UI thread of the test process, with its message loop, on which the Office
    /// host's windows live, as in Office. Mono's WindowsFormsSynchronizationContext sends every Send
    /// and Post to the thread on which the class was first used (through one static control), which
    /// in a test process may be any test's thread; that control is made this thread's, so that the
    /// contexts the add-ins capture here deliver.
    /// </summary>
    internal static class OfficeUiThread
    {
        private static readonly Control Parking = Start();

        public static T Invoke<T>(Func<T> action)
        {
            return (T)Parking.Invoke(action);
        }

        private static Control Start()
        {
            Control parking = null;
            using (var started = new ManualResetEventSlim())
            {
                var thread = new Thread(() =>
                {
                    parking = new Control();
                    parking.CreateControl();
                    typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, parking);
                    started.Set();
                    Application.Run();
                }) { IsBackground = true };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                started.Wait();
            }
            return parking;
        }
    }
}
