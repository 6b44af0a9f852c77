using System;
using System.Runtime.InteropServices;


namespace BriroVan.Web.Interfaces
{
    /// <summary>
    /// Managed mirror of the native WINTRUST_FILE_INFO passed to WinVerifyTrust, so field order
    /// must match the native layout. Dispose frees the unmanaged copy of the subject GUID.
    /// </summary>
    internal struct WINTRUST_FILE_INFO : IDisposable
    {
        /// <summary>
        /// size, in bytes, of this structure.
        /// </summary>
        public UInt32 cbStruct;

        /// <summary>
        /// Full path and name of signed file
        /// </summary>
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pcwszFilePath;

        /// <summary>
        /// Open handle to the file.  Can be null if disk file instead of memory pointer
        /// </summary>
        public IntPtr hFile;

        /// <summary>
        /// If the file is known to have a subject type this is supplied.  
        /// Otherwise, it is IntPtr.Zero
        /// A pointer to the GUID that is declared in the Sip.h file
        /// for that subject type
        /// </summary>
        public IntPtr pgKnownSubject;

        /// <summary>
        /// Public constructor
        /// </summary>
        public WINTRUST_FILE_INFO(string fileName, Guid subject)
        {
            // cbStruct must hold the marshalled size of this struct, not a managed size.
            cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            pcwszFilePath = fileName;

            if (subject != Guid.Empty)
            {
                // The native struct holds a pointer, so the GUID is copied into unmanaged memory
                // that Dispose must free.
                pgKnownSubject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
                Marshal.StructureToPtr(subject, pgKnownSubject, true);
            }
            else
            {
                // Zero means no known subject type is supplied.
                pgKnownSubject = IntPtr.Zero;
            }

            hFile = IntPtr.Zero;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (pgKnownSubject != IntPtr.Zero)
            {
                Marshal.DestroyStructure(pgKnownSubject, typeof(Guid));
                Marshal.FreeHGlobal(pgKnownSubject);
            }
        }
    }

    public static class AuthenticodeTools
    {
        [DllImport("Wintrust.dll", PreserveSig = true, SetLastError = false)]
        static extern uint WinVerifyTrust(IntPtr hWnd, IntPtr pgActionID, IntPtr pWinTrustData);

        /// <summary>
        /// Uses the Microsoft Root Certificate program to determine trust for the specified file.
        /// </summary>
        /// <param name="fileName">The file on which to check trust.</param>
        /// <returns>True if the file was signed with a certificate that is trusted.</returns>
        public static bool IsTrusted(string fileName)
        {
            // Any non-zero result counts as not trusted, including errors that are not signature
            // failures.
            return WinVerifyTrust(fileName) == 0;
        }

        /// <summary>
        /// Uses the Windows API to check for a signing certificate.
        /// </summary>
        /// <param name="fileName">The trusted file to verify.</param>
        /// <returns>Zero on success, or an error code on failure</returns>
        /// <remarks>Look up the WinVerifyTrust API for a full list of error codes.
        ///  </remarks>
        private static uint WinVerifyTrust(string fileName)
        {
            // The action GUID selects the verification policy, so changing it changes what counts
            // as trusted.
            var action = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");

            uint result = 0;

            // The using blocks release the unmanaged buffers and the GUID copy even if the call
            // throws.
            using (var wintrust_file_info = new WINTRUST_FILE_INFO(fileName, Guid.Empty))
            using (var action_guid_ptr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid))), AllocMethod.HGlobal))
            using (var wintrust_data_ptr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA))), AllocMethod.HGlobal))
            {
                // create WINTRUST_DATA Structure
                var wd = new WINTRUST_DATA(wintrust_file_info);

                // copy structures to memory
                var action_ptr = (IntPtr)action_guid_ptr;
                // WinVerifyTrust takes pointers, so the action GUID and WINTRUST_DATA are copied
                // into unmanaged buffers before the call.
                var data_ptr = (IntPtr)wintrust_data_ptr;
                Marshal.StructureToPtr(action, action_ptr, true);
                Marshal.StructureToPtr(wd, data_ptr, true);

                // Call the API
                result = WinVerifyTrust(IntPtr.Zero, action_ptr, data_ptr);
            }

            // Zero means verified; any other value is an error code from the API.
            return result;
        }
    }
}
