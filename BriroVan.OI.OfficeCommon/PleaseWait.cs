using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using BriroVan.OfficeCommon.Resources.Resources;

namespace BriroVan.OI.OfficeCommon
{
    /// <summary>
    /// The "please wait" window shown over the Office window while a check-out, or a save before a
    /// check-in, waits for the server. It runs its own message loop on its own thread, so it stays
    /// drawn while the host is busy, and HideWindow may be called from any thread.
    /// </summary>
    public static class PleaseWait
    {
        private static readonly object _lock = new object();
        private static Form _window;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        /// <summary>
        /// Centres the window over hWnd or, when hWnd is zero, over the window with that class and
        /// title. Window handles exist only on Windows; elsewhere, or when no window is found, it is
        /// centred on the screen. A window already shown is closed first. Returns once it is shown.
        /// </summary>
        public static void ShowWindow(IntPtr hWnd, string lpClassName, string lpWindowName)
        {
            HideWindow();

            Rectangle over = Rectangle.Empty;
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                if (hWnd == IntPtr.Zero) hWnd = FindWindow(lpClassName, lpWindowName);
                if (hWnd != IntPtr.Zero && GetWindowRect(hWnd, out RECT rect))
                {
                    over = Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom);
                }
            }

            using (var shown = new ManualResetEvent(false))
            {
                var thread = new Thread(() =>
                {
                    Form window = CreateWindow(over);
                    window.Shown += (sender, e) =>
                    {
                        lock (_lock) _window = window;
                        shown.Set();
                    };
                    Application.Run(window);
                    lock (_lock) if (_window == window) _window = null;
                });
                thread.IsBackground = true;
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                shown.WaitOne(5000);
            }
        }

        public static void HideWindow()
        {
            Form window;
            lock (_lock)
            {
                window = _window;
                _window = null;
            }
            if (window != null)
            {
                window.BeginInvoke(new MethodInvoker(window.Close));
            }
        }

        private static Form CreateWindow(Rectangle over)
        {
            var window = new Form
            {
                FormBorderStyle = FormBorderStyle.FixedDialog,
                ControlBox = false,
                ShowInTaskbar = false,
                TopMost = true,
                Text = LocalizedResources.BriroVan,
                ClientSize = new Size(260, 70),
                StartPosition = over.IsEmpty ? FormStartPosition.CenterScreen : FormStartPosition.Manual
            };
            if (!over.IsEmpty)
            {
                window.Location = new Point(over.Left + (over.Width - window.Width) / 2, over.Top + (over.Height - window.Height) / 2);
            }
            window.Controls.Add(new Label { Text = LocalizedResources.PleaseWait, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            return window;
        }
    }
}
