using System;
using System.Runtime.InteropServices;

namespace BriroVan.Web.Interfaces
{
    /// <summary>
    /// Managed mirror of the native WINTRUST_DATA passed to WinVerifyTrust; the field order follows
    /// the native layout. It verifies one file, without UI and without revocation checks.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct WINTRUST_DATA
    {
        public UInt32 cbStruct;
        public IntPtr pPolicyCallbackData;
        public IntPtr pSIPClientData;
        public UiChoice dwUIChoice;
        public RevocationCheckFlags fdwRevocationChecks;
        public UnionChoice dwUnionChoice;
        /// <summary>
        /// Points at an unmanaged copy of the WINTRUST_FILE_INFO, which lives as long as the process.
        /// </summary>
        public IntPtr pFile;
        public StateAction dwStateAction;
        public IntPtr hWVTStateData;
        public IntPtr pwszURLReference;
        public TrustProviderFlags dwProvFlags;
        public UIContext dwUIContext;

        public WINTRUST_DATA(WINTRUST_FILE_INFO fileInfo)
        {
            cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
            pPolicyCallbackData = IntPtr.Zero;
            pSIPClientData = IntPtr.Zero;
            dwUIChoice = UiChoice.NoUI;
            fdwRevocationChecks = RevocationCheckFlags.None;
            dwUnionChoice = UnionChoice.File;
            pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            Marshal.StructureToPtr(fileInfo, pFile, false);
            dwStateAction = StateAction.Ignore;
            hWVTStateData = IntPtr.Zero;
            pwszURLReference = IntPtr.Zero;
            dwProvFlags = TrustProviderFlags.Safer;
            dwUIContext = UIContext.Execute;
        }
    }

    /// <summary>
    /// Owns a block of unmanaged memory and frees it, by the method that allocated it, on Dispose.
    /// </summary>
    internal sealed class UnmanagedPointer : IDisposable
    {
        private IntPtr _pointer;
        private readonly AllocMethod _method;

        public UnmanagedPointer(IntPtr pointer, AllocMethod method)
        {
            _pointer = pointer;
            _method = method;
        }

        ~UnmanagedPointer()
        {
            Dispose(false);
        }

        public static explicit operator IntPtr(UnmanagedPointer pointer)
        {
            return pointer._pointer;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (_pointer == IntPtr.Zero)
            {
                return;
            }
            if (_method == AllocMethod.HGlobal)
            {
                Marshal.FreeHGlobal(_pointer);
            }
            else
            {
                Marshal.FreeCoTaskMem(_pointer);
            }
            _pointer = IntPtr.Zero;
        }
    }
}
