using System;
using System.Windows.Forms;

namespace BriroVan.OI.OfficeCommon
{
    /// <summary>
    /// Lets a window that WinForms does not own, such as the Office main window, own a dialog.
    /// </summary>
    public class WindowWrapper : IWin32Window
    {
        public WindowWrapper(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; private set; }
    }
}
