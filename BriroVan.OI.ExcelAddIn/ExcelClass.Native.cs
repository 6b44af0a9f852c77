using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;

namespace BriroVan.OI.ExcelAddIn
{
    /// <summary>
    /// The fields of ExcelClass, and the Windows calls it makes.
    /// </summary>
    public partial class ExcelClass
    {
        private ThisAddIn _addInInst;
        private Workbook _workbook;
        private ExcelClassHelpers _excelHelpers;

        /// <summary>
        /// One lock for every instance: links are drawn and removed one at a time.
        /// </summary>
        private static readonly object AccessLock;

        /// <summary>
        /// True: link pictures move and size with their cells; false: they only move.
        /// </summary>
        public bool UseLinkPropMoveAndSize { get; set; }

        /// <summary>
        /// True makes a jump to a link wait for the jump timer, as when Excel is blocked.
        /// </summary>
        public bool DelayJumpToItem { get; set; }

        [StructLayout(LayoutKind.Sequential)]
        public partial struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll", EntryPoint = "GetCursorPos")]
        private static extern bool GetCursorPosWin32(out POINT lpPoint);

        [DllImport("user32.dll", EntryPoint = "PostMessage")]
        private static extern bool PostMessageWin32(IntPtr hWnd, UInt32 Msg, UInt32 wParam, UInt32 lParam);

        // Other systems have no user32: the cursor position comes from WinForms there, and no
        // message is posted.
        private static bool GetCursorPos(out POINT lpPoint)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return GetCursorPosWin32(out lpPoint);
            }
            lpPoint = new POINT(Cursor.Position);
            return true;
        }

        private static bool PostMessage(IntPtr hWnd, UInt32 Msg, UInt32 wParam, UInt32 lParam)
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT ? PostMessageWin32(hWnd, Msg, wParam, lParam) : false;
        }
    }

    internal static class NativeMethods
    {
        internal enum WindowMessages : uint
        {
            WM_KEYDOWN = 0x0100
        }
    }
}
