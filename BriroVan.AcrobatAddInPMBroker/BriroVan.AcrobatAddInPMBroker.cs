using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using System.Timers;

internal partial class Module1
{
    /// <summary>
    /// Progress record for the vtable stage. The only write to it is ResetVtablesProgress, which
    /// puts it back to the default value of the Progress type.
    /// </summary>
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress VtablesProgress;

    /// <summary>
    /// Set to 1 by the first OnDomainUnload through Interlocked.Exchange. Later unload events see 1
    /// and return at once, so the teardown runs at most once however many unload events arrive.
    /// Only ResetUninitializeStarted clears it again.
    /// </summary>
    [FixedAddressValueType]
    internal static int UninitializeStarted;

    /// <summary>
    /// Progress of the native stage. InitializeModule sets it to Started and then to Finished
    /// around setting the native-initialized flags, and ResetNativeProgress restores the default.
    /// </summary>
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress NativeProgress;

    /// <summary>
    /// Becomes 1 only as the last step of InitializeModule. OnDomainUnload does nothing while it is
    /// still 0, so a start that failed part way does not reach the unload teardown from there;
    /// CleanupAfterLoadFailure handles that case instead.
    /// </summary>
    [FixedAddressValueType]
    internal static int ModuleInitialized;

    /// <summary>
    /// Progress of the process exit list set-up: Started just before _initatexit_m and Finished
    /// just after it returns.
    /// </summary>
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress PerProcessProgress;

    /// <summary>
    /// Set true by InitializeModule during the native stage; only ResetNativeInitialized sets it
    /// false again.
    /// </summary>
    [FixedAddressValueType]
    internal static bool NativeInitialized;

    /// <summary>
    /// Progress of the per-domain exit list set-up, bracketing _initatexit_app_domain the same way
    /// PerProcessProgress brackets the process list.
    /// </summary>
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress PerAppDomainProgress;

    /// <summary>
    /// Encoded end of the per-domain exit list, one past the last registered entry. Both ends of
    /// the list are stored through EncodePointer and decoded only in RunExitList and
    /// _atexit_helper; _app_exit_callback nulls them after running the list.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// Raw GCHandle value of the object that _atexit_helper locks on, or null when no lock exists.
    /// AddLockRef creates the lock object and ReleaseLockRef frees the handle when the reference
    /// count returns to zero.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* LockHandle;

    /// <summary>
    /// Number of outstanding InitializeLock calls. Each exit-list set-up takes one reference; when
    /// the count drops back to 0 the lock handle is freed.
    /// </summary>
    [FixedAddressValueType]
    internal static int LockRefCount;

    /// <summary>
    /// Capacity of the per-domain exit list in 4-byte entries. It starts at 32 and _atexit_helper
    /// raises it when the list fills.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;

    /// <summary>
    /// Encoded start of the per-domain exit list. This is the block address that RunExitList
    /// decodes and frees.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// The process exit list: encoded begin and end pointers and the capacity in entries.
    /// _initatexit_m sets them up, _atexit_helper appends to them and _exit_callback runs them when
    /// the default domain goes away.
    /// </summary>
    internal static unsafe delegate*<void>* __onexitbegin_m;

    internal static unsafe delegate*<void>* __onexitend_m;

    internal static uint __exit_list_size;

    /// <summary>
    /// Count of loaded module instances. InitializeLanguageSupport raises it; OnDomainUnload or
    /// CleanupAfterLoadFailure lowers it, and whichever lowers it to 0 also runs the default
    /// domain's exit callback.
    /// </summary>
    internal static int AllDomainsCount;

    /// <summary>
    /// Set by InitializeModule and returned by GetNativeInitializedFlag.
    /// </summary>
    internal static bool NativeInitializedFromCctor;

    /// <summary>
    /// Whether per-process initialization has run in the default domain.
    /// RequiresNativeInitialization reads it and DomainExitCallback clears it.
    /// </summary>
    internal static bool DefaultDomainPerProcessInitialized;

    /// <summary>
    /// DomainExitCallback calls _cexit and resets the native startup state only while this is true,
    /// then clears it.
    /// </summary>
    internal static bool DefaultDomainNativeFromCctor;

    /// <summary>
    /// Read with the startup state by RequiresNativeInitialization and cleared by
    /// DomainExitCallback.
    /// </summary>
    internal static bool DefaultDomainNativeInitialized;

    /// <summary>
    /// Starts at uint.MaxValue, so __scrt_is_safe_for_managed_code answers true until a DllMain
    /// reason of 0 or 1 is stored here.
    /// </summary>
    internal static uint __scrt_native_dllmain_reason = uint.MaxValue;

    /// <summary>
    /// Compared with the uninitialized state in RequiresNativeInitialization and put back to
    /// uninitialized by DomainExitCallback after _cexit.
    /// </summary>
    internal static __scrt_native_startup_state __scrt_current_native_startup_state;

    /// <summary>
    /// Built by ConstructServiceManager on the service thread. Its first word points at the map
    /// from message id to service, which GetServiceHandler reads for every incoming message;
    /// CleanupServer frees it and sets this to null.
    /// </summary>
    internal static unsafe SandboxPIServiceManager* g_service_manager;

    /// <summary>
    /// The transport on the open pipe. RunServer stores it only after OpenPipeWin has succeeded,
    /// and CleanupServer deletes it when the service thread ends.
    /// </summary>
    internal static unsafe PipeTransportWithMessagePump* g_ipc_transport;

    /// <summary>
    /// The document's native wrapper, made by the Init service and released by Shutdown.
    /// </summary>
    internal static unsafe BriroVanIntegrationWrapper* g_integration_wrapper;

    /// <summary>
    /// AssemblyLoader's state: whether its handlers are attached, and the module handle.
    /// </summary>
    internal static bool AssemblyLoaderRegistered;

    internal static ulong AssemblyLoaderInstance;

    /// <summary>
    /// Written once, as the first step of _wWinMainCRTStartup, before any other start-up code runs.
    /// </summary>
    internal static uint __security_cookie;

    /// <summary>
    /// Monitor object for the _Init_thread_ functions. Monitor.Wait and Monitor.PulseAll throw
    /// unless the calling thread already holds it through _Init_thread_lock.
    /// </summary>
    private static readonly object InitThreadLock = new object();

    /// <summary>
    /// The exit-list begin and end pointers are stored only in encoded form, so every reader
    /// decodes them with this import before use, and every writer encodes them again with
    /// EncodePointer after a change.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    public static extern unsafe void* DecodePointer(void* _Ptr);

    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* EncodePointer(void* _Ptr);

    /// <summary>
    /// The C runtime's start: the security cookie, the C++/CLI module support, then wWinMain with
    /// this module's instance handle.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe uint _wWinMainCRTStartup()
    {
        // The cookie gets its value before the module support or any service code runs.
        __security_init_cookie();
        int exitCode;
        CrtImplementationDetails.LanguageSupport languageSupport;
        // Allocates the GCHandle that holds the current load-stage message. The finally below
        // frees it whether or not initialization throws.
        ConstructLanguageSupport(&languageSupport);
        try
        {
            // On failure this throws a ModuleLoadException that carries the message of the stage
            // that failed, so wWinMain is not reached.
            InitializeLanguageSupport(&languageSupport);
        }
        finally
        {
            // Also runs after success: the message handle is needed only while the module starts.
            DestroyLanguageSupport(&languageSupport);
        }
        // wWinMain reads only the instance handle, taking the command line itself, so the previous
        // instance and command line go in as null and the show flag as 1.
        exitCode = wWinMain((HINSTANCE__*)Marshal.GetHINSTANCE(typeof(Module1).Module).ToPointer(), null, null, 1);
        // The int exit code leaves as uint: 0 after a clean run, 1 when the server could not
        // start.
        return (uint)exitCode;
    }

    /// <summary>
    /// The buffer returned belongs to the process and is not freed here; StartSandboxPIServer
    /// copies it into a string before parsing it.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "GetCommandLineW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ushort* GetCommandLineW();

    /// <summary>
    /// Called when an aligned block's bookkeeping does not match or the padded allocation gave
    /// zero. It does not return.
    /// </summary>
    [DllImport("ucrtbase.dll", EntryPoint = "_invalid_parameter_noinfo_noreturn", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _invalid_parameter_noinfo_noreturn();

    [DllImport("vcruntime140.dll", EntryPoint = "_CxxThrowException", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    [DllImport("msvcp140.dll", EntryPoint = "__ExceptionPtrDestroy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __ExceptionPtrDestroy(void* p0);

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe void delete(void* p0, uint p1)
    {
        delete(p0);
    }

    [DllImport("vcruntime140.dll", EntryPoint = "__std_exception_copy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

    // The import's own DLL is not known; the text goes to the debugger output instead.
    internal static unsafe void ReportNativeMessage(sbyte* p0)
    {
        OutputDebugStringA(p0);
    }

    [DllImport("msvcp140.dll", EntryPoint = "__ExceptionPtrCopy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __ExceptionPtrCopy(void* p0, void* p1);

    /// <summary>
    /// operator new, on the heap that LocalFree releases (Marshal.AllocHGlobal), as the services
    /// release what the managed wrapper allocates there.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe void* @new(uint p0)
    {
        // Marshal.AllocHGlobal throws OutOfMemoryException rather than returning zero, which is
        // why the nothrow overload of @new catches that exception to produce null.
        return Marshal.AllocHGlobal((int)p0).ToPointer();
    }

    [DllImport("kernel32.dll", EntryPoint = "GetModuleFileNameW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint GetModuleFileNameW(HINSTANCE__* p0, ushort* p1, uint p2);

    [DllImport("vcruntime140.dll", EntryPoint = "memcpy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* memcpy(void* p0, void* p1, uint p2);

    /// <summary>
    /// The array form with a size frees the same way; the size is not needed because FreeHGlobal
    /// knows the block.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe void DeleteArray(void* p0, uint p1)
    {
        delete(p0);
    }

    [DllImport("vcruntime140.dll", EntryPoint = "__std_exception_destroy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __std_exception_destroy(__std_exception_data* p0);

    [DllImport("mscoree.dll", EntryPoint = "CLRCreateInstance", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CLRCreateInstance(_GUID* p0, _GUID* p1, void** p2);

    [DllImport("oleaut32.dll", EntryPoint = "VariantInit", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void VariantInit(tagVARIANT* p0);

    /// <summary>
    /// ServeGetHyperlinkData releases each hyperlink record's two strings and then the record array
    /// with this.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* LocalFree(void* p0);

    [DllImport("oleaut32.dll", EntryPoint = "VariantCopy", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int VariantCopy(tagVARIANT* p0, tagVARIANT* p1);

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe void delete(void* p0)
    {
        Marshal.FreeHGlobal((IntPtr)p0);
    }

    /// <summary>
    /// Throws the COM error of the HRESULT, with the system's text for it.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static void _com_issue_error(int p0)
    {
        // GetExceptionForHR builds the framework exception for the code only to borrow its message
        // text. The ?. keeps a null result from throwing a different exception here.
        throw new COMException(Marshal.GetExceptionForHR(p0)?.Message, p0);
    }

    /// <summary>
    /// Strings handed back by the managed wrapper are released with the matching free import once
    /// their text has been copied into a reply.
    /// </summary>
    [DllImport("ucrtbase.dll", EntryPoint = "malloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* malloc(uint p0);

    [DllImport("kernel32.dll", EntryPoint = "WideCharToMultiByte", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WideCharToMultiByte(uint p0, uint p1, ushort* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

    [DllImport("vcruntime140.dll", EntryPoint = "__CxxQueryExceptionSize", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();

    /// <summary>
    /// Array new shares the scalar allocator, so DeleteArray and delete release either kind of
    /// block.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe void* NewArray(uint p0)
    {
        return @new(p0);
    }

    [DllImport("vcruntime140.dll", EntryPoint = "__CxxDetectRethrow", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxDetectRethrow(void* p0);

    [DllImport("vcruntime140.dll", EntryPoint = "__CxxUnregisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

    [DllImport("vcruntime140.dll", EntryPoint = "__CxxExceptionFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [DllImport("kernel32.dll", EntryPoint = "OutputDebugStringW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void OutputDebugStringW(ushort* p0);

    /// <summary>
    /// ServeInit duplicates the language string with this so the wrapper owns a copy that outlives
    /// the request; ReleaseIntegrationWrapper frees it with free.
    /// </summary>
    [DllImport("ucrtbase.dll", EntryPoint = "_wcsdup", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ushort* _wcsdup(ushort* p0);

    [DllImport("kernel32.dll", EntryPoint = "OutputDebugStringA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void OutputDebugStringA(sbyte* p0);

    [DllImport("vcruntime140.dll", EntryPoint = "__CxxRegisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe void DeleteArray(void* p0)
    {
        delete(p0);
    }

    /// <summary>
    /// Reached through the wcsrchr wrapper below.
    /// </summary>
    [DllImport("ucrtbase.dll", EntryPoint = "wcsrchr", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ushort* FindLastWideChar(ushort* p0, ushort p1);

    [DllImport("kernel32.dll", EntryPoint = "GetTickCount", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint GetTickCount();

    [DllImport("user32.dll", EntryPoint = "PostMessageW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int PostMessageW(HWND__* p0, uint p1, uint p2, int p3);

    [DllImport("ucrtbase.dll", EntryPoint = "_wtol", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int _wtol(ushort* p0);

    [DllImport("ucrtbase.dll", EntryPoint = "wcscmp", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int wcscmp(ushort* p0, ushort* p1);

    [DllImport("user32.dll", EntryPoint = "SendMessageTimeoutW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SendMessageTimeoutW(HWND__* p0, uint p1, uint p2, int p3, uint p4, uint p5, uint* p6);

    [DllImport("ucrtbase.dll", EntryPoint = "wcslen", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint wcslen(ushort* p0);

    [DllImport("vcruntime140.dll", EntryPoint = "memset", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* memset(void* p0, int p1, uint p2);

    [DllImport("ucrtbase.dll", EntryPoint = "free", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void free(void* p0);

    /// <summary>
    /// WaitDispatchingMessages uses this so the main thread keeps dispatching window messages while
    /// it waits for the service thread to start.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "MsgWaitForMultipleObjects", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint MsgWaitForMultipleObjects(uint p0, void** p1, int p2, uint p3, uint p4);

    [DllImport("kernel32.dll", EntryPoint = "ResetEvent", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ResetEvent(void* p0);

    [DllImport("user32.dll", EntryPoint = "DispatchMessageW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int DispatchMessageW(tagMSG* p0);

    [DllImport("ucrtbase.dll", EntryPoint = "wcschr", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ushort* FindFirstWideChar(ushort* p0, ushort p1);

    [DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CloseHandle(void* p0);

    [DllImport("ucrtbase.dll", EntryPoint = "strlen", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint strlen(sbyte* p0);

    [DllImport("kernel32.dll", EntryPoint = "SetEvent", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SetEvent(void* p0);

    [DllImport("user32.dll", EntryPoint = "PeekMessageW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int PeekMessageW(tagMSG* p0, HWND__* p1, uint p2, uint p3, uint p4);

    /// <summary>
    /// The service that the manager registered for a message id, or null.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe ServiceHandler* GetServiceHandler(SandboxPIServiceManager* manager, int msg_id)
    {
        std.HandlerTreeIterator where;
        std.HandlerTreeIterator end;
        ServiceHandler* result = null;
        // The manager's first word is the pointer to its handler map, as ConstructServiceManager
        // stores it.
        std.HandlerTree* handlers = (std.HandlerTree*)*(int*)manager;
        // A missing id yields an iterator on the head node, which is also the node MapEnd names,
        // so the comparison below then finds the two equal.
        FindInMap(handlers, &where, &msg_id);
        if (IteratorsDiffer((std.HandlerTreeConstIterator*)(&where), (std.HandlerTreeConstIterator*)MapEnd(handlers, &end)))
        {
            // The map value is the key at node offset 16 followed by the service pointer at 20,
            // hence the +4. For id 7 this returns the Shutdown service, the second 8-byte entry of
            // the service block.
            result = (ServiceHandler*)*(int*)((nint)GetMapValue(&where) + 4);
        }
        return result;
    }

    [DllImport("kernel32.dll", EntryPoint = "MultiByteToWideChar", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int MultiByteToWideChar(uint p0, uint p1, sbyte* p2, int p3, ushort* p4, int p5);

    /// <summary>
    /// The nothrow delete frees exactly like the plain one.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe void delete(void* p0, std.nothrow_t* p1)
    {
        delete(p0);
    }

    [DllImport("kernel32.dll", EntryPoint = "CreateEventW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* CreateEventW(_SECURITY_ATTRIBUTES* p0, int p1, int p2, ushort* p3);

    [DllImport("kernel32.dll", EntryPoint = "OpenProcess", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* OpenProcess(uint p0, int p1, uint p2);

    [DllImport("ucrtbase.dll", EntryPoint = "wcscpy_s", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int wcscpy_s(ushort* p0, uint p1, ushort* p2);

    /// <summary>
    /// The transport's next bytes from the plug-in, from the SDK's pipe class (its stand-in in
    /// stubs/AcrobatSdk); the transport starts with its pipe.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe sbyte* GetReceiveBuffer(PipeTransportWithMessagePump* p0, uint* p1)
    {
        // A null return means no more data will come; RunServer then leaves its receive loop. size
        // receives the byte count of the returned bytes.
        return PipeWinStandIn.Receive((PipeWinWithMessagePump*)p0, p1);
    }

    [DllImport("user32.dll", EntryPoint = "TranslateMessage", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int TranslateMessage(tagMSG* p0);

    [DllImport("ucrtbase.dll", EntryPoint = "_wtoi", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int _wtoi(ushort* p0);

    [DllImport("user32.dll", EntryPoint = "FindWindowW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HWND__* FindWindowW(ushort* p0, ushort* p1);

    // The import's own DLL is not known; the text goes to the debugger output instead.
    internal static unsafe void ReportNativeError(sbyte* p0)
    {
        OutputDebugStringA(p0);
    }

    /// <summary>
    /// operator new (nothrow): null when the memory can't be had.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe void* @new(uint p0, std.nothrow_t* p1)
    {
        try
        {
            return @new(p0);
        }
        catch (OutOfMemoryException)
        {
            return null;
        }
    }

    [DllImport("kernel32.dll", EntryPoint = "WaitForMultipleObjects", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint WaitForMultipleObjects(uint p0, void** p1, int p2, uint p3);

    [DllImport("kernel32.dll", EntryPoint = "CreateNamedPipeW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* CreateNamedPipeW(ushort* p0, uint p1, uint p2, uint p3, uint p4, uint p5, uint p6, _SECURITY_ATTRIBUTES* p7);

    /// <summary>
    /// Used where source and destination may overlap, such as sliding leftover bytes to the front
    /// of the decoder buffer or assigning a string from inside its own buffer.
    /// </summary>
    [DllImport("vcruntime140.dll", EntryPoint = "memmove", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* memmove(void* p0, void* p1, uint p2);

    /// <summary>
    /// The SDK's pipe class, from its stand-in in stubs/AcrobatSdk.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe PipeWinWithMessagePump* ConstructPipeWin(PipeWinWithMessagePump* p0)
    {
        // The pipe part sits at offset 0 of the 20-byte transport, so RunServer constructs it
        // through the transport pointer.
        return PipeWinStandIn.Construct(p0);
    }

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe void DestroyPipeWin(PipeWinWithMessagePump* p0)
    {
        // DestroyPipeTransport calls this after freeing the receive vector at offset 8.
        PipeWinStandIn.Destroy(p0);
    }

    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool OpenPipeWin(PipeWinWithMessagePump* p0, void* p1, [MarshalAs(UnmanagedType.U1)] bool p2, void* p3)
    {
        // The last argument is not passed on. RunServer passes the pipe handle from the thread
        // context and true for the flag.
        return PipeWinStandIn.Open(p0, p1, p2);
    }

    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool WritePipeWin(PipeWinWithMessagePump* p0, void* p1, uint p2)
    {
        // SendBuffer turns a false result from this into -4.
        return PipeWinStandIn.Write(p0, p1, p2);
    }

    [DllImport("user32.dll", EntryPoint = "RegisterWindowMessageW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint RegisterWindowMessageW(ushort* p0);

    /// <summary>
    /// The id of the fiber that runs: here the managed thread's.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe void* _getFiberPtrId()
    {
        // The managed thread id is cast to a pointer; it tells threads apart but is not an
        // operating-system fiber address.
        return (void*)Thread.CurrentThread.ManagedThreadId;
    }

    [DllImport("ucrtbase.dll", EntryPoint = "_cexit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    [DllImport("kernel32.dll", EntryPoint = "Sleep", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);

    [DllImport("ucrtbase.dll", EntryPoint = "abort", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void abort();

    /// <summary>
    /// Gives the security cookie a value of this process's own.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static void __security_init_cookie()
    {
        // A new Guid's hash differs from one run to the next. OR-ing in 1 sets the lowest bit, so
        // the cookie can never be zero.
        __security_cookie = (uint)Guid.NewGuid().GetHashCode() | 1u;
    }

    [DllImport("vcruntime140.dll", EntryPoint = "__FrameUnwindFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [DllImport("vcruntime140.dll", EntryPoint = "__current_exception_context", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void** __current_exception_context();

    [DllImport("ucrtbase.dll", EntryPoint = "terminate", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();

    [DllImport("vcruntime140.dll", EntryPoint = "__current_exception", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void** __current_exception();

    /// <summary>
    /// The thread-safe statics' lock, on a monitor: a thread that finds another initializing the
    /// static waits, with the lock held, until that one notifies.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static void _Init_thread_wait_v2()
    {
        // Monitor.Wait releases InitThreadLock while blocked and takes it back before returning,
        // so the waiter re-checks the static with the lock held again.
        Monitor.Wait(InitThreadLock);
    }

    [SuppressUnmanagedCodeSecurity]
    internal static void _Init_thread_notify()
    {
        // PulseAll wakes every waiting thread rather than one, since any number of threads may be
        // waiting on the same static.
        Monitor.PulseAll(InitThreadLock);
    }

    [SuppressUnmanagedCodeSecurity]
    internal static void _Init_thread_unlock()
    {
        // Must follow a matching _Init_thread_lock on the same thread; Monitor.Exit throws for a
        // thread that does not hold the lock.
        Monitor.Exit(InitThreadLock);
    }

    [SuppressUnmanagedCodeSecurity]
    internal static void _Init_thread_lock()
    {
        // Monitor locks are reentrant, so a thread that enters twice must also exit twice.
        Monitor.Enter(InitThreadLock);
    }

    /// <summary>
    /// Entry point. The command line comes from GetCommandLineW rather than the wWinMain argument,
    /// so the server sees the full process command line, program name included.
    /// </summary>
    internal static unsafe int wWinMain(HINSTANCE__* instance, HINSTANCE__* __unnamed001, ushort* __unnamed002, int __unnamed003)
    {
        int exitCode;
        ushort* commandLine = GetCommandLineW();
        // The server's 0 or 1 becomes the process exit code unchanged.
        exitCode = StartSandboxPIServer(instance, commandLine);
        return exitCode;
    }

    /// <summary>
    /// The program's entry: the C runtime's start.
    /// </summary>
    internal static int Main()
    {
        // Turns the uint from _wWinMainCRTStartup back into the int Main returns; the values 0 and
        // 1 are kept as they are.
        return (int)_wWinMainCRTStartup();
    }

    /// <summary>
    /// Serves the plug-in that started the broker with " --ipc=&lt;pipe name&gt; --proc=&lt;process
    /// id&gt;": creates the pipe, starts the service thread, pumps window messages until the thread
    /// reports its start, then lives until the plug-in's process or the service thread ends.
    /// Returns 0, or 1 when the command line, the pipe or the service start fails.
    /// </summary>
    internal static unsafe int StartSandboxPIServer(HINSTANCE__* instance, ushort* commandLine)
    {
        // Failure is the default. Only the path where the service thread reports its start sets 0;
        // every other path, from a bad command line to a pipe that cannot be created, leaves 1.
        int result = 1;
        std.WideString line;
        std.WideString pipeName;
        // Attached before the service thread exists, so the loader is in place when Init first
        // builds the managed wrapper; ServeStopCLR detaches it again.
        RegisterAssemblyLoader((int)instance);
        // Both strings start empty, so the DestroyWideString calls at the end are valid on every
        // path, including a command line without the options.
        ConstructWidePairDefault((std.WideStringPair*)(&line), default(std._Zero_then_variadic_args_t));
        ConstructWidePairDefault((std.WideStringPair*)(&pipeName), default(std._Zero_then_variadic_args_t));
        // The whole command line, program path included, is copied so the searches below can work
        // with offsets into one string.
        AssignWideString(&line, commandLine);
        // The literals are pinned while their addresses are passed. Each option pattern begins
        // with a space, so it matches only where an option follows a space.
        fixed (char* ipcEq = " --ipc=", procEq = " --proc=", space = " ", pipePrefix = "\\\\.\\pipe\\")
        {
            // FindInWideString returns uint.MaxValue when the text is absent, which the test below
            // relies on; both options must be present.
            uint pipeAt = FindInWideString(&line, (ushort*)ipcEq, 0u);
            uint procAt = FindInWideString(&line, (ushort*)procEq, 0u);
            if (pipeAt != uint.MaxValue && procAt != uint.MaxValue)
            {
                // The pipe name runs from after "--ipc=" to the next space or the end of the line.
                pipeAt = pipeAt + 7u;
                // The search for the end of the name starts at its first character. For a line
                // ending " --ipc=abc --proc=42", pipeAt points at a and the space before --proc
                // ends the name, giving abc.
                uint pipeEnd = FindInWideString(&line, (ushort*)space, pipeAt);
                if (pipeEnd == uint.MaxValue)
                {
                    // With no space after it, the name runs to the end of the line, as when --ipc
                    // is the last option.
                    pipeEnd = WideStringSize(&line);
                }
                // The full path is the prefix followed by the name, for example \\.\pipe\abc.
                AssignWideString(&pipeName, (ushort*)pipePrefix);
                // pipeEnd - pipeAt is the name's length in chars; an empty name gives a path of
                // the prefix alone.
                AppendWideString(&pipeName, WideStringAt(&line, pipeAt), pipeEnd - pipeAt);
                // SYNCHRONIZE access, to wait for the plug-in's process to end.
                void* parent = OpenProcess(1048576u, 0, (uint)_wtol(WideStringAt(&line, procAt + 8u)));
                // Duplex, first instance only, overlapped; byte mode; one instance.
                void* pipe = CreateNamedPipeW(WideStringCStr(&pipeName), 1074266115u, 0u, 1u, 4096u, 4096u, 0u, (_SECURITY_ATTRIBUTES*)null);
                // Both handles must be usable; -1 is the value CreateNamedPipeW returns when it
                // fails.
                if (parent != null && (int)pipe != -1)
                {
                    SandboxPIServer server;
                    SandboxPIServer.Context context;
                    void** events = stackalloc void*[2];
                    // Creates the start and end events that the service thread signals.
                    ConstructSandboxPIServer(&server);
                    // The context carries the server pointer at offset 0 and the pipe handle at 4;
                    // ServerThreadProc and RunServer read both.
                    ConstructServerContext(&context, &server, pipe);
                    // The thread receives the address of this frame's context, which stays in
                    // place while this method waits below. As a background thread it does not keep
                    // the process alive once the main thread has returned.
                    new Thread(p => ServerThreadProc(((IntPtr)p).ToPointer())) { IsBackground = true }.Start((IntPtr)(&context));
                    // Offset 4 holds the start event and offset 8 the end event, as
                    // ConstructSandboxPIServer created them.
                    events[0] = (void*)*(int*)((nint)(&server) + 4);
                    events[1] = (void*)*(int*)((nint)(&server) + 8);
                    // 0 is the start event, 1 the failure or end of the service thread.
                    if (WaitDispatchingMessages(2u, events) == 0u)
                    {
                        // Once the thread has started, the start event is no longer needed: slot 0
                        // becomes the plug-in's process handle, so the wait below ends when that
                        // process exits or when the service thread signals its end.
                        events[0] = parent;
                        // Waits without a timeout for either handle. Which one fired does not
                        // change the result; the start counts as a success.
                        WaitForMultipleObjects(2u, events, 0, uint.MaxValue);
                        result = 0;
                    }
                    // Closes both events after the wait, on a successful run and on a failed start
                    // alike.
                    DestroySandboxPIServer(&server);
                }
                if (parent != null)
                {
                    // The process handle is closed even when the pipe could not be created.
                    CloseHandle(parent);
                }
            }
        }
        // Releases any heap buffers the two strings took on while parsing.
        DestroyWideString(&pipeName);
        DestroyWideString(&line);
        return result;
    }

    /// <summary>
    /// Waits until one of the handles is signalled, and returns its index, dispatching the
    /// thread's window messages meanwhile (result count: messages are waiting, QS_ALLINPUT).
    /// </summary>
    internal static unsafe uint WaitDispatchingMessages(uint count, void** handles)
    {
        uint wait;
        tagMSG msg;
        // MsgWaitForMultipleObjects returns count, rather than a handle index, when input is
        // waiting; the loop then drains the queue and waits again. With count 2, a result of 0 or
        // 1 names the signalled handle.
        while ((wait = MsgWaitForMultipleObjects(count, handles, 0, uint.MaxValue, 1279u)) == count)
        {
            // Flag 1 removes each message from the queue as it is read, so the inner loop ends
            // when the queue is empty.
            while (PeekMessageW(&msg, (HWND__*)null, 0u, 0u, 1u) != 0)
            {
                TranslateMessage(&msg);
                DispatchMessage(&msg);
            }
        }
        // Returns the signalled index or any other wait result, such as a failure code;
        // StartSandboxPIServer treats every value but 0 as a failed start.
        return wait;
    }

    /// <summary>
    /// Placement form: returns the given address and allocates nothing. The in-place construction
    /// helpers throughout the file build values this way inside storage they already own.
    /// </summary>
    internal static unsafe void* @new(uint __unnamed000, void* _Where, h.__clr_placement_new_t __unnamed002)
    {
        void* result = _Where;
        return result;
    }

    internal static unsafe void* @new(uint _Size, void* _Where)
    {
        void* result = _Where;
        return result;
    }

    /// <summary>
    /// The destructor chains below follow the exception class hierarchy down to DestroyException,
    /// which frees the message data.
    /// </summary>
    internal static unsafe void DestroyBadAlloc(std.bad_alloc* self)
    {
        DestroyException((std.exception*)self);
    }

    internal static unsafe void DestroyBadArrayNewLength(std.bad_array_new_length* self)
    {
        DestroyBadAlloc((std.bad_alloc*)self);
    }

    internal static unsafe void DestroyExceptionPtr(std.exception_ptr* self)
    {
        __ExceptionPtrDestroy((void*)self);
    }

    /// <summary>
    /// Copy-constructs an exception_ptr. Both pointer-sized halves are zeroed first so
    /// __ExceptionPtrCopy never reads stale contents in the destination.
    /// </summary>
    [SpecialName]
    internal static unsafe std.exception_ptr* CopyExceptionPtr(std.exception_ptr* self, std.exception_ptr* _Rhs)
    {
        *(int*)self = 0;
        *(int*)((nint)self + 4) = 0;
        __ExceptionPtrCopy((void*)self, (void*)_Rhs);
        return self;
    }

    internal static unsafe void DestroyBadVariantAccess(std.bad_variant_access* self)
    {
        DestroyException((std.exception*)self);
    }

    /// <summary>
    /// Always the plain heap path; AllocateRaw decides when the aligned path is needed instead.
    /// </summary>
    internal static unsafe void* AllocateBytes(uint _Bytes)
    {
        void* result = @new(_Bytes);
        return result;
    }

    /// <summary>
    /// Reverses AllocateManuallyAligned. It recovers the raw block address stored just below the
    /// user pointer and grows the byte count by the same 35-byte pad, so the release call sees the
    /// size that was actually allocated.
    /// </summary>
    internal static unsafe void AdjustManuallyAlignedPointer(void** _Ptr, uint* _Bytes)
    {
        *(int*)_Bytes = *(int*)_Bytes + 35;
        uint backShift;
        uint rawAddress;
        uint* userPointer = (uint*)*(int*)_Ptr;
        // The raw address sits in the four bytes just before the aligned pointer, where
        // AllocateManuallyAligned wrote it.
        rawAddress = (uint)(*(int*)((nint)userPointer - 4));
        backShift = (uint)(*(int*)_Ptr) - rawAddress;
        // The gap between the aligned pointer and the raw block can only be 4..35 bytes. Anything
        // else means the pointer did not come from AllocateManuallyAligned, and the process stops
        // instead of freeing a wrong address.
        if (backShift < 4u || backShift > 35u)
        {
            _invalid_parameter_noinfo_noreturn();
        }
        *(int*)_Ptr = (int)rawAddress;
    }

    /// <summary>
    /// These container helpers track no iterators and keep no proxy object, so orphaning, swapping
    /// and allocating a proxy do nothing.
    /// </summary>
    internal static unsafe void OrphanAllIterators(std._Container_base0* self)
    {
    }

    internal static unsafe void SwapProxy(std._Container_base0* self, std._Container_base0* other)
    {
    }

    internal static unsafe void AllocProxy(std._Container_base0* self, std._Fake_allocator* allocator)
    {
    }

    /// <summary>
    /// Both words are cleared first; AssignIteratorBase then copies only the first word, the owning
    /// container pointer.
    /// </summary>
    [SpecialName]
    internal static unsafe std._Iterator_base12* CopyIteratorBase(std._Iterator_base12* self, std._Iterator_base12* _Right)
    {
        *(int*)self = 0;
        *(int*)((nint)self + 4) = 0;
        AssignIteratorBase(self, _Right);
        return self;
    }

    internal static unsafe std._Iterator_base12* AssignIteratorBase(std._Iterator_base12* self, std._Iterator_base12* _Right)
    {
        *(int*)self = *(int*)_Right;
        std._Iterator_base12* result = self;
        return result;
    }

    internal static unsafe std._Fake_proxy_ptr_impl* ConstructFakeProxy(std._Fake_proxy_ptr_impl* self, std._Fake_allocator* allocator, std._Container_base0* container)
    {
        return self;
    }

    internal static unsafe void DestroyFakeProxy(std._Fake_proxy_ptr_impl* self)
    {
    }

    internal static unsafe void DestroyRuntimeError(std.runtime_error* self)
    {
        DestroyException((std.exception*)self);
    }

    internal static unsafe void DestroyRangeError(std.range_error* self)
    {
        DestroyRuntimeError((std.runtime_error*)self);
    }

    internal static unsafe void DestroySystemErrorBase(std._System_error* self)
    {
        DestroyRuntimeError((std.runtime_error*)self);
    }

    internal static unsafe void DestroySystemError(std.system_error* self)
    {
        DestroySystemErrorBase((std._System_error*)self);
    }

    internal static unsafe void DestroyBadCast(std.bad_cast* self)
    {
        DestroyException((std.exception*)self);
    }

    internal static unsafe void DestroyBadWeakPtr(std.bad_weak_ptr* self)
    {
        DestroyException((std.exception*)self);
    }

    internal static unsafe void DestroyIosFailure(std.ios_base.failure* self)
    {
        DestroySystemError((std.system_error*)self);
    }

    /// <summary>
    /// Called by ServeStopCLR when the plug-in has finished with the managed side.
    /// </summary>
    internal static void UnregisterAssemblyLoader()
    {
        AssemblyLoader.UnRegisterAssemblyLoader();
    }

    /// <summary>
    /// The module instance handle is passed on as an int; StartSandboxPIServer calls this before
    /// anything else.
    /// </summary>
    internal static void RegisterAssemblyLoader(int instance)
    {
        AssemblyLoader.RegisterAssemblyLoader(instance);
    }

    /// <summary>
    /// A narrow string's heap buffer is released by DestroyNarrowString, so these destroy steps
    /// have nothing left to free.
    /// </summary>
    internal static unsafe void DestroyStringPair(std.NarrowStringPair* self)
    {
        DestroyStringVal((std.NarrowStringVal*)self);
    }

    internal static unsafe void DestroyStringVal(std.NarrowStringVal* self)
    {
        DestroyStringBuffer((std.NarrowStringVal._Bxty*)self);
    }

    /// <summary>
    /// The allocator carries no state and shares the string object's address, so every allocator
    /// getter returns that address cast.
    /// </summary>
    internal static unsafe std.CharAllocator* GetStringAllocator(std.NarrowString* self)
    {
        std.CharAllocator* result = GetCharAllocatorFromPair((std.NarrowStringPair*)self);
        return result;
    }

    internal static unsafe std.CharAllocator* GetStringAllocatorRef(std.NarrowString* self)
    {
        std.CharAllocator* result = GetCharAllocatorFromPairRef((std.NarrowStringPair*)self);
        return result;
    }

    internal static unsafe void DestroyStringBuffer(std.NarrowStringVal._Bxty* self)
    {
    }

    /// <summary>
    /// Returns the character data of a narrow string. Short strings keep their characters inside
    /// the object; long ones keep a heap pointer in the first four bytes.
    /// </summary>
    internal static unsafe sbyte* GetStringPointer(std.NarrowStringVal* self)
    {
        sbyte* pointer = (sbyte*)self;
        if (IsLargeString(self))
        {
            // A large string keeps its heap pointer in the first word; the inline bytes are not
            // used then.
            pointer = UnfancyCharPointer((sbyte*)*(int*)self);
        }
        sbyte* result = pointer;
        return result;
    }

    internal static unsafe std.CharAllocator* CopyCharAllocator(std.CharAllocator* self, std.CharAllocator* _Al)
    {
        std.CharAllocator* result = self;
        return result;
    }

    /// <summary>
    /// Uses memcpy, so the ranges must not overlap; overlapping moves go through MoveChars instead.
    /// </summary>
    internal static unsafe sbyte* CopyChars(sbyte* _First1, sbyte* _First2, uint _Count)
    {
        memcpy((void*)_First1, (void*)_First2, _Count);
        sbyte* result = _First1;
        return result;
    }

    [SpecialName]
    internal static unsafe std.CharAllocator* ConstructCharAllocator(std.CharAllocator* self, std.CharAllocator* other)
    {
        return self;
    }

    internal static unsafe std.CharAllocator* GetCharAllocatorFromPair(std.NarrowStringPair* self)
    {
        std.CharAllocator* result = (std.CharAllocator*)self;
        return result;
    }

    internal static unsafe std.CharAllocator* GetCharAllocatorFromPairRef(std.NarrowStringPair* self)
    {
        std.CharAllocator* result = (std.CharAllocator*)self;
        return result;
    }

    internal static unsafe void SwapStringProxy(std.NarrowString* self, std.NarrowString* _Right)
    {
        SwapProxy((std._Container_base0*)self, (std._Container_base0*)_Right);
    }

    /// <summary>
    /// Capacity excludes the terminator, so one extra char is released. For example, capacity 15
    /// frees 16 bytes.
    /// </summary>
    internal static unsafe void DeallocateString(std.CharAllocator* _Al, sbyte* _Old_ptr, uint _Capacity)
    {
        DeallocateChars(_Al, _Old_ptr, _Capacity + 1u);
    }

    internal static unsafe void DestroyStringBufferPtr(std.NarrowStringVal._Bxty* self)
    {
        DestroyCharPointer((sbyte**)self);
    }

    /// <summary>
    /// Invariant checking is off, so this does nothing.
    /// </summary>
    internal static unsafe void CheckStringInvariants(std.NarrowStringVal* self)
    {
    }

    /// <summary>
    /// A narrow string counts as large once its capacity (offset 20) exceeds 15. Up to 15 chars
    /// plus the terminator fit in the 16-byte inline buffer.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsLargeString(std.NarrowStringVal* self)
    {
        int flag;
        if ((uint)(*(int*)((nint)self + 20)) > 15u)
        {
            flag = 1;
        }
        else
        {
            flag = 0;
        }
        bool result = flag != 0;
        return result;
    }

    internal static unsafe void AssignChar(sbyte* _Left, sbyte* _Right)
    {
        *_Left = *_Right;
    }

    /// <summary>
    /// Returns a pointer to the larger count. On a tie it returns the left pointer.
    /// </summary>
    internal static unsafe uint* MaxOfCounts(uint* _Left, uint* _Right)
    {
        uint* larger;
        if ((uint)(*(int*)_Left) < (uint)(*(int*)_Right))
        {
            larger = _Right;
        }
        else
        {
            larger = _Left;
        }
        uint* result = larger;
        return result;
    }

    internal static unsafe void DeallocateChars(std.CharAllocator* self, sbyte* _Ptr, uint _Count)
    {
        // A char is one byte, so the byte count passed to DeallocateRaw is the char count itself.
        DeallocateRaw((void*)_Ptr, _Count);
    }

    /// <summary>
    /// Returns a pointer to the smaller count. On a tie it returns the left pointer.
    /// </summary>
    internal static unsafe uint* MinOfCounts(uint* _Left, uint* _Right)
    {
        uint* smaller;
        if ((uint)(*(int*)_Right) < (uint)(*(int*)_Left))
        {
            smaller = _Right;
        }
        else
        {
            smaller = _Left;
        }
        uint* result = smaller;
        return result;
    }

    internal static unsafe std.CharAllocator* ForwardCharAllocator(std.CharAllocator* _Arg)
    {
        std.CharAllocator* result = _Arg;
        return result;
    }

    /// <summary>
    /// Builds an empty narrow string; the allocator argument carries no state and is only passed
    /// through.
    /// </summary>
    internal static unsafe std.NarrowStringPair* ConstructStringPair(std.NarrowStringPair* self, std._One_then_variadic_args_t __unnamed000, std.CharAllocator* _Val1)
    {
        ForwardCharAllocatorArg(_Val1);
        InitEmptyString((std.NarrowStringVal*)self);
        return self;
    }

    internal static unsafe std.NarrowStringVal* ForwardStringVal(std.NarrowStringVal* _Val)
    {
        std.NarrowStringVal* result = _Val;
        return result;
    }

    /// <summary>
    /// Stores the pointer value read from value at _Obj, through placement new; no memory is
    /// allocated.
    /// </summary>
    internal static unsafe void ConstructCharPointer(sbyte** _Obj, sbyte** value)
    {
        *(int*)@new(4u, (void*)AddressOfCharPointer(_Obj)) = *(int*)ForwardCharPointer(value);
    }

    internal static unsafe sbyte* UnfancyCharPointer(sbyte* _Ptr)
    {
        sbyte* result = _Ptr;
        return result;
    }

    internal static unsafe void DestroyCharPointer(sbyte** _Obj)
    {
    }

    [SpecialName]
    internal static unsafe std.WideCharAllocator* ConstructWideAllocator(std.WideCharAllocator* self, std.WideCharAllocator* other)
    {
        return self;
    }

    /// <summary>
    /// The char allocator's limit is uint.MaxValue. MaxNarrowStringSize subtracts one for the
    /// terminator, and LimitToDifferenceType then caps the result at int.MaxValue.
    /// </summary>
    internal static unsafe uint MaxCharAllocatorSize(std.CharAllocator* allocator)
    {
        uint result = uint.MaxValue;
        return result;
    }

    internal static unsafe std.CharAllocator* ForwardCharAllocatorArg(std.CharAllocator* _Arg)
    {
        std.CharAllocator* result = _Arg;
        return result;
    }

    /// <summary>
    /// The terminator slot is added before allocating and removed afterwards, so the caller's
    /// capacity stays a character count. For example, a request for 20 allocates 21 and reports 20.
    /// </summary>
    internal static unsafe sbyte* AllocateStringBuffer(std.CharAllocator* _Al, uint* _Capacity)
    {
        *(int*)_Capacity = *(int*)_Capacity + 1;
        sbyte* buffer = null;
        buffer = AllocateCharsAtLeast(_Al, _Capacity);
        *(int*)_Capacity = *(int*)_Capacity - 1;
        sbyte* result = buffer;
        return result;
    }

    internal static unsafe void ConstructCharPointerMove(sbyte** _Obj, sbyte** value)
    {
        *(int*)@new(4u, (void*)AddressOfCharPointer(_Obj)) = *(int*)MoveCharPointer(value);
    }

    internal static unsafe sbyte** AddressOfCharPointer(sbyte** _Val)
    {
        sbyte** result = _Val;
        return result;
    }

    internal static unsafe sbyte** ForwardCharPointer(sbyte** _Arg)
    {
        sbyte** result = _Arg;
        return result;
    }

    internal static int MaxIntValue()
    {
        int result;
        result = int.MaxValue;
        return result;
    }

    /// <summary>
    /// Allocates exactly the count asked for; the count is not raised, so the caller's capacity
    /// stays as requested.
    /// </summary>
    internal static unsafe sbyte* AllocateCharsAtLeast(std.CharAllocator* _Al, uint* _Count)
    {
        sbyte* result = AllocateChars(_Al, (uint)(*(int*)_Count));
        return result;
    }

    internal static unsafe sbyte** MoveCharPointer(sbyte** _Arg)
    {
        sbyte** result = _Arg;
        return result;
    }

    /// <summary>
    /// Goes through AllocateRaw, so buffers of 4096 bytes or more come back 32-byte aligned and
    /// must be released through DeallocateRaw with the same byte count.
    /// </summary>
    internal static unsafe sbyte* AllocateChars(std.CharAllocator* self, uint _Count)
    {
        sbyte* result = (sbyte*)AllocateRaw(GetCharByteSize(_Count));
        return result;
    }

    /// <summary>
    /// A zero byte count returns null without allocating. Blocks of 4096 bytes or more go through
    /// the over-aligned path, so they must be released through AdjustManuallyAlignedPointer with
    /// the same size.
    /// </summary>
    internal static unsafe void* AllocateRaw(uint _Bytes)
    {
        void* result;
        if (_Bytes == 0u)
        {
            result = null;
        }
        else if (_Bytes >= 4096u)
        {
            result = AllocateManuallyAligned(_Bytes);
        }
        else
        {
            result = AllocateBytes(_Bytes);
        }
        return result;
    }

    /// <summary>
    /// One byte per char needs no overflow check, unlike the wide, int, long and node byte sizes,
    /// which are guarded before their multiplications.
    /// </summary>
    internal static uint GetCharByteSize(uint _Count)
    {
        uint result;
        result = _Count;
        return result;
    }

    /// <summary>
    /// Over-allocates by 35 bytes: up to 31 to reach a 32-byte boundary, plus 4 to hold the raw
    /// address below it.
    /// </summary>
    internal static unsafe void* AllocateManuallyAligned(uint _Bytes)
    {
        uint rawAddress;
        void* aligned;
        uint blockSize = _Bytes + 35u;
        // If adding the pad wraps past uint.MaxValue, the size is rejected before any allocation.
        if (blockSize <= _Bytes)
        {
            ThrowBadArrayNewLength();
        }
        // The padded size goes to AllocateBytes. The address is handled as a uint because the
        // layout below stores addresses in 4-byte fields.
        rawAddress = (uint)AllocateBytes(blockSize);
        if (rawAddress == 0u)
        {
            _invalid_parameter_noinfo_noreturn();
        }
        // Rounds up to a multiple of 32. For example, raw 0x1004 + 35 = 0x1027, masked to 0x1020.
        // The back-shift is then 28 bytes, and the raw address is stored at 0x101C.
        aligned = (void*)(rawAddress + 35u & 4294967264u);
        *(int*)((nint)aligned - 4) = (int)rawAddress;
        void* result = aligned;
        return result;
    }

    /// <summary>
    /// Releases what AllocateRaw gave. Blocks of 4096 bytes or more first go back to their raw
    /// address.
    /// </summary>
    internal static unsafe void DeallocateRaw(void* _Ptr, uint _Bytes)
    {
        if (_Bytes >= 4096u)
        {
            AdjustManuallyAlignedPointer(&_Ptr, &_Bytes);
        }
        // For small blocks the size is passed through unused; for large ones it is the padded size
        // restored by AdjustManuallyAlignedPointer.
        delete(_Ptr, _Bytes);
    }

    internal static void ThrowBadArrayNewLength()
    {
        // Raised for counts whose byte size would overflow, and for a padded size that wraps,
        // before any memory is taken.
        throw new OutOfMemoryException("bad array new length");
    }

    internal static void ThrowMapTooLong()
    {
        // CheckMapGrowth raises this when the map already holds its maximum number of nodes.
        throw new InvalidOperationException("map/set too long");
    }

    internal static void ThrowInvalidStringPosition()
    {
        // CheckWideOffset raises this for an offset beyond the end of a wide string.
        throw new ArgumentOutOfRangeException("_Off", "invalid string position");
    }

    /// <summary>
    /// The largest count a container can hold: its allocator's limit, at most int.MaxValue.
    /// </summary>
    internal static uint LimitToDifferenceType(uint allocatorMax)
    {
        uint differenceMax = (uint)MaxIntValue();
        uint result = allocatorMax < differenceMax ? allocatorMax : differenceMax;
        return result;
    }

    internal static unsafe void DestroyException(std.exception* self)
    {
        // The exception's data record starts 4 bytes into the object, after the first word, and
        // owns the message copy released here.
        __std_exception_destroy((__std_exception_data*)((nint)self + 4));
    }

    /// <summary>
    /// The reference count of a _bstr_t's shared data sits at offset 8.
    /// </summary>
    internal static unsafe void AddRefBstrData(int data)
    {
        Interlocked.Increment(ref *(int*)(data + 8));
    }

    /// <summary>
    /// Any negative HRESULT becomes a thrown COM error. Zero and positive success codes pass
    /// through silently.
    /// </summary>
    internal static void CheckHResult(int hr)
    {
        if (hr < 0)
        {
            _com_issue_error(hr);
        }
    }

    /// <summary>
    /// Shares the source's BSTR data and bumps its reference count instead of copying the
    /// characters. A null source is copied as null without a reference bump.
    /// </summary>
    [SpecialName]
    internal static unsafe _bstr_t* ConstructBstr(_bstr_t* self, _bstr_t* s)
    {
        *(int*)self = *(int*)s;
        AddRefBstr(self);
        return self;
    }

    /// <summary>
    /// A null BSTR pointer has no shared data, so there is no count to raise.
    /// </summary>
    internal static unsafe void AddRefBstr(_bstr_t* self)
    {
        if (*(int*)self != 0)
        {
            AddRefBstrData(*(int*)self);
        }
    }

    /// <summary>
    /// The destination must be initialised before VariantCopy, which clears the destination first
    /// and would otherwise read garbage. A failed copy throws through CheckHResult.
    /// </summary>
    [SpecialName]
    internal static unsafe _variant_t* CopyVariant(_variant_t* self, _variant_t* varSrc)
    {
        VariantInit((tagVARIANT*)self);
        CheckHResult(VariantCopy((tagVARIANT*)self, (tagVARIANT*)varSrc));
        return self;
    }

    /// <summary>
    /// These casts adapt COM out-pointers to the void** parameters; the pointer value itself is
    /// unchanged.
    /// </summary>
    internal static unsafe void** AsVoidPointerPointer(ICLRMetaHost** pp)
    {
        void** result = (void**)pp;
        return result;
    }

    internal static unsafe void** AsVoidPointerPointer(ICLRRuntimeInfo** pp)
    {
        void** result = (void**)pp;
        return result;
    }

    internal static unsafe void** AsVoidPointerPointer(ICLRRuntimeHost** pp)
    {
        void** result = (void**)pp;
        return result;
    }

    internal static unsafe void* @new(uint __unnamed000, void* _Where, r.__clr_placement_new_t __unnamed002)
    {
        void* result = _Where;
        return result;
    }

    /// <summary>
    /// The timer state must be a CustomTimer, or the cast throws. A null wrapper pointer makes the
    /// tick a no-op.
    /// </summary>
    internal static unsafe void OnTrackSavedFlagTimerElapsed(object state, ElapsedEventArgs e)
    {
        // The CustomTimer carries the document's native wrapper in _tmIntegWrapperCustomTimer.
        BriroVanIntegrationWrapper* wrapper = ((CustomTimer)state)._tmIntegWrapperCustomTimer;
        if (wrapper != null)
        {
            // The same wrapper is passed for both parameters; CheckSavedFlag reads only the first.
            CheckSavedFlag(wrapper, wrapper);
        }
    }

    /// <summary>
    /// The saved-flag check of each tick, as the Office add-ins' tick: once the plug-in's window
    /// answers that the document has changes while it is not checked out to this user, the ticks
    /// stop and, once (the state word at 12), the user is asked to check the document out.
    /// </summary>
    internal static unsafe void CheckSavedFlag(BriroVanIntegrationWrapper* self, BriroVanIntegrationWrapper* wrapper)
    {
        // The tests run left to right and stop at the first false one, so the exchange runs only
        // when the window reports changes, the check-in/out buttons are shown and this user has no
        // checkout. Exchange returns the old value: the first tick to get here sets the word at
        // offset 12 to 1 and sees 0, and every later tick sees 1, so the question is asked at most
        // once per wrapper. The word starts at 0 from ConstructIntegrationWrapper.
        if (NativeMethods.Ask("IsDirty") > 0 && GetCheckInOutBtnsVisible(self) && !GetIHaveDocCheckedOut(self) && Interlocked.Exchange(ref *(int*)((nint)self + 12), 1) == 0)
        {
            // The timer is stopped through the managed wrapper before the modal box appears, so no
            // further check runs while the user decides.
            StopTrackSavedFlagTimer(self);
            // Text and caption are localized labels looked up by key. Only a Yes answer leads to a
            // checkout.
            if (NativeMethods.Show(BriroVan.OI.OfficeCommon.OfficeBaseClass.GetLabelExStatic("MessageBoxCheckOutDocument"), BriroVan.OI.OfficeCommon.OfficeBaseClass.GetLabelExStatic("CheckOut"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Information) == System.Windows.Forms.DialogResult.Yes)
            {
                // The document path sits at offset 64 of the wrapper, where ServeInit copied it.
                CheckOutDocument(self, (ushort*)((nint)self + 64));
            }
        }
    }

    /// <summary>
    /// The heartbeat goes out only while a server integration object is attached to the timer. A
    /// null one skips the tick.
    /// </summary>
    internal static void OnHeartbeatTimerElapsed(object state, ElapsedEventArgs e)
    {
        BriroVan.ServerCommunication.BriroVanIntegration tmIntegration = null;
        // The cast throws if the timer's state is not a CustomTimer.
        tmIntegration = ((CustomTimer)state)._tmServerIntegration;
        if ((object)tmIntegration != null)
        {
            tmIntegration.SendServerHeartbeat();
        }
    }

    /// <summary>
    /// Hands the buffer to the caller and clears the holder, so FreeMarshalBuffer later deletes
    /// null and the caller becomes the owner.
    /// </summary>
    internal static unsafe sbyte* ReleaseMarshalBuffer(msclr.interop.details.char_buffer* self)
    {
        sbyte* result;
        sbyte* buffer = (sbyte*)*(int*)self;
        *(int*)self = 0;
        result = buffer;
        return result;
    }

    internal static unsafe sbyte* GetMarshalBuffer(msclr.interop.details.char_buffer* self)
    {
        // Reads the buffer without giving up ownership; the holder still frees it later.
        sbyte* result = (sbyte*)*(int*)self;
        return result;
    }

    internal static unsafe void FreeMarshalBuffer(msclr.interop.details.char_buffer* self)
    {
        // Frees whatever pointer the holder still has; after ReleaseMarshalBuffer that pointer is
        // null.
        DeleteArray((void*)*(int*)self);
    }

    internal static unsafe msclr.interop.details.char_buffer* ConstructMarshalBuffer(msclr.interop.details.char_buffer* self, uint _size)
    {
        // The buffer comes from NewArray and its contents are not initialised; FreeMarshalBuffer
        // releases it with DeleteArray.
        sbyte* buffer = (sbyte*)NewArray(_size);
        *(int*)self = (int)buffer;
        return self;
    }

    internal static unsafe void* @new(uint __unnamed000, void* _Where, i.__clr_placement_new_t __unnamed002)
    {
        void* result = _Where;
        return result;
    }

    internal static unsafe ushort* wcschr(ushort* _String, ushort _C)
    {
        ushort* result = FindFirstWideChar(_String, _C);
        return result;
    }

    internal static unsafe ushort* wcsrchr(ushort* _String, ushort _C)
    {
        ushort* result = FindLastWideChar(_String, _C);
        return result;
    }

    /// <summary>
    /// Returns the first of _N characters equal to _C, or null. It stops at _N even if a zero
    /// character occurs earlier.
    /// </summary>
    internal static unsafe ushort* wmemchr(ushort* _S, ushort _C, uint _N)
    {
        ushort* result = null;
        while (0u < _N)
        {
            // The first match wins: searching "abca" for 'a' with _N 4 returns _S itself, and with
            // _N 0 the loop never runs and null is returned.
            if (*_S == _C)
            {
                result = _S;
                break;
            }
            _S++;
            _N--;
        }
        return result;
    }

    /// <summary>
    /// Returns only -1, 0 or 1, not the difference of the characters. Characters compare as
    /// unsigned 16-bit values.
    /// </summary>
    internal static unsafe int wmemcmp(ushort* _S1, ushort* _S2, uint _N)
    {
        int result = 0;
        while (0u < _N)
        {
            if (*_S1 != *_S2)
            {
                int order;
                if (*_S1 < *_S2)
                {
                    order = -1;
                }
                else
                {
                    order = 1;
                }
                result = order;
                break;
            }
            _S1++;
            _S2++;
            _N--;
        }
        return result;
    }

    /// <summary>
    /// Writes _N copies of _C starting at _S and returns _S; an _N of 0 writes nothing.
    /// </summary>
    internal static unsafe ushort* wmemset(ushort* _S, ushort _C, uint _N)
    {
        ushort* cursor = _S;
        while (0u < _N)
        {
            *cursor = _C;
            cursor++;
            _N--;
        }
        ushort* result = _S;
        return result;
    }

    /// <summary>
    /// The wide form, matching the PeekMessageW that fetched the message.
    /// </summary>
    internal static unsafe int DispatchMessage(tagMSG* lpMsg)
    {
        int result = DispatchMessageW(lpMsg);
        return result;
    }

    /// <summary>
    /// Iterator adoption is off, so nothing is recorded.
    /// </summary>
    internal static unsafe void AdoptIterator(std._Iterator_base0* self, void* container)
    {
    }

    /// <summary>
    /// Layout: size at offset 0, data pointer at offset 4. The array stores the pointer only; it
    /// does not copy the bytes.
    /// </summary>
    internal static unsafe ipc.ByteArray* ConstructByteArray(ipc.ByteArray* self, uint sz, sbyte* buf)
    {
        *(int*)self = (int)sz;
        *(int*)((nint)self + 4) = (int)buf;
        return self;
    }

    /// <summary>
    /// The type id of a MultiType lives at byte 52 of its 56-byte record.
    /// </summary>
    internal static unsafe int GetMultiTypeId(ipc.MultiType* self)
    {
        int result = *(int*)((nint)self + 52);
        return result;
    }

    /// <summary>
    /// Writes byte 52 only; the value word and both strings keep their contents.
    /// </summary>
    internal static unsafe void SetMultiTypeId(ipc.MultiType* self, int id)
    {
        *(int*)((nint)self + 52) = id;
    }

    /// <summary>
    /// A MultiType record is 56 bytes: value word at 0, narrow string at 4 to 27, wide string at 28
    /// to 51 and type id at 52. Plain values such as ints and pointers are read from the first
    /// word.
    /// </summary>
    internal static unsafe void* GetVoidPointer(ipc.WireType* self)
    {
        void* result = (void*)*(int*)self;
        return result;
    }

    /// <summary>
    /// Copies the narrow string at offset 4 out; the record keeps its own copy.
    /// </summary>
    internal static unsafe void GetNarrowString(ipc.WireType* self, std.NarrowString* @out)
    {
        CopyAssignNarrowString(@out, (std.NarrowString*)((nint)self + 4));
    }

    /// <summary>
    /// Copies the wide string at offset 28 out; the caller owns and must destroy the copy.
    /// </summary>
    internal static unsafe void GetWideString(ipc.WireType* self, std.WideString* @out)
    {
        CopyAssignWideString(@out, (std.WideString*)((nint)self + 28));
    }

    /// <summary>
    /// The int and uint setters overwrite the whole value word and leave the type id as it was.
    /// </summary>
    internal static unsafe void SetValue(ipc.WireType* self, int v)
    {
        *(int*)self = v;
    }

    internal static unsafe void SetValue(ipc.WireType* self, uint v)
    {
        *(int*)self = (int)v;
    }

    internal static unsafe void SetInt(ipc.WireType* self, int v)
    {
        *(int*)self = v;
    }

    internal static unsafe void SetUInt(ipc.WireType* self, uint v)
    {
        *(int*)self = (int)v;
    }

    /// <summary>
    /// The whole 4-byte slot is zeroed first so the upper bytes do not keep an older value after
    /// the narrow write. The same applies to the ushort overload.
    /// </summary>
    internal static unsafe void SetValue(ipc.WireType* self, sbyte v)
    {
        *(int*)self = 0;
        *(sbyte*)self = v;
    }

    internal static unsafe void SetValue(ipc.WireType* self, ushort v)
    {
        *(int*)self = 0;
        *(ushort*)self = v;
    }

    /// <summary>
    /// The pointer is stored in the 4-byte value word.
    /// </summary>
    internal static unsafe void SetValue(ipc.WireType* self, void* v)
    {
        *(int*)self = (int)v;
    }

    /// <summary>
    /// A null string is encoded as value -1 with type id 8, not as an empty string, so the receiver
    /// can tell null from empty.
    /// </summary>
    internal static unsafe void SetValue(ipc.WireType* self, sbyte* pc)
    {
        if (pc == null)
        {
            *(int*)self = -1;
            SetMultiTypeId((ipc.MultiType*)self, 8);
        }
        else
        {
            // The characters are copied, so pc need not outlive the call. The value word and type
            // id keep their previous contents.
            AssignNarrowString((std.NarrowString*)((nint)self + 4), pc);
        }
    }

    internal static unsafe void SetValue(ipc.WireType* self, std.NarrowString* v)
    {
        AssignNarrowString((std.NarrowString*)((nint)self + 4), v);
    }

    /// <summary>
    /// A null wide string is marked -1 with type id 9, matching the narrow case's use of 8.
    /// </summary>
    internal static unsafe void SetValue(ipc.WireType* self, ushort* pc)
    {
        if (pc == null)
        {
            *(int*)self = -1;
            SetMultiTypeId((ipc.MultiType*)self, 9);
        }
        else
        {
            // Copies the wide characters into the string at offset 28.
            AssignWideString((std.WideString*)((nint)self + 28), pc);
        }
    }

    internal static unsafe void SetValue(ipc.WireType* self, std.WideString* v)
    {
        AssignWideString((std.WideString*)((nint)self + 28), v);
    }

    /// <summary>
    /// A byte array with a null data pointer is marked -1 with type id 10. Otherwise its bytes are
    /// stored in the narrow-string slot, length taken from the array's size field.
    /// </summary>
    internal static unsafe void SetValue(ipc.WireType* self, ipc.ByteArray* ba)
    {
        if (*(int*)((nint)ba + 4) == 0)
        {
            *(int*)self = -1;
            SetMultiTypeId((ipc.MultiType*)self, 10);
        }
        else
        {
            // The byte count comes from the array's first word, so zero bytes inside the data are
            // kept.
            AssignNarrowChars((std.NarrowString*)((nint)self + 4), (sbyte*)*(int*)((nint)ba + 4), (uint)(*(int*)ba));
        }
    }

    /// <summary>
    /// Starts a message. The slot cursor at offset 12 is set to -1 so the first AddInt writes slot
    /// 0. Slots 0..3 are the signature, the message id (patched by SetMessageId), the argument
    /// count and the total size (patched by WriteTotalSize).
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool BeginEncoding(ipc.Encoder* self, int count)
    {
        // Drops earlier slots but keeps the buffer for reuse.
        ClearLongVector((std.LongVector*)self);
        // Reserves count*5 slots up front, for example 20 for a four-value reply, so most appends
        // need no reallocation.
        ReserveLongVector((std.LongVector*)self, (uint)(count * 5));
        // Sizes the vector to count + 5 zeroed slots: four header slots, one tag slot per argument
        // and one slot for the mark that EndEncoding writes. AddInt fills these through the
        // cursor, while values are appended after them with AddSlot. For count 2, slots 0 to 3 are
        // the header, 4 and 5 the tags and 6 the mark, and values start at 7; so exactly count
        // tags must be added with AddInt before EndEncoding.
        ResizeLongVector((std.LongVector*)self, (uint)(count + 5));
        *(int*)((nint)self + 12) = -1;
        // DecodeHeader rejects any message whose first slot is not this same constant, so the two
        // must stay in step.
        AddInt(self, 1297044043);
        // Placeholder for the message id, which SetMessageId writes once the reply id is known.
        AddInt(self, 0);
        AddInt(self, count);
        // Placeholder for the total slot count, which WriteTotalSize fills in.
        AddInt(self, 0);
        bool result = true;
        return result;
    }

    /// <summary>
    /// Closes a message with the trailer values, then writes the total slot count into slot 3. The
    /// size is written last so it includes the trailer.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool EndEncoding(ipc.Encoder* self)
    {
        // AddInt lands in the mark slot reserved by BeginEncoding, right after the tags, not at
        // the end of the vector.
        AddInt(self, 1263685453);
        // The closing mark is appended after every value, as the last slot of the message.
        AddSlot(self, 1196310850ul);
        // For a reply with one int the message is 8 slots: 4 header, 1 tag, 1 mark, 1 value, 1
        // closing mark; slot 3 then holds 8 and the buffer is 64 bytes.
        WriteTotalSize(self);
        bool result = true;
        return result;
    }

    /// <summary>
    /// Bit 30 on the tag marks a narrow string. DecodeArguments tests and strips that bit, so plain
    /// tags must stay below it. The length slot is written even for an empty string; no character
    /// slots follow it then.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool AddNarrowString(ipc.Encoder* self, std.NarrowString* s, int tag)
    {
        AddInt(self, tag | 0x40000000);
        // The length goes through AddSlot, so it is appended among the values, while the tag went
        // into the tag area through the cursor.
        AddSlot(self, NarrowStringSize(s));
        if (NarrowStringSize(s) != 0u)
        {
            AddNarrowChars(self, s);
        }
        bool result = true;
        return result;
    }

    /// <summary>
    /// The sign bit on the tag marks a wide string, the counterpart of bit 30 for narrow strings.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool AddWideString(ipc.Encoder* self, std.WideString* s, int tag)
    {
        AddInt(self, tag | int.MinValue);
        AddSlot(self, WideStringSize(s));
        if (WideStringSize(s) != 0u)
        {
            AddWideChars(self, s);
        }
        bool result = true;
        return result;
    }

    /// <summary>
    /// Every slot is 8 bytes, so the byte size is slots times 8. For example, 6 slots give 48
    /// bytes. The pointer is valid only until the vector grows again.
    /// </summary>
    internal static unsafe void* GetEncodedBuffer(ipc.Encoder* self, uint* sz)
    {
        *(int*)sz = (int)LongVectorSize((std.LongVector*)self) * 8;
        // The pointer is to slot 0, the start of the header, and stays valid until the vector is
        // changed or destroyed.
        void* result = (void*)LongVectorAt((std.LongVector*)self, 0u);
        return result;
    }

    /// <summary>
    /// Overwrites the zero placeholder in slot 1 with the id as a full 64-bit slot.
    /// </summary>
    internal static unsafe void SetMessageId(ipc.Encoder* self, int id)
    {
        *LongVectorAt((std.LongVector*)self, 1u) = id;
    }

    /// <summary>
    /// Writes through LongVectorAt without growing the vector. The caller must have sized it to
    /// hold every slot beforehand, as BeginEncoding does.
    /// </summary>
    internal static unsafe void AddInt(ipc.Encoder* self, int v)
    {
        int slot = *(int*)((nint)self + 12) + 1;
        *(int*)((nint)self + 12) = slot;
        *LongVectorAt((std.LongVector*)self, (uint)slot) = v;
    }

    internal static unsafe void WriteTotalSize(ipc.Encoder* self)
    {
        *(ulong*)LongVectorAt((std.LongVector*)self, 3u) = LongVectorSize((std.LongVector*)self);
    }

    /// <summary>
    /// The byte cast stops a negative char from sign-extending across the word. For example, 0x80
    /// at offset 2 gives 0x0000000000800000.
    /// </summary>
    internal static unsafe ulong ShiftCharIntoPlace(ipc.Encoder* encoder, sbyte value, int offset)
    {
        ulong result = (ulong)(byte)value << offset * 8;
        return result;
    }

    /// <summary>
    /// A transport handle of -1 is the invalid-handle value. Any other value counts as open.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsPipeValid(PipeWinWithMessagePump* self)
    {
        int flag;
        if (-1 != *(int*)self)
        {
            flag = 1;
        }
        else
        {
            flag = 0;
        }
        bool result = flag != 0;
        return result;
    }

    /// <summary>
    /// Maps the pipe write result to 0 on success and -4 on failure. The failure value reaches the
    /// caller as 0xFFFFFFFC through the uint return.
    /// </summary>
    internal static unsafe uint SendBuffer(PipeTransportWithMessagePump* self, void* buf, uint sz)
    {
        int status;
        if (WritePipeWin((PipeWinWithMessagePump*)self, buf, sz))
        {
            status = 0;
        }
        else
        {
            status = -4;
        }
        uint result = (uint)status;
        return result;
    }

    /// <summary>
    /// The service manager is deleted before the transport it was built on. Both globals are nulled
    /// afterwards, so a second call does nothing.
    /// </summary>
    internal static unsafe void CleanupServer()
    {
        if (g_service_manager != null)
        {
            // Only the 4-byte manager itself is freed here; RunServer has already freed its
            // handler map and the service block.
            delete((void*)g_service_manager, 4u);
        }
        g_service_manager = null;
        if (g_ipc_transport != null)
        {
            PipeTransportWithMessagePump* transport = g_ipc_transport;
            if (transport != null)
            {
                // Flag 1 runs the destructor and also frees the transport's 20 bytes.
                DeletePipeTransport(transport, 1u);
            }
        }
        g_ipc_transport = null;
    }

    /// <summary>
    /// Bit 0 of flags decides whether the 20-byte object is freed after destruction. Without it
    /// only the destructor runs.
    /// </summary>
    internal static unsafe void* DeletePipeTransport(PipeTransportWithMessagePump* self, uint flags)
    {
        DestroyPipeTransport(self);
        if ((flags & 1u) != 0u)
        {
            delete((void*)self, 20u);
        }
        void* result = (void*)self;
        return result;
    }

    /// <summary>
    /// The transport is the pipe (offset 0) with its receive buffer (offset 8).
    /// </summary>
    internal static unsafe void DestroyPipeTransport(PipeTransportWithMessagePump* self)
    {
        DestroyByteVector((std.ByteVector*)((nint)self + 8));
        DestroyPipeWin((PipeWinWithMessagePump*)self);
    }

    /// <summary>
    /// The broker handles no events, so the value is ignored.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CanHandleEvent(MessageHandler* self, int value)
    {
        bool result = false;
        return result;
    }

    /// <summary>
    /// No error case is accepted, so ServiceCallFits needs the exact argument count.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CanHandleError(MessageHandler* self, int value)
    {
        bool result = false;
        return result;
    }

    /// <summary>
    /// Answers every unrecognised message with uint.MaxValue.
    /// </summary>
    internal static unsafe uint OnBadMessage(BadMessageRecv* self, int __unnamed000, ipc.Channel* __unnamed001, ipc.WireType** args, int __unnamed003)
    {
        // Nothing is written to the pipe, so the plug-in receives no reply for an unknown id;
        // RunServer discards the return value.
        uint result = uint.MaxValue;
        return result;
    }

    /// <summary>
    /// Ids with no registered handler fall back to the dispatcher itself as the default handler, so
    /// a result is never null.
    /// </summary>
    internal static unsafe ServiceHandler* FindMessageHandler(MsgDispatch* self, int msg_id)
    {
        ServiceHandler* result;
        ServiceHandler* handler = FindRegisteredService(msg_id);
        if (handler != null)
        {
            result = handler;
        }
        else
        {
            // The dispatcher's first word holds OnBadMessage, set in RunServer, so calling it
            // through the ServiceHandler layout runs that function.
            result = (ServiceHandler*)self;
        }
        return result;
    }

    /// <summary>
    /// The service registered for a message id, or null.
    /// </summary>
    internal static unsafe ServiceHandler* FindRegisteredService(int msg_id)
    {
        // Reads the global manager, which exists only while the service thread runs, between
        // ConstructServiceManager and CleanupServer.
        return GetServiceHandler(g_service_manager, msg_id);
    }

    internal static unsafe void* GetDefaultContext(MsgDispatch* self)
    {
        void* result = null;
        return result;
    }

    /// <summary>
    /// Both events are auto-reset and start unsignalled, so each SetEvent releases exactly one
    /// wait.
    /// </summary>
    internal static unsafe SandboxPIServer* ConstructSandboxPIServer(SandboxPIServer* self)
    {
        *(int*)self = 0;
        *(int*)((nint)self + 4) = (int)CreateEventW((_SECURITY_ATTRIBUTES*)null, 0, 0, (ushort*)null);
        *(int*)((nint)self + 8) = (int)CreateEventW((_SECURITY_ATTRIBUTES*)null, 0, 0, (ushort*)null);
        return self;
    }

    /// <summary>
    /// Closes the two event handles made in ConstructSandboxPIServer. It must run only once per
    /// server object.
    /// </summary>
    internal static unsafe void DestroySandboxPIServer(SandboxPIServer* self)
    {
        if (*(int*)self != 0)
        {
            *(int*)self = 0;
        }
        CloseHandle((void*)*(int*)((nint)self + 4));
        CloseHandle((void*)*(int*)((nint)self + 8));
    }

    /// <summary>
    /// The layout read by ServerThreadProc and RunServer: server pointer at 0, pipe handle at 4.
    /// </summary>
    internal static unsafe SandboxPIServer.Context* ConstructServerContext(SandboxPIServer.Context* self, SandboxPIServer* ob, void* pipe)
    {
        *(int*)self = (int)ob;
        *(int*)((nint)self + 4) = (int)pipe;
        return self;
    }

    /// <summary>
    /// Signals whichever event it is given: RunServer passes the start event once it is ready and
    /// the end event when the pipe cannot be opened.
    /// </summary>
    internal static unsafe void SignalPisdkInit(SandboxPIServer* self, void* pisdk_init_event)
    {
        SetEvent(pisdk_init_event);
    }

    [SpecialName]
    internal static unsafe std.EmptyTuple* CopyEmptyTuple(std.EmptyTuple* self, std.EmptyTuple* other)
    {
        return self;
    }

    /// <summary>
    /// Each argument reader holds one WireType pointer, and its ReadIntArg returns that argument's
    /// value word. The reader types below are built the same way and differ only in their type.
    /// </summary>
    internal static unsafe InitSvcArgs* InitArgReader(InitSvcArgs* self, ipc.WireType* wt)
    {
        *(int*)self = (int)wt;
        return self;
    }

    internal static unsafe ShutdownSvcArgs* InitArgReader(ShutdownSvcArgs* self, ipc.WireType* wt)
    {
        *(int*)self = (int)wt;
        return self;
    }

    internal static unsafe int ReadIntArg(ShutdownSvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe GetBtnTextSvcArgs* InitArgReader(GetBtnTextSvcArgs* self, ipc.WireType* wt)
    {
        *(int*)self = (int)wt;
        return self;
    }

    internal static unsafe int ReadIntArg(GetBtnTextSvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe GetBtnStatus2SvcArgs* InitArgReader(GetBtnStatus2SvcArgs* self, ipc.WireType* wt)
    {
        *(int*)self = (int)wt;
        return self;
    }

    internal static unsafe int ReadIntArg(GetBtnStatus2SvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe GetBtnStatus3SvcArgs* InitArgReader(GetBtnStatus3SvcArgs* self, ipc.WireType* wt)
    {
        *(int*)self = (int)wt;
        return self;
    }

    internal static unsafe int ReadIntArg(GetBtnStatus3SvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe int ReadIntArg2(GetBtnStatus3SvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe int ReadIntArg3(GetBtnStatus3SvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe int ReadIntArg4(GetBtnStatus3SvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe GetHyperlinksForWPSvcArgs* InitArgReader(GetHyperlinksForWPSvcArgs* self, ipc.WireType* wt)
    {
        *(int*)self = (int)wt;
        return self;
    }

    internal static unsafe int ReadIntArg(GetHyperlinksForWPSvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe GetHyperlinkDataSvcArgs* InitArgReader(GetHyperlinkDataSvcArgs* self, ipc.WireType* wt)
    {
        *(int*)self = (int)wt;
        return self;
    }

    internal static unsafe int ReadIntArg(GetHyperlinkDataSvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe NavigateToLinkInBrowserSvcArgs* InitArgReader(NavigateToLinkInBrowserSvcArgs* self, ipc.WireType* wt)
    {
        *(int*)self = (int)wt;
        return self;
    }

    internal static unsafe int ReadIntArg(NavigateToLinkInBrowserSvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe GetWorkpaperIdSvcArgs* InitArgReader(GetWorkpaperIdSvcArgs* self, ipc.WireType* wt)
    {
        *(int*)self = (int)wt;
        return self;
    }

    internal static unsafe int ReadIntArg(GetWorkpaperIdSvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe GetGroupIdSvcArgs* InitArgReader(GetGroupIdSvcArgs* self, ipc.WireType* wt)
    {
        *(int*)self = (int)wt;
        return self;
    }

    internal static unsafe int ReadIntArg(GetGroupIdSvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe GetIHaveDocCheckedOutSvcArgs* InitArgReader(GetIHaveDocCheckedOutSvcArgs* self, ipc.WireType* wt)
    {
        *(int*)self = (int)wt;
        return self;
    }

    internal static unsafe int ReadIntArg(GetIHaveDocCheckedOutSvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe CheckOutDocumentSvcArgs* InitArgReader(CheckOutDocumentSvcArgs* self, ipc.WireType* wt)
    {
        *(int*)self = (int)wt;
        return self;
    }

    internal static unsafe int ReadIntArg(CheckOutDocumentSvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe CheckInDocumentSvcArgs* InitArgReader(CheckInDocumentSvcArgs* self, ipc.WireType* wt)
    {
        *(int*)self = (int)wt;
        return self;
    }

    internal static unsafe int ReadIntArg(CheckInDocumentSvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe StartTrackSavedFlagTimerSvcArgs* InitArgReader(StartTrackSavedFlagTimerSvcArgs* self, ipc.WireType* wt)
    {
        *(int*)self = (int)wt;
        return self;
    }

    internal static unsafe int ReadIntArg(StartTrackSavedFlagTimerSvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe StopTrackSavedFlagTimerSvcArgs* InitArgReader(StopTrackSavedFlagTimerSvcArgs* self, ipc.WireType* wt)
    {
        *(int*)self = (int)wt;
        return self;
    }

    internal static unsafe int ReadIntArg(StopTrackSavedFlagTimerSvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe StartHeartbeatTimerSvcArgs* InitArgReader(StartHeartbeatTimerSvcArgs* self, ipc.WireType* wt)
    {
        *(int*)self = (int)wt;
        return self;
    }

    internal static unsafe int ReadIntArg(StartHeartbeatTimerSvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe StopHeartbeatTimerSvcArgs* InitArgReader(StopHeartbeatTimerSvcArgs* self, ipc.WireType* wt)
    {
        *(int*)self = (int)wt;
        return self;
    }

    internal static unsafe int ReadIntArg(StopHeartbeatTimerSvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe GetStringSizeSvcArgs* InitArgReader(GetStringSizeSvcArgs* self, ipc.WireType* wt)
    {
        *(int*)self = (int)wt;
        return self;
    }

    internal static unsafe int ReadIntArg(GetStringSizeSvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe int ReadIntArg2(GetStringSizeSvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe GetLabelSvcArgs* InitArgReader(GetLabelSvcArgs* self, ipc.WireType* wt)
    {
        *(int*)self = (int)wt;
        return self;
    }

    internal static unsafe int ReadIntArg(GetLabelSvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe SetLanguageSvcArgs* InitArgReader(SetLanguageSvcArgs* self, ipc.WireType* wt)
    {
        *(int*)self = (int)wt;
        return self;
    }

    internal static unsafe int ReadIntArg(SetLanguageSvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe ShowVersionMessageSvcArgs* InitArgReader(ShowVersionMessageSvcArgs* self, ipc.WireType* wt)
    {
        *(int*)self = (int)wt;
        return self;
    }

    internal static unsafe int ReadIntArg(ShowVersionMessageSvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe AddIssueSvcArgs* InitArgReader(AddIssueSvcArgs* self, ipc.WireType* wt)
    {
        *(int*)self = (int)wt;
        return self;
    }

    internal static unsafe int ReadIntArg(AddIssueSvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe AddNoteSvcArgs* InitArgReader(AddNoteSvcArgs* self, ipc.WireType* wt)
    {
        *(int*)self = (int)wt;
        return self;
    }

    internal static unsafe int ReadIntArg(AddNoteSvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe PasteSvcArgs* InitArgReader(PasteSvcArgs* self, ipc.WireType* wt)
    {
        *(int*)self = (int)wt;
        return self;
    }

    internal static unsafe int ReadIntArg(PasteSvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe CopySvcArgs* InitArgReader(CopySvcArgs* self, ipc.WireType* wt)
    {
        *(int*)self = (int)wt;
        return self;
    }

    internal static unsafe int ReadIntArg(CopySvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe DeleteLinkSvcArgs* InitArgReader(DeleteLinkSvcArgs* self, ipc.WireType* wt)
    {
        *(int*)self = (int)wt;
        return self;
    }

    internal static unsafe int ReadIntArg(DeleteLinkSvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe PleaseWaitSvcArgs* InitArgReader(PleaseWaitSvcArgs* self, ipc.WireType* wt)
    {
        *(int*)self = (int)wt;
        return self;
    }

    internal static unsafe int ReadIntArg(PleaseWaitSvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe StopCLRSvcArgs* InitArgReader(StopCLRSvcArgs* self, ipc.WireType* wt)
    {
        *(int*)self = (int)wt;
        return self;
    }

    internal static unsafe int ReadIntArg(StopCLRSvcArgs* self)
    {
        int result = GetInt((ipc.WireType*)*(int*)self);
        return result;
    }

    internal static unsafe uint HandleMessage(BriroVanPMBrokerInitSvc* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        // Each service handler keeps its invoker 5 bytes into the object, so every HandleMessage
        // forwards from that offset.
        uint result = InvokeService((ipc.InitSvcInvoker*)((nint)self + 5), msg_id, ch, args, count);
        return result;
    }

    /// <summary>
    /// Shutdown's handler, built like Init's. ConstructServiceManager stores its address at offset
    /// 0 of the second service entry, and RunServer calls it through that word.
    /// </summary>
    internal static unsafe uint HandleMessage(BriroVanPMBrokerShutdownSvc* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = InvokeService((ipc.ShutdownSvcInvoker*)((nint)self + 5), msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint HandleMessage(BriroVanPMBrokerGetBtnTextSvc* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = InvokeService((ipc.GetBtnTextSvcInvoker*)((nint)self + 5), msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint HandleMessage(BriroVanPMBrokerGetBtnStatus2Svc* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = InvokeService((ipc.GetBtnStatus2SvcInvoker*)((nint)self + 5), msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint HandleMessage(BriroVanPMBrokerGetBtnStatus3Svc* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = InvokeService((ipc.GetBtnStatus3SvcInvoker*)((nint)self + 5), msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint HandleMessage(BriroVanPMBrokerGetHyperlinksForWPSvc* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = InvokeService((ipc.GetHyperlinksForWPSvcInvoker*)((nint)self + 5), msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint HandleMessage(BriroVanPMBrokerGetHyperlinkDataSvc* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = InvokeService((ipc.GetHyperlinkDataSvcInvoker*)((nint)self + 5), msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint HandleMessage(BriroVanPMBrokerNavigateToLinkInBrowserSvc* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = InvokeService((ipc.NavigateToLinkInBrowserSvcInvoker*)((nint)self + 5), msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint HandleMessage(BriroVanPMBrokerGetWorkpaperIdSvc* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = InvokeService((ipc.GetWorkpaperIdSvcInvoker*)((nint)self + 5), msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint HandleMessage(BriroVanPMBrokerGetGroupIdSvc* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = InvokeService((ipc.GetGroupIdSvcInvoker*)((nint)self + 5), msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint HandleMessage(BriroVanPMBrokerGetIHaveDocCheckedOutSvc* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = InvokeService((ipc.GetIHaveDocCheckedOutSvcInvoker*)((nint)self + 5), msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint HandleMessage(BriroVanPMBrokerCheckOutDocumentSvc* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = InvokeService((ipc.CheckOutDocumentSvcInvoker*)((nint)self + 5), msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint HandleMessage(BriroVanPMBrokerCheckInDocumentSvc* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = InvokeService((ipc.CheckInDocumentSvcInvoker*)((nint)self + 5), msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint HandleMessage(BriroVanPMBrokerStartTrackSavedFlagTimerSvc* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = InvokeService((ipc.StartTrackSavedFlagTimerSvcInvoker*)((nint)self + 5), msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint HandleMessage(BriroVanPMBrokerStopTrackSavedFlagTimerSvc* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = InvokeService((ipc.StopTrackSavedFlagTimerSvcInvoker*)((nint)self + 5), msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint HandleMessage(BriroVanPMBrokerStartHeartbeatTimerSvc* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = InvokeService((ipc.StartHeartbeatTimerSvcInvoker*)((nint)self + 5), msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint HandleMessage(BriroVanPMBrokerStopHeartbeatTimerSvc* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = InvokeService((ipc.StopHeartbeatTimerSvcInvoker*)((nint)self + 5), msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint HandleMessage(BriroVanPMBrokerGetStringSizeSvc* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = InvokeService((ipc.GetStringSizeSvcInvoker*)((nint)self + 5), msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint HandleMessage(BriroVanPMBrokerGetLabelSvc* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = InvokeService((ipc.GetLabelSvcInvoker*)((nint)self + 5), msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint HandleMessage(BriroVanPMBrokerSetLanguageSvc* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = InvokeService((ipc.SetLanguageSvcInvoker*)((nint)self + 5), msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint HandleMessage(BriroVanPMBrokerShowVersionMessageSvc* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = InvokeService((ipc.ShowVersionMessageSvcInvoker*)((nint)self + 5), msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint HandleMessage(BriroVanPMBrokerAddIssueSvc* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = InvokeService((ipc.AddIssueSvcInvoker*)((nint)self + 5), msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint HandleMessage(BriroVanPMBrokerAddNoteSvc* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = InvokeService((ipc.AddNoteSvcInvoker*)((nint)self + 5), msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint HandleMessage(BriroVanPMBrokerPasteSvc* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = InvokeService((ipc.PasteSvcInvoker*)((nint)self + 5), msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint HandleMessage(BriroVanPMBrokerCopySvc* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = InvokeService((ipc.CopySvcInvoker*)((nint)self + 5), msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint HandleMessage(BriroVanPMBrokerDeleteLinkSvc* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = InvokeService((ipc.DeleteLinkSvcInvoker*)((nint)self + 5), msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint HandleMessage(BriroVanPMBrokerPleaseWaitSvc* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = InvokeService((ipc.PleaseWaitSvcInvoker*)((nint)self + 5), msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint HandleMessage(BriroVanPMBrokerStopCLRSvc* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = InvokeService((ipc.StopCLRSvcInvoker*)((nint)self + 5), msg_id, ch, args, count);
        return result;
    }

    /// <summary>
    /// Frees every node and the head node; the 8-byte map object itself is freed afterwards by
    /// RunServer.
    /// </summary>
    internal static unsafe void DestroyHandlerMap(std.HandlerMap* self)
    {
        DestroyMapNodes((std.HandlerTree*)self);
    }

    internal static unsafe std.HandlerMapValue* GetMapValue(std.HandlerTreeIterator* self)
    {
        std.HandlerMapValue* result = ForwardMapValue(GetMapNodeValue(self));
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorsDiffer(std.HandlerTreeConstIterator* self, std.HandlerTreeConstIterator* _Right)
    {
        int flag;
        if (!IteratorsEqual(self, _Right))
        {
            flag = 1;
        }
        else
        {
            flag = 0;
        }
        bool result = flag != 0;
        return result;
    }

    internal static unsafe std.HandlerTreeIterator* FindInMap(std.HandlerTree* self, std.HandlerTreeIterator* where, int* _Keyval)
    {
        // The iterator names the node holding the key, or the head node when the key is absent.
        ConstructMapIterator(where, FindMapNode(self, _Keyval), GetMapHead(self));
        std.HandlerTreeIterator* result = where;
        return result;
    }

    internal static unsafe std.HandlerTreeIterator* MapEnd(std.HandlerTree* self, std.HandlerTreeIterator* where)
    {
        // The end iterator names the head node, the same node FindMapNode returns for a missing
        // key.
        std.HandlerTreeVal* head = GetMapHead(self);
        ConstructMapIterator(where, (std.HandlerTreeNode*)*(int*)head, head);
        std.HandlerTreeIterator* result = where;
        return result;
    }

    internal static unsafe void DestroyMapNodes(std.HandlerTree* self)
    {
        std.HandlerTreeVal* head = GetMapHead(self);
        FreeMapTree(head, GetNodeAllocator(self));
    }

    /// <summary>
    /// The node holding the key, or the head node when there is none: a lower-bound search, then
    /// a check that the bound's key is not greater.
    /// </summary>
    internal static unsafe std.HandlerTreeNode* FindMapNode(std.HandlerTree* self, int* _Keyval)
    {
        // Node layout: left at 0, parent at 4, right at 8, colour at 12, nil flag at 13, key at 16
        // and service pointer at 20. The head's parent link is the root.
        std.HandlerTreeNode* head = (std.HandlerTreeNode*)*(int*)GetMapHead(self);
        std.HandlerTreeNode* bound = head;
        std.HandlerTreeNode* node = (std.HandlerTreeNode*)*(int*)((nint)head + 4);
        // The descent stops at a link whose node has the nil flag at 13 set, which is the head.
        while (*(sbyte*)((nint)node + 13) == 0)
        {
            // A node whose key is less than the one sought sends the search right; otherwise it is
            // the best bound so far and the search goes left. With keys 5, 7 and 9 and key 7, the
            // bound ends at the node for 7.
            if (LessInt(GetMapCompare(self), GetKeyPointer((std.HandlerMapValue*)((nint)node + 16)), _Keyval))
            {
                node = (std.HandlerTreeNode*)*(int*)((nint)node + 8);
            }
            else
            {
                bound = node;
                node = (std.HandlerTreeNode*)*(int*)node;
            }
        }
        if (!KeyFoundAt(self, bound, _Keyval))
        {
            bound = head;
        }
        return bound;
    }

    /// <summary>
    /// Frees every node and then the head. A node whose left side is not empty is first rotated
    /// under its left child, so the walk needs no stack.
    /// </summary>
    internal static unsafe void FreeMapTree(std.HandlerTreeVal* self, std.HandlerNodeAllocator* _Al)
    {
        std.HandlerTreeNode* head = (std.HandlerTreeNode*)*(int*)self;
        std.HandlerTreeNode* node = (std.HandlerTreeNode*)*(int*)((nint)head + 4);
        while (*(sbyte*)((nint)node + 13) == 0)
        {
            std.HandlerTreeNode* left = (std.HandlerTreeNode*)*(int*)node;
            // A left child that is a real node is rotated up so that the current node becomes its
            // right child. Each rotation removes one left link, so the loop ends.
            if (*(sbyte*)((nint)left + 13) == 0)
            {
                *(int*)node = *(int*)((nint)left + 8);
                *(int*)((nint)left + 8) = (int)node;
                node = left;
            }
            else
            {
                std.HandlerTreeNode* right = (std.HandlerTreeNode*)*(int*)((nint)node + 8);
                // A node with no left child is freed and the walk continues on its right subtree.
                FreeMapNode(_Al, node);
                node = right;
            }
        }
        // The head is freed last, because every nil link in the tree points to it.
        DeallocateNode(_Al, head, 1u);
    }

    internal static unsafe uint MaxMapSize(std.HandlerTree* self)
    {
        // The node limit, 178956970, is below int.MaxValue, so that limit is the result.
        uint result = LimitToDifferenceType(MaxNodeAllocatorSize(GetNodeAllocator(self)));
        return result;
    }

    /// <summary>
    /// Each InvokeService overload hands the call to the matching service body with the arguments
    /// unchanged.
    /// </summary>
    internal static unsafe uint InvokeService(ipc.StopCLRSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = ServeStopCLR(self, msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint InvokeService(ipc.PleaseWaitSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = ServePleaseWait(self, msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint InvokeService(ipc.DeleteLinkSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = ServeDeleteLink(self, msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint InvokeService(ipc.CopySvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = ServeCopy(self, msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint InvokeService(ipc.PasteSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = ServePaste(self, msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint InvokeService(ipc.AddNoteSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = ServeAddNote(self, msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint InvokeService(ipc.AddIssueSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = ServeAddIssue(self, msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint InvokeService(ipc.ShowVersionMessageSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = ServeShowVersionMessage(self, msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint InvokeService(ipc.SetLanguageSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = ServeSetLanguage(self, msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint InvokeService(ipc.GetLabelSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = ServeGetLabel(self, msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint InvokeService(ipc.GetStringSizeSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = ServeGetStringSize(self, msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint InvokeService(ipc.StopHeartbeatTimerSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = ServeStopHeartbeatTimer(self, msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint InvokeService(ipc.StartHeartbeatTimerSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = ServeStartHeartbeatTimer(self, msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint InvokeService(ipc.StopTrackSavedFlagTimerSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = ServeStopTrackSavedFlagTimer(self, msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint InvokeService(ipc.StartTrackSavedFlagTimerSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = ServeStartTrackSavedFlagTimer(self, msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint InvokeService(ipc.CheckInDocumentSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = ServeCheckInDocument(self, msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint InvokeService(ipc.CheckOutDocumentSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = ServeCheckOutDocument(self, msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint InvokeService(ipc.GetIHaveDocCheckedOutSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = ServeGetIHaveDocCheckedOut(self, msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint InvokeService(ipc.GetGroupIdSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = ServeGetGroupId(self, msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint InvokeService(ipc.GetWorkpaperIdSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = ServeGetWorkpaperId(self, msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint InvokeService(ipc.NavigateToLinkInBrowserSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = ServeNavigateToLinkInBrowser(self, msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint InvokeService(ipc.GetHyperlinkDataSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = ServeGetHyperlinkData(self, msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint InvokeService(ipc.GetHyperlinksForWPSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = ServeGetHyperlinksForWP(self, msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint InvokeService(ipc.GetBtnStatus3SvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = ServeGetBtnStatus3(self, msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint InvokeService(ipc.GetBtnStatus2SvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = ServeGetBtnStatus2(self, msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint InvokeService(ipc.GetBtnTextSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = ServeGetBtnText(self, msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint InvokeService(ipc.ShutdownSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = ServeShutdown(self, msg_id, ch, args, count);
        return result;
    }

    internal static unsafe uint InvokeService(ipc.InitSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = ServeInit(self, msg_id, ch, args, count);
        return result;
    }

    /// <summary>
    /// A service takes only its own message id with its own argument count. Anything else is
    /// answered as a bad message.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ServiceCallFits(MessageHandler* self, int msg_id, int id, int count, int n)
    {
        // CanHandleError answers false, so the count must equal n exactly: Init sent with three
        // arguments is refused and answers uint.MaxValue without a reply.
        bool result = msg_id == id && (count == n || CanHandleError(self, count));
        return result;
    }

    internal static unsafe ushort* ReadWideArg(ipc.WireType** args, int index, std.WideString* @out)
    {
        // The string is constructed here, so the caller must destroy it once it is done with the
        // returned pointer.
        ConstructWidePairDefault((std.WideStringPair*)@out, default(std._Zero_then_variadic_args_t));
        // args is an array of 4-byte WireType pointers; index 1 reads the second argument.
        GetWideString((ipc.WireType*)*(int*)((nint)args + index * 4), @out);
        // The pointer stays valid until out is changed or destroyed.
        ushort* result = WideStringCStr(@out);
        return result;
    }

    /// <summary>
    /// Results go out as the reply message, whose id follows the request's. Type ids: 1 for an
    /// int, 7 for a wide string; a null string is the codec's null marker 9 with the value -1.
    /// </summary>
    internal static unsafe void BeginResults(ipc.Encoder* self, int count)
    {
        // The encoder is a long vector, starting empty with no buffer.
        ConstructLongVectorPair((std.LongVectorPair*)self, default(std._Zero_then_variadic_args_t));
        BeginEncoding(self, count);
    }

    internal static unsafe void AddIntResult(ipc.Encoder* self, int value)
    {
        // Type id 1 goes into the next tag slot through the cursor; the value itself is appended
        // after the tag area.
        AddInt(self, 1);
        // A negative int is sign-extended to 64 bits; the decoder reads only the low 4 bytes of a
        // slot.
        AddSlot(self, (ulong)value);
    }

    internal static unsafe void AddWideResult(ipc.Encoder* self, ushort* value)
    {
        if (value == null)
        {
            // Null is sent as tag 9 with an all-ones value, matching SetValue's null marker for
            // wide strings.
            AddInt(self, 9);
            AddSlot(self, ulong.MaxValue);
        }
        else
        {
            std.WideString text;
            ConstructWidePairDefault((std.WideStringPair*)(&text), default(std._Zero_then_variadic_args_t));
            AssignWideString(&text, value);
            // AddWideString copies the characters into slots, so the temporary string can be
            // destroyed right after.
            AddWideString(self, &text, 7);
            DestroyWideString(&text);
        }
    }

    internal static unsafe uint SendResults(ipc.Channel* ch, int msg_id, ipc.Encoder* results)
    {
        uint size;
        EndEncoding(results);
        // The reply id is the request id plus one, so Init's 5 is answered as 6 and StopCLR's 59
        // as 60.
        SetMessageId(results, msg_id + 1);
        void* buffer = GetEncodedBuffer(results, &size);
        // The channel's first word is the transport, as ConstructChannel stores it.
        uint result = SendBuffer((PipeTransportWithMessagePump*)*(int*)ch, buffer, size);
        // The encoder is destroyed whether or not the send succeeded; the send's 0 or -4 is
        // returned.
        DestroyEncoder(results);
        return result;
    }

    internal static unsafe uint SendIntResult(ipc.Channel* ch, int msg_id, int value)
    {
        ipc.Encoder results;
        BeginResults(&results, 1);
        AddIntResult(&results, value);
        uint result = SendResults(ch, msg_id, &results);
        return result;
    }

    /// <summary>
    /// Sends a string the managed wrapper copied for native code, then releases the copy.
    /// </summary>
    internal static unsafe uint SendWideResult(ipc.Channel* ch, int msg_id, ushort* value)
    {
        ipc.Encoder results;
        BeginResults(&results, 1);
        AddWideResult(&results, value);
        // The text has already been copied into the encoder, so it can be freed before the send. A
        // null value is passed to free too, which C's free accepts.
        free((void*)value);
        uint result = SendResults(ch, msg_id, &results);
        return result;
    }

    /// <summary>
    /// For the services that take one string and answer 0 once the forwarder has run.
    /// </summary>
    internal static unsafe uint CallWithWideArg(MessageHandler* self, int msg_id, int id, ipc.Channel* ch, ipc.WireType** args, int count, delegate*<BriroVanIntegrationWrapper*, ushort*, void> forwarder)
    {
        std.WideString text;
        if (!ServiceCallFits(self, msg_id, id, count, 1))
        {
            return uint.MaxValue;
        }
        // The argument string lives only until the forwarder returns and is destroyed before the
        // reply goes out.
        forwarder(g_integration_wrapper, ReadWideArg(args, 0, &text));
        DestroyWideString(&text);
        uint result = SendIntResult(ch, msg_id, 0);
        return result;
    }

    /// <summary>
    /// For the services that take only the placeholder argument and answer 0.
    /// </summary>
    internal static unsafe uint CallWithoutArg(MessageHandler* self, int msg_id, int id, ipc.Channel* ch, int count, delegate*<BriroVanIntegrationWrapper*, void> forwarder)
    {
        if (!ServiceCallFits(self, msg_id, id, count, 1))
        {
            return uint.MaxValue;
        }
        // The single placeholder argument is counted but not read.
        forwarder(g_integration_wrapper);
        uint result = SendIntResult(ch, msg_id, 0);
        return result;
    }

    /// <summary>
    /// For the services that take only the placeholder argument and answer one string.
    /// </summary>
    internal static unsafe uint SendWideResultOf(MessageHandler* self, int msg_id, int id, ipc.Channel* ch, int count, delegate*<BriroVanIntegrationWrapper*, ushort*> forwarder)
    {
        if (!ServiceCallFits(self, msg_id, id, count, 1))
        {
            return uint.MaxValue;
        }
        // SendWideResult frees the returned string after encoding it.
        uint result = SendWideResult(ch, msg_id, forwarder(g_integration_wrapper));
        return result;
    }

    /// <summary>
    /// Disposes the document's managed wrapper and frees the native one with its language copy.
    /// </summary>
    internal static unsafe void ReleaseIntegrationWrapper()
    {
        BriroVanIntegrationWrapper* wrapper = g_integration_wrapper;
        if (wrapper != null)
        {
            // The global is cleared before disposal, so anything that runs during Dispose sees no
            // wrapper.
            g_integration_wrapper = null;
            // Disposes the managed wrapper and frees its GCHandle.
            DestroyIntegrationWrapper(wrapper);
            // The language copy at offset 8 came from _wcsdup, so it is released with free.
            free((void*)*(int*)((nint)wrapper + 8));
            // 4160 bytes, the size ServeInit allocates.
            delete((void*)wrapper, 4160u);
        }
    }

    /// <summary>
    /// Init(path, language): makes the document's wrapper, which connects to the server for the
    /// document at path. Answers 1.
    /// </summary>
    internal static unsafe uint ServeInit(ipc.InitSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        std.WideString path;
        std.WideString lang;
        // Init is id 5 and takes two arguments, the document path and the language.
        if (!ServiceCallFits((MessageHandler*)self, msg_id, 5, count, 2))
        {
            return uint.MaxValue;
        }
        // A second Init disposes the first wrapper before making a new one, so at most one wrapper
        // exists.
        ReleaseIntegrationWrapper();
        BriroVanIntegrationWrapper* wrapper = (BriroVanIntegrationWrapper*)@new(4160u);
        // Zeroing the whole block gives every field a known start, including the path buffer and
        // the flag word at offset 12.
        memset((void*)wrapper, 0, 4160u);
        // The path goes into a 2048-char buffer at offset 64: 64 + 2048 * 2 = 4160 bytes, the end
        // of the allocation. A longer path makes the copy fail.
        CopyWideString((WideCharArrays.Chars2048*)((nint)wrapper + 64), ReadWideArg(args, 0, &path));
        // The wrapper keeps the language pointer, so it gets a copy of its own.
        ConstructIntegrationWrapper(wrapper, _wcsdup(ReadWideArg(args, 1, &lang)));
        // Published only once construction has finished.
        g_integration_wrapper = wrapper;
        DestroyWideString(&path);
        DestroyWideString(&lang);
        // Init answers 1, where the services that acknowledge with a plain int answer 0.
        uint result = SendIntResult(ch, msg_id, 1);
        return result;
    }

    internal static unsafe uint ServeShutdown(ipc.ShutdownSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        // Shutdown is id 7 with one placeholder argument.
        if (!ServiceCallFits((MessageHandler*)self, msg_id, 7, count, 1))
        {
            return uint.MaxValue;
        }
        // The managed side is told to shut down before the wrapper is disposed and freed.
        ShutdownIntegration(g_integration_wrapper);
        ReleaseIntegrationWrapper();
        uint result = SendIntResult(ch, msg_id, 0);
        return result;
    }

    /// <summary>
    /// Answers the captions of the issue and note buttons.
    /// </summary>
    internal static unsafe uint ServeGetBtnText(ipc.GetBtnTextSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        ipc.Encoder results;
        // GetBtnText is id 9.
        if (!ServiceCallFits((MessageHandler*)self, msg_id, 9, count, 1))
        {
            return uint.MaxValue;
        }
        // Both captions are fetched before encoding and freed with free after their text has been
        // copied into the reply.
        ushort* issue = GetTerminologyForIssueBtn(g_integration_wrapper);
        ushort* note = GetTerminologyForNoteBtn(g_integration_wrapper);
        BeginResults(&results, 2);
        AddWideResult(&results, issue);
        AddWideResult(&results, note);
        free((void*)issue);
        free((void*)note);
        uint result = SendResults(ch, msg_id, &results);
        return result;
    }

    /// <summary>
    /// Answers the issue button's enabled and visible states, the note button's and the hyperlink
    /// buttons' visible states.
    /// </summary>
    internal static unsafe uint ServeGetBtnStatus2(ipc.GetBtnStatus2SvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        ipc.Encoder results;
        // Id 11. The reply is four ints, each 1 for true and 0 for false, in the order listed
        // above.
        if (!ServiceCallFits((MessageHandler*)self, msg_id, 11, count, 1))
        {
            return uint.MaxValue;
        }
        BeginResults(&results, 4);
        AddIntResult(&results, GetIssueBtnEnabled(g_integration_wrapper) ? 1 : 0);
        AddIntResult(&results, GetIssueBtnVisible(g_integration_wrapper) ? 1 : 0);
        AddIntResult(&results, GetNoteBtnVisible(g_integration_wrapper) ? 1 : 0);
        AddIntResult(&results, GetHyperlinksBtnsVisible(g_integration_wrapper) ? 1 : 0);
        uint result = SendResults(ch, msg_id, &results);
        return result;
    }

    /// <summary>
    /// Answers the visible states of the check-in/out buttons, and whether the server acknowledges
    /// saves.
    /// </summary>
    internal static unsafe uint ServeGetBtnStatus3(ipc.GetBtnStatus3SvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        ipc.Encoder results;
        // Id 13, with the same four-int reply shape as GetBtnStatus2.
        if (!ServiceCallFits((MessageHandler*)self, msg_id, 13, count, 1))
        {
            return uint.MaxValue;
        }
        BeginResults(&results, 4);
        AddIntResult(&results, GetCheckInOutBtnsVisible(g_integration_wrapper) ? 1 : 0);
        AddIntResult(&results, GetCheckInBtnVisible(g_integration_wrapper) ? 1 : 0);
        AddIntResult(&results, GetCheckOutBtnVisible(g_integration_wrapper) ? 1 : 0);
        AddIntResult(&results, GetServerSendsSaveAck(g_integration_wrapper) ? 1 : 0);
        uint result = SendResults(ch, msg_id, &results);
        return result;
    }

    /// <summary>
    /// Answers the number of the working paper's links and the link the document was opened at,
    /// if any. The links themselves are read one by one with GetHyperlinkData.
    /// </summary>
    internal static unsafe uint ServeGetHyperlinksForWP(ipc.GetHyperlinksForWPSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        ipc.Encoder results;
        // GetHyperlinksForWP is id 15.
        if (!ServiceCallFits((MessageHandler*)self, msg_id, 15, count, 1))
        {
            return uint.MaxValue;
        }
        int links = GetHyperlinkCountForWP(g_integration_wrapper);
        // The document path stored at offset 64 decides the link to scroll to; a null result is
        // sent as the null string marker.
        ushort* linkToScrollTo = GetLinkToScrollTo(g_integration_wrapper, (ushort*)((nint)g_integration_wrapper + 64));
        BeginResults(&results, 2);
        AddIntResult(&results, links);
        AddWideResult(&results, linkToScrollTo);
        free((void*)linkToScrollTo);
        uint result = SendResults(ch, msg_id, &results);
        return result;
    }

    /// <summary>
    /// GetHyperlinkData(index): answers that link's guid, label and workflow state; nulls and
    /// state 0 for an index out of range.
    /// </summary>
    internal static unsafe uint ServeGetHyperlinkData(ipc.GetHyperlinkDataSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        GetHyperlinkDataSvcArgs reader;
        ipc.Encoder results;
        // GetHyperlinkData is id 17, with the link index as its one argument.
        if (!ServiceCallFits((MessageHandler*)self, msg_id, 17, count, 1))
        {
            return uint.MaxValue;
        }
        // The index is the value word of the first argument.
        InitArgReader(&reader, (ipc.WireType*)*(int*)args);
        int index = ReadIntArg(&reader);
        int links = GetHyperlinkCountForWP(g_integration_wrapper);
        UnHyperlinkData* data = GetHyperlinksForWP(g_integration_wrapper);
        UnHyperlinkData* link = null;
        // An index that is negative or not below the count leaves link null. With 3 links, index 3
        // answers two null strings and state 0.
        if (index >= 0 && index < links)
        {
            // Each record is 12 bytes: guid string pointer, label string pointer and state int.
            link = (UnHyperlinkData*)((nint)data + index * 12);
        }
        BeginResults(&results, 3);
        AddWideResult(&results, (link != null) ? ((ushort*)*(int*)link) : null);
        AddWideResult(&results, (link != null) ? ((ushort*)*(int*)((nint)link + 4)) : null);
        AddIntResult(&results, (link != null) ? (*(int*)((nint)link + 8)) : 0);
        // After encoding, every record's two strings and then the array are freed with LocalFree,
        // whichever record was answered.
        for (index = 0; index < links; index++)
        {
            LocalFree((void*)*(int*)((nint)data + index * 12));
            LocalFree((void*)*(int*)((nint)data + index * 12 + 4));
        }
        LocalFree((void*)data);
        uint result = SendResults(ch, msg_id, &results);
        return result;
    }

    internal static unsafe uint ServeNavigateToLinkInBrowser(ipc.NavigateToLinkInBrowserSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        // Id 19; the one string argument is the link's guid, handed to the browser forwarder.
        uint result = CallWithWideArg((MessageHandler*)self, msg_id, 19, ch, args, count, &NavigateToLinkInBrowser);
        return result;
    }

    internal static unsafe uint ServeGetWorkpaperId(ipc.GetWorkpaperIdSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        // Id 21; the reply is the workpaper id string.
        uint result = SendWideResultOf((MessageHandler*)self, msg_id, 21, ch, count, &GetWorkpaperId);
        return result;
    }

    internal static unsafe uint ServeGetGroupId(ipc.GetGroupIdSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        // Id 23; the reply is the group id string.
        uint result = SendWideResultOf((MessageHandler*)self, msg_id, 23, ch, count, &GetGroupId);
        return result;
    }

    internal static unsafe uint ServeGetIHaveDocCheckedOut(ipc.GetIHaveDocCheckedOutSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        // Id 25; the reply is 1 when this user has the document checked out, else 0.
        if (!ServiceCallFits((MessageHandler*)self, msg_id, 25, count, 1))
        {
            return uint.MaxValue;
        }
        uint result = SendIntResult(ch, msg_id, GetIHaveDocCheckedOut(g_integration_wrapper) ? 1 : 0);
        return result;
    }

    /// <summary>
    /// CheckOutDocument(path): answers the checkout's immediate result.
    /// </summary>
    internal static unsafe uint ServeCheckOutDocument(ipc.CheckOutDocumentSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        std.WideString path;
        // Id 27, with the path as its one string argument.
        if (!ServiceCallFits((MessageHandler*)self, msg_id, 27, count, 1))
        {
            return uint.MaxValue;
        }
        bool checkedOut = CheckOutDocument(g_integration_wrapper, ReadWideArg(args, 0, &path));
        DestroyWideString(&path);
        uint result = SendIntResult(ch, msg_id, checkedOut ? 1 : 0);
        return result;
    }

    /// <summary>
    /// CheckInDocument(path): answers whether the check-in may proceed.
    /// </summary>
    internal static unsafe uint ServeCheckInDocument(ipc.CheckInDocumentSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        std.WideString path;
        // Id 29, with the path as its one string argument.
        if (!ServiceCallFits((MessageHandler*)self, msg_id, 29, count, 1))
        {
            return uint.MaxValue;
        }
        bool checkIn = CheckInDocument(g_integration_wrapper, ReadWideArg(args, 0, &path));
        DestroyWideString(&path);
        uint result = SendIntResult(ch, msg_id, checkIn ? 1 : 0);
        return result;
    }

    internal static unsafe uint ServeStartTrackSavedFlagTimer(ipc.StartTrackSavedFlagTimerSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        // Id 31; ids 33, 35 and 37 below start and stop the two timers through CallWithoutArg the
        // same way.
        uint result = CallWithoutArg((MessageHandler*)self, msg_id, 31, ch, count, &StartTrackSavedFlagTimer);
        return result;
    }

    internal static unsafe uint ServeStopTrackSavedFlagTimer(ipc.StopTrackSavedFlagTimerSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = CallWithoutArg((MessageHandler*)self, msg_id, 33, ch, count, &StopTrackSavedFlagTimer);
        return result;
    }

    internal static unsafe uint ServeStartHeartbeatTimer(ipc.StartHeartbeatTimerSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = CallWithoutArg((MessageHandler*)self, msg_id, 35, ch, count, &StartHeartbeatTimer);
        return result;
    }

    internal static unsafe uint ServeStopHeartbeatTimer(ipc.StopHeartbeatTimerSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = CallWithoutArg((MessageHandler*)self, msg_id, 37, ch, count, &StopHeartbeatTimer);
        return result;
    }

    /// <summary>
    /// GetStringSize(text, font name, font height): answers the width and height for the screen's
    /// DPI, then the measured width and height.
    /// </summary>
    internal static unsafe uint ServeGetStringSize(ipc.GetStringSizeSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        GetStringSizeSvcArgs reader;
        std.WideString text;
        std.WideString fontName;
        ipc.Encoder results;
        int width, height, widthActual, heightActual;
        // Id 39 with three arguments: text, font name and font height.
        if (!ServiceCallFits((MessageHandler*)self, msg_id, 39, count, 3))
        {
            return uint.MaxValue;
        }
        // args + 8 is the third argument pointer, the font height.
        InitArgReader(&reader, (ipc.WireType*)*(int*)((nint)args + 8));
        // The four outputs come back through pointers; the forwarder's own return value is not
        // sent.
        GetStringSize(g_integration_wrapper, ReadWideArg(args, 0, &text), ReadWideArg(args, 1, &fontName), ReadIntArg(&reader), &width, &height, &widthActual, &heightActual);
        DestroyWideString(&text);
        DestroyWideString(&fontName);
        BeginResults(&results, 4);
        AddIntResult(&results, width);
        AddIntResult(&results, height);
        AddIntResult(&results, widthActual);
        AddIntResult(&results, heightActual);
        uint result = SendResults(ch, msg_id, &results);
        return result;
    }

    /// <summary>
    /// GetLabel(id): answers the localized text for a resource id.
    /// </summary>
    internal static unsafe uint ServeGetLabel(ipc.GetLabelSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        std.WideString id;
        // Id 41, with the label id as its one string argument.
        if (!ServiceCallFits((MessageHandler*)self, msg_id, 41, count, 1))
        {
            return uint.MaxValue;
        }
        ushort* label = GetLabel(g_integration_wrapper, ReadWideArg(args, 0, &id));
        DestroyWideString(&id);
        // SendWideResult frees the label after encoding it.
        uint result = SendWideResult(ch, msg_id, label);
        return result;
    }

    internal static unsafe uint ServeSetLanguage(ipc.SetLanguageSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        // Id 43; the one string argument is the culture name.
        uint result = CallWithWideArg((MessageHandler*)self, msg_id, 43, ch, args, count, &SetLanguage);
        return result;
    }

    /// <summary>
    /// Shows the server's version message, when it has one.
    /// </summary>
    internal static unsafe uint ServeShowVersionMessage(ipc.ShowVersionMessageSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        // ShowVersionMessage is id 45.
        if (!ServiceCallFits((MessageHandler*)self, msg_id, 45, count, 1))
        {
            return uint.MaxValue;
        }
        ushort* versionMessage = GetVersionMessage(g_integration_wrapper);
        // A null or empty message is not shown; the reply is 0 either way.
        if (versionMessage != null && *versionMessage != 0)
        {
            ShowVersionMessage(g_integration_wrapper, versionMessage);
        }
        // free is also called for null, which C's free accepts.
        free((void*)versionMessage);
        uint result = SendIntResult(ch, msg_id, 0);
        return result;
    }

    internal static unsafe uint ServeAddIssue(ipc.AddIssueSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        // Id 47; AddNote, Paste, Copy and DeleteLink below use 49, 51, 53 and 55 with the same
        // one-string shape.
        uint result = CallWithWideArg((MessageHandler*)self, msg_id, 47, ch, args, count, &AddIssue);
        return result;
    }

    internal static unsafe uint ServeAddNote(ipc.AddNoteSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = CallWithWideArg((MessageHandler*)self, msg_id, 49, ch, args, count, &AddNote);
        return result;
    }

    internal static unsafe uint ServePaste(ipc.PasteSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = CallWithWideArg((MessageHandler*)self, msg_id, 51, ch, args, count, &Paste);
        return result;
    }

    internal static unsafe uint ServeCopy(ipc.CopySvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = CallWithWideArg((MessageHandler*)self, msg_id, 53, ch, args, count, &Copy);
        return result;
    }

    internal static unsafe uint ServeDeleteLink(ipc.DeleteLinkSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        uint result = CallWithWideArg((MessageHandler*)self, msg_id, 55, ch, args, count, &DeleteLink);
        return result;
    }

    /// <summary>
    /// PleaseWait(show, window class, window name): shows the please-wait window over the named
    /// window when show is not 0, and hides it otherwise.
    /// </summary>
    internal static unsafe uint ServePleaseWait(ipc.PleaseWaitSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        PleaseWaitSvcArgs reader;
        std.WideString className;
        std.WideString windowName;
        // PleaseWait is id 57 with three arguments.
        if (!ServiceCallFits((MessageHandler*)self, msg_id, 57, count, 3))
        {
            return uint.MaxValue;
        }
        InitArgReader(&reader, (ipc.WireType*)*(int*)args);
        // The first argument's value word is the show flag.
        if (ReadIntArg(&reader) != 0)
        {
            // The window class and name are the second and third arguments, read only when the
            // window is shown.
            ShowPleaseWaitWindow(g_integration_wrapper, ReadWideArg(args, 1, &className), ReadWideArg(args, 2, &windowName));
            DestroyWideString(&className);
            DestroyWideString(&windowName);
        }
        else
        {
            HidePleaseWaitWindow(g_integration_wrapper);
        }
        uint result = SendIntResult(ch, msg_id, 0);
        return result;
    }

    /// <summary>
    /// The plug-in is done with the managed side: the assembly loader's handlers come off.
    /// </summary>
    internal static unsafe uint ServeStopCLR(ipc.StopCLRSvcInvoker* self, int msg_id, ipc.Channel* ch, ipc.WireType** args, int count)
    {
        // Id 59, the last: service 27 answers 5 + 2 * 27.
        if (!ServiceCallFits((MessageHandler*)self, msg_id, 59, count, 1))
        {
            return uint.MaxValue;
        }
        // Detaches the assembly loader; the thread keeps serving until the pipe closes.
        UnregisterAssemblyLoader();
        uint result = SendIntResult(ch, msg_id, 0);
        return result;
    }

    /// <summary>
    /// A new channel starts with -1 at offset 4, the not-yet-set value.
    /// </summary>
    internal static unsafe ipc.Channel* ConstructChannel(ipc.Channel* self, PipeTransportWithMessagePump* transport)
    {
        *(int*)self = (int)transport;
        *(int*)((nint)self + 4) = -1;
        return self;
    }

    internal static unsafe void DestroyByteVector(std.ByteVector* self)
    {
        FreeByteVector(self);
    }

    /// <summary>
    /// No bounds check. The index must be below LongVectorSize or the write lands outside the
    /// vector.
    /// </summary>
    internal static unsafe long* LongVectorAt(std.LongVector* self, uint _Pos)
    {
        long* result;
        std.LongVectorVal* data = (std.LongVectorVal*)self;
        result = (long*)(*(int*)data + (int)(_Pos * 8u));
        return result;
    }

    internal static unsafe uint LongVectorSize(std.LongVector* self)
    {
        // A vector is three words: first element, one past the last element, and end of capacity.
        std.LongVectorVal* data = (std.LongVectorVal*)self;
        // Byte distance shifted right by 3 gives the count of 8-byte elements.
        uint result = (uint)(*(int*)((nint)data + 4) - *(int*)data >> 3);
        return result;
    }

    internal static unsafe void ClearLongVector(std.LongVector* self)
    {
        long** last, first;
        std.LongVectorVal* data = (std.LongVectorVal*)self;
        first = (long**)data;
        last = (long**)((nint)data + 4);
        // An already empty vector is left as it is.
        if (*(int*)first != *(int*)last)
        {
            OrphanAllIterators((std._Container_base0*)data);
            DestroyLongRange((long*)*(int*)first, (long*)*(int*)last, GetLongAllocator(self));
            *(int*)last = *(int*)first;
        }
    }

    internal static unsafe void PushBackLong(std.LongVector* self, long* _Val)
    {
        EmplaceBackLong(self, ForwardLong(_Val));
    }

    internal static unsafe void DestroyLongVector(std.LongVector* self)
    {
        FreeLongVector(self);
    }

    internal static unsafe void CopyAssignWideString(std.WideString* self, std.WideString* _Right)
    {
        // Copying a string onto itself is skipped.
        if ((nint)self != (nint)AddressOfWideString(_Right))
        {
            CopyAssignWideAllocator(GetWideAllocatorRef(self), GetWideAllocatorRef(_Right));
            AssignWideChars(self, _Right);
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsWideStringEmpty(std.WideString* self)
    {
        int flag;
        if (*(int*)((nint)self + 16) == 0)
        {
            flag = 1;
        }
        else
        {
            flag = 0;
        }
        bool result = flag != 0;
        return result;
    }

    /// <summary>
    /// Shrinking truncates. Growing appends (new - old) copies of _Ch. For example, size 3 resized
    /// to 5 adds two _Ch.
    /// </summary>
    internal static unsafe void ResizeWideString(std.WideString* self, uint _New_size, ushort _Ch)
    {
        uint oldSize = WideStringSize(self);
        if (_New_size <= oldSize)
        {
            SetWideStringSize(self, _New_size);
        }
        else
        {
            AppendWideString(self, _New_size - oldSize, _Ch);
        }
    }

    /// <summary>
    /// Wide string layout: 16 bytes of inline chars or a heap pointer at 0, size at 16 and capacity
    /// at 20, both counted in chars.
    /// </summary>
    internal static unsafe uint WideStringSize(std.WideString* self)
    {
        uint result = (uint)(*(int*)((nint)self + 16));
        return result;
    }

    internal static unsafe ushort* WideStringCStr(std.WideString* self)
    {
        ushort* result = GetWidePointer((std.WideStringVal*)self);
        return result;
    }

    internal static unsafe ushort* WideStringAt(std.WideString* self, uint _Off)
    {
        // No bounds check is made; _Off may equal the size to reach the terminator.
        ushort* result = (ushort*)((nint)GetWidePointer((std.WideStringVal*)self) + (int)(_Off * 2u));
        return result;
    }

    internal static unsafe ushort* WideStringAtConst(std.WideString* self, uint _Off)
    {
        ushort* result = (ushort*)((nint)GetWidePointerConst((std.WideStringVal*)self) + (int)(_Off * 2u));
        return result;
    }

    internal static unsafe std.WideString* AssignWideString(std.WideString* self, ushort* _Ptr)
    {
        std.WideString* result = AssignWideChars(self, _Ptr);
        return result;
    }

    internal static unsafe std.WideString* AssignWideString(std.WideString* self, std.WideString* _Right)
    {
        std.WideString* result;
        // Assigning a string to itself leaves it unchanged.
        if ((nint)self == (nint)AddressOfWideStringConst(_Right))
        {
            result = self;
        }
        else
        {
            std.WideCharAllocator* rightAllocator;
            std.WideCharAllocator* leftAllocator = GetWideAllocatorRef(self);
            rightAllocator = GetWideAllocator(_Right);
            AssignWideAllocator(leftAllocator, rightAllocator);
            // Copies _Right's size in chars, so zero chars inside the string are kept.
            AssignWideChars(self, GetWidePointer((std.WideStringVal*)_Right), (uint)(*(int*)((nint)_Right + 16)));
            result = self;
        }
        return result;
    }

    internal static unsafe void CopyAssignNarrowString(std.NarrowString* self, std.NarrowString* _Right)
    {
        if ((nint)self != (nint)AddressOfNarrowString(_Right))
        {
            CopyAssignCharAllocator(GetStringAllocatorRef(self), GetStringAllocatorRef(_Right));
            AssignNarrowChars(self, _Right);
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsNarrowStringEmpty(std.NarrowString* self)
    {
        int flag;
        if (*(int*)((nint)self + 16) == 0)
        {
            flag = 1;
        }
        else
        {
            flag = 0;
        }
        bool result = flag != 0;
        return result;
    }

    internal static unsafe uint NarrowStringSize(std.NarrowString* self)
    {
        uint result = (uint)(*(int*)((nint)self + 16));
        return result;
    }

    internal static unsafe uint NarrowStringLength(std.NarrowString* self)
    {
        uint result = (uint)(*(int*)((nint)self + 16));
        return result;
    }

    internal static unsafe sbyte* NarrowStringCStr(std.NarrowString* self)
    {
        sbyte* result = GetStringPointer((std.NarrowStringVal*)self);
        return result;
    }

    internal static unsafe sbyte* NarrowStringAtConst(std.NarrowString* self, uint _Off)
    {
        sbyte* result = (sbyte*)((nint)GetStringPointerConst((std.NarrowStringVal*)self) + (int)_Off);
        return result;
    }

    internal static unsafe std.NarrowString* AppendNarrowString(std.NarrowString* self, sbyte* _Ptr)
    {
        // The length comes from strlen, so _Ptr must be zero-terminated.
        std.NarrowString* result = AppendNarrowString(self, _Ptr, ConvertSize(NarrowLength(_Ptr)));
        return result;
    }

    internal static unsafe std.NarrowString* AppendNarrowString(std.NarrowString* self, std.NarrowString* _Right)
    {
        std.NarrowString* result = AppendNarrowString(self, GetStringPointer((std.NarrowStringVal*)_Right), (uint)(*(int*)((nint)_Right + 16)));
        return result;
    }

    internal static unsafe std.NarrowString* AssignNarrowString(std.NarrowString* self, sbyte* _Ptr)
    {
        std.NarrowString* result = AssignNarrowChars(self, _Ptr);
        return result;
    }

    internal static unsafe std.NarrowString* AssignNarrowString(std.NarrowString* self, std.NarrowString* _Right)
    {
        std.NarrowString* result;
        if ((nint)self == (nint)AddressOfNarrowStringConst(_Right))
        {
            result = self;
        }
        else
        {
            std.CharAllocator* rightAllocator;
            std.CharAllocator* leftAllocator = GetStringAllocatorRef(self);
            rightAllocator = GetStringAllocator(_Right);
            AssignCharAllocator(leftAllocator, rightAllocator);
            AssignNarrowChars(self, GetStringPointer((std.NarrowStringVal*)_Right), (uint)(*(int*)((nint)_Right + 16)));
            result = self;
        }
        return result;
    }

    internal static unsafe std.NarrowString* MoveAssignNarrowString(std.NarrowString* self, std.NarrowString* _Right)
    {
        std.NarrowString* result;
        // Moving a string onto itself leaves it as it is.
        if ((nint)self == (nint)AddressOfNarrowString(_Right))
        {
            result = self;
        }
        else
        {
            std.CharAllocator* rightAllocator;
            std.CharAllocator* leftAllocator = GetStringAllocatorRef(self);
            rightAllocator = GetStringAllocatorRef(_Right);
            // The string's own buffer is released before it takes _Right's, so nothing is left
            // behind.
            DestroyNarrowString(self);
            MoveAssignCharAllocator(leftAllocator, rightAllocator);
            TakeNarrowContents(self, _Right);
            result = self;
        }
        return result;
    }

    /// <summary>
    /// An empty string: size 0, the 15 inline chars as capacity, and the terminator.
    /// </summary>
    internal static unsafe void InitEmptyString(std.NarrowStringVal* self)
    {
        *(int*)((nint)self + 16) = 0;
        *(int*)((nint)self + 20) = 15;
        *(sbyte*)self = 0;
    }

    /// <summary>
    /// Releases a long string's buffer and leaves the string empty.
    /// </summary>
    internal static unsafe void DestroyNarrowString(std.NarrowString* self)
    {
        if (IsLargeString((std.NarrowStringVal*)self))
        {
            // The capacity is passed so that DeallocateString releases one more byte, for the
            // terminator.
            DeallocateString(GetStringAllocatorRef(self), GetStringPointer((std.NarrowStringVal*)self), (uint)(*(int*)((nint)self + 20)));
        }
        InitEmptyString((std.NarrowStringVal*)self);
    }

    /// <summary>
    /// Takes over the other string's buffer, or its inline chars, and leaves that one empty.
    /// </summary>
    internal static unsafe void TakeNarrowContents(std.NarrowString* self, std.NarrowString* _Right)
    {
        // All 24 bytes are copied, which moves either the heap pointer or the inline chars
        // together with size and capacity.
        memcpy((void*)self, (void*)_Right, 24u);
        InitEmptyString((std.NarrowStringVal*)_Right);
    }

    internal static unsafe std.NarrowString* AssignNarrowChars(std.NarrowString* self, std.NarrowString* _Right)
    {
        std.NarrowString* result = AssignNarrowChars(self, GetStringPointer((std.NarrowStringVal*)_Right), (uint)(*(int*)((nint)_Right + 16)));
        return result;
    }

    /// <summary>
    /// Assigns _Count chars, in place while they fit the capacity.
    /// </summary>
    internal static unsafe std.NarrowString* AssignNarrowChars(std.NarrowString* self, sbyte* _Ptr, uint _Count)
    {
        if (_Count <= (uint)(*(int*)((nint)self + 20)))
        {
            sbyte* buffer = GetStringPointer((std.NarrowStringVal*)self);
            // MoveChars uses memmove, so _Ptr may lie inside this string's own buffer.
            MoveChars(buffer, _Ptr, _Count);
            *(int*)((nint)self + 16) = (int)_Count;
            *(sbyte*)((nint)buffer + (int)_Count) = 0;
        }
        else
        {
            ReallocateNarrowString(self, 0u, _Ptr, _Count);
        }
        return self;
    }

    /// <summary>
    /// Appends _Count chars, in place while they fit the capacity.
    /// </summary>
    internal static unsafe std.NarrowString* AppendNarrowString(std.NarrowString* self, sbyte* _Ptr, uint _Count)
    {
        uint oldSize = (uint)(*(int*)((nint)self + 16));
        // The room left is capacity minus size. At capacity 15 and size 10, 5 more chars fit in
        // place and 6 take the reallocating path.
        if (_Count <= (uint)(*(int*)((nint)self + 20)) - oldSize)
        {
            sbyte* buffer = GetStringPointer((std.NarrowStringVal*)self);
            MoveChars((sbyte*)((nint)buffer + (int)oldSize), _Ptr, _Count);
            *(int*)((nint)self + 16) = (int)(oldSize + _Count);
            *(sbyte*)((nint)buffer + (int)(oldSize + _Count)) = 0;
        }
        else
        {
            ReallocateNarrowString(self, oldSize, _Ptr, _Count);
        }
        return self;
    }

    /// <summary>
    /// Moves the string to a grown buffer holding its first _Keep chars followed by _Count chars
    /// from _Ptr. _Ptr is read before the old buffer is released, so it may point into it.
    /// </summary>
    internal static unsafe void ReallocateNarrowString(std.NarrowString* self, uint _Keep, sbyte* _Ptr, uint _Count)
    {
        uint newSize = _Keep + _Count;
        // The first test catches a sum that wraps past uint.MaxValue, the second the size limit.
        if (newSize < _Keep || newSize > MaxNarrowStringSize(self))
        {
            throw new InvalidOperationException("string too long");
        }
        uint oldCapacity = (uint)(*(int*)((nint)self + 20));
        // Growth rounds up: a request for 20 on a string of capacity 15 gives 31.
        uint newCapacity = CalculateNarrowGrowth(self, newSize);
        sbyte* oldBuffer = GetStringPointer((std.NarrowStringVal*)self);
        // newCapacity comes back as a char count, the terminator's byte already taken off again.
        sbyte* newBuffer = AllocateStringBuffer(GetStringAllocatorRef(self), &newCapacity);
        CopyChars(newBuffer, oldBuffer, _Keep);
        CopyChars((sbyte*)((nint)newBuffer + (int)_Keep), _Ptr, _Count);
        *(sbyte*)((nint)newBuffer + (int)newSize) = 0;
        // Only a heap buffer is released; inline chars live inside the object and are replaced by
        // the pointer written below.
        if (IsLargeString((std.NarrowStringVal*)self))
        {
            DeallocateString(GetStringAllocatorRef(self), oldBuffer, oldCapacity);
        }
        *(int*)self = (int)newBuffer;
        *(int*)((nint)self + 16) = (int)newSize;
        *(int*)((nint)self + 20) = (int)newCapacity;
    }

    internal static unsafe uint MaxNarrowStringSize(std.NarrowString* self)
    {
        // uint.MaxValue - 1 is capped at int.MaxValue.
        uint result = LimitToDifferenceType(MaxCharAllocatorSize(GetStringAllocator(self)) - 1u);
        return result;
    }

    /// <summary>
    /// The new capacity: the request rounded up to 15 mod 16, at least one and a half times the
    /// old capacity, at most _Max.
    /// </summary>
    internal static uint CalculateNarrowGrowth(uint _Requested, uint _Old, uint _Max)
    {
        uint result = CalculateStringGrowth(_Requested | 15u, _Old, _Max);
        return result;
    }

    internal static uint CalculateStringGrowth(uint _Masked, uint _Old, uint _Max)
    {
        uint result;
        // When the request exceeds _Max, or adding half the old capacity would pass it, the result
        // is _Max. For old 40 and a request of 47, 47 is below 60, so 60.
        if (_Masked > _Max || _Old > _Max - _Old / 2u)
        {
            result = _Max;
        }
        else if (_Masked < _Old + _Old / 2u)
        {
            result = _Old + _Old / 2u;
        }
        else
        {
            result = _Masked;
        }
        return result;
    }

    internal static unsafe std.HandlerTreeIterator* ConstructMapIterator(std.HandlerTreeIterator* self, std.HandlerTreeNode* node, std.HandlerTreeVal* list)
    {
        ConstructMapConstIterator((std.HandlerTreeConstIterator*)self, node, list);
        return self;
    }

    internal static unsafe void DestroyWideStringPair(std.WideStringPair* self)
    {
        DestroyWideStringVal((std.WideStringVal*)self);
    }

    internal static unsafe std.HandlerTreeConstIterator* ConstructMapConstIterator(std.HandlerTreeConstIterator* self, std.HandlerTreeNode* node, std.HandlerTreeVal* list)
    {
        ConstructTreeIterator((std.HandlerTreeUncheckedConstIterator*)self, node, list);
        return self;
    }

    internal static unsafe void DestroyWideStringVal(std.WideStringVal* self)
    {
        DestroyWideBuffer((std.WideStringVal._Bxty*)self);
    }

    internal static unsafe std.HandlerMapValue* ForwardMapValue(std.HandlerMapValue* _Val)
    {
        std.HandlerMapValue* result = AddressOfMapValue(_Val);
        return result;
    }

    internal static unsafe std.HandlerMapValue* GetMapNodeValue(std.HandlerTreeIterator* self)
    {
        std.HandlerMapValue* result = GetNodeValue((std.HandlerTreeConstIterator*)self);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorsEqual(std.HandlerTreeConstIterator* self, std.HandlerTreeConstIterator* _Right)
    {
        int flag;
        // Two iterators are equal when they name the same node.
        if (*(int*)self == *(int*)_Right)
        {
            flag = 1;
        }
        else
        {
            flag = 0;
        }
        bool result = flag != 0;
        return result;
    }

    internal static unsafe std.HandlerTreeUncheckedConstIterator* ConstructTreeIterator(std.HandlerTreeUncheckedConstIterator* self, std.HandlerTreeNode* _Pnode, std.HandlerTreeVal* _Plist)
    {
        *(int*)self = (int)_Pnode;
        AdoptIterator((std._Iterator_base0*)self, (void*)_Plist);
        return self;
    }

    internal static unsafe std.HandlerTreeVal* GetMapHead(std.HandlerTree* self)
    {
        std.HandlerTreeVal* result = AddressOfMapHead((std.HandlerTreeVal*)self);
        return result;
    }

    internal static unsafe std.HandlerNodeAllocator* GetNodeAllocator(std.HandlerTree* self)
    {
        std.HandlerNodeAllocator* result = GetNodeAllocatorFromPair((std.HandlerTreePair*)self);
        return result;
    }

    internal static unsafe void FreeByteVector(std.ByteVector* self)
    {
        sbyte** first;
        std.ByteVectorVal* data;
        sbyte** end, last;
        std.CharAllocator* allocator = GetByteAllocator(self);
        data = (std.ByteVectorVal*)self;
        first = (sbyte**)data;
        last = (sbyte**)((nint)data + 4);
        end = (sbyte**)((nint)data + 8);
        OrphanAllIterators((std._Container_base0*)data);
        // A vector that never allocated has a null first pointer and nothing to free.
        if (*(int*)first != 0)
        {
            DestroyCharRange((sbyte*)*(int*)first, (sbyte*)*(int*)last, allocator);
            // The byte capacity, end minus first, is the size allocated, so a block of 4096 bytes
            // or more goes back through the aligned path.
            DeallocateChars(allocator, (sbyte*)*(int*)first, (uint)(*(int*)end - *(int*)first));
            *(int*)first = 0;
            *(int*)last = 0;
            *(int*)end = 0;
        }
    }

    internal static unsafe std.LongAllocator* GetLongAllocator(std.LongVector* self)
    {
        std.LongAllocator* result = GetLongAllocatorFromPair((std.LongVectorPair*)self);
        return result;
    }

    internal static unsafe void FreeLongVector(std.LongVector* self)
    {
        long** first;
        std.LongVectorVal* data;
        long** end, last;
        std.LongAllocator* allocator = GetLongAllocator(self);
        data = (std.LongVectorVal*)self;
        first = (long**)data;
        last = (long**)((nint)data + 4);
        end = (long**)((nint)data + 8);
        OrphanAllIterators((std._Container_base0*)data);
        if (*(int*)first != 0)
        {
            DestroyLongRange((long*)*(int*)first, (long*)*(int*)last, allocator);
            // The byte span shifted right by 3 is the element count; DeallocateLongs multiplies it
            // back by 8.
            DeallocateLongs(allocator, (long*)*(int*)first, (uint)(*(int*)end - *(int*)first >> 3));
            *(int*)first = 0;
            *(int*)last = 0;
            *(int*)end = 0;
        }
    }

    internal static unsafe uint LongVectorCapacity(std.LongVector* self)
    {
        std.LongVectorVal* data = (std.LongVectorVal*)self;
        uint result = (uint)(*(int*)((nint)data + 8) - *(int*)data >> 3);
        return result;
    }

    internal static unsafe std.WideCharAllocator* GetWideAllocator(std.WideString* self)
    {
        std.WideCharAllocator* result = GetWideAllocatorFromPair((std.WideStringPair*)self);
        return result;
    }

    internal static unsafe std.WideCharAllocator* GetWideAllocatorRef(std.WideString* self)
    {
        std.WideCharAllocator* result = GetWideAllocatorFromPairRef((std.WideStringPair*)self);
        return result;
    }

    internal static unsafe std.WideString* AssignWideChars(std.WideString* self, ushort* _Ptr)
    {
        // The length comes from wcslen, so _Ptr must be zero-terminated.
        std.WideString* result = AssignWideChars(self, _Ptr, ConvertSize(WideLength(_Ptr)));
        return result;
    }

    /// <summary>
    /// An empty wide string: size 0, the 7 inline chars as capacity, and the terminator.
    /// </summary>
    internal static unsafe void InitEmptyWideString(std.WideStringVal* self)
    {
        *(int*)((nint)self + 16) = 0;
        *(int*)((nint)self + 20) = 7;
        *(ushort*)self = 0;
    }

    /// <summary>
    /// Releases a long wide string's buffer and leaves the string empty.
    /// </summary>
    internal static unsafe void DestroyWideString(std.WideString* self)
    {
        if (IsLargeWideString((std.WideStringVal*)self))
        {
            DeallocateWideString(GetWideAllocatorRef(self), GetWidePointer((std.WideStringVal*)self), (uint)(*(int*)((nint)self + 20)));
        }
        InitEmptyWideString((std.WideStringVal*)self);
    }

    internal static unsafe std.WideString* AssignWideChars(std.WideString* self, std.WideString* _Right)
    {
        std.WideString* result = AssignWideChars(self, GetWidePointer((std.WideStringVal*)_Right), (uint)(*(int*)((nint)_Right + 16)));
        return result;
    }

    /// <summary>
    /// Cuts the string to _Newsize chars.
    /// </summary>
    internal static unsafe void SetWideStringSize(std.WideString* self, uint _Newsize)
    {
        *(int*)((nint)self + 16) = (int)_Newsize;
        *(ushort*)((nint)GetWidePointer((std.WideStringVal*)self) + (int)(_Newsize * 2u)) = 0;
    }

    /// <summary>
    /// Assigns _Count wide chars, in place while they fit the capacity.
    /// </summary>
    internal static unsafe std.WideString* AssignWideChars(std.WideString* self, ushort* _Ptr, uint _Count)
    {
        if (_Count <= (uint)(*(int*)((nint)self + 20)))
        {
            ushort* buffer = GetWidePointer((std.WideStringVal*)self);
            // MoveWideChars uses memmove, so the source may overlap the string's own buffer.
            MoveWideChars(buffer, _Ptr, _Count);
            SetWideStringSize(self, _Count);
        }
        else
        {
            ReallocateWideString(self, 0u, _Ptr, _Count, 0);
        }
        return self;
    }

    /// <summary>
    /// Appends _Count wide chars, in place while they fit the capacity.
    /// </summary>
    internal static unsafe std.WideString* AppendWideString(std.WideString* self, ushort* _Ptr, uint _Count)
    {
        uint oldSize = (uint)(*(int*)((nint)self + 16));
        if (_Count <= (uint)(*(int*)((nint)self + 20)) - oldSize)
        {
            MoveWideChars((ushort*)((nint)GetWidePointer((std.WideStringVal*)self) + (int)(oldSize * 2u)), _Ptr, _Count);
            SetWideStringSize(self, oldSize + _Count);
        }
        else
        {
            ReallocateWideString(self, oldSize, _Ptr, _Count, 0);
        }
        return self;
    }

    /// <summary>
    /// Appends _Count copies of _Ch.
    /// </summary>
    internal static unsafe std.WideString* AppendWideString(std.WideString* self, uint _Count, ushort _Ch)
    {
        uint oldSize = (uint)(*(int*)((nint)self + 16));
        if (_Count <= (uint)(*(int*)((nint)self + 20)) - oldSize)
        {
            AssignWideChar((ushort*)((nint)GetWidePointer((std.WideStringVal*)self) + (int)(oldSize * 2u)), _Count, _Ch);
            SetWideStringSize(self, oldSize + _Count);
        }
        else
        {
            // A null source tells ReallocateWideString to fill the added chars with _Ch.
            ReallocateWideString(self, oldSize, null, _Count, _Ch);
        }
        return self;
    }

    /// <summary>
    /// Moves the wide string to a grown buffer holding its first _Keep chars followed by _Count
    /// chars from _Ptr, or _Count copies of _Ch when _Ptr is null.
    /// </summary>
    internal static unsafe void ReallocateWideString(std.WideString* self, uint _Keep, ushort* _Ptr, uint _Count, ushort _Ch)
    {
        uint newSize = _Keep + _Count;
        if (newSize < _Keep || newSize > MaxWideStringSize(self))
        {
            throw new InvalidOperationException("string too long");
        }
        uint oldCapacity = (uint)(*(int*)((nint)self + 20));
        uint newCapacity = CalculateWideGrowth(self, newSize);
        ushort* oldBuffer = GetWidePointer((std.WideStringVal*)self);
        ushort* newBuffer = AllocateWideStringBuffer(GetWideAllocatorRef(self), &newCapacity);
        // Copies the kept prefix before the old buffer is released below.
        CopyWideChars(newBuffer, oldBuffer, _Keep);
        ushort* added = (ushort*)((nint)newBuffer + (int)(_Keep * 2u));
        if (_Ptr != null)
        {
            CopyWideChars(added, _Ptr, _Count);
        }
        else
        {
            AssignWideChar(added, _Count, _Ch);
        }
        *(ushort*)((nint)newBuffer + (int)(newSize * 2u)) = 0;
        // As for narrow strings, only a heap buffer is released.
        if (IsLargeWideString((std.WideStringVal*)self))
        {
            DeallocateWideString(GetWideAllocatorRef(self), oldBuffer, oldCapacity);
        }
        *(int*)self = (int)newBuffer;
        *(int*)((nint)self + 16) = (int)newSize;
        *(int*)((nint)self + 20) = (int)newCapacity;
    }

    internal static unsafe uint MaxWideStringSize(std.WideString* self)
    {
        // 2147483647 - 1 is already below int.MaxValue, so it stands.
        uint result = LimitToDifferenceType(MaxWideAllocatorSize(GetWideAllocator(self)) - 1u);
        return result;
    }

    /// <summary>
    /// As CalculateNarrowGrowth, with the request rounded up to 7 mod 8.
    /// </summary>
    internal static uint CalculateWideGrowth(uint _Requested, uint _Old, uint _Max)
    {
        uint result = CalculateStringGrowth(_Requested | 7u, _Old, _Max);
        return result;
    }

    internal static unsafe void DestroyWideBuffer(std.WideStringVal._Bxty* self)
    {
    }

    /// <summary>
    /// The chars are inline in the first 16 bytes while the capacity is 7 or less.
    /// </summary>
    internal static unsafe ushort* GetWidePointer(std.WideStringVal* self)
    {
        ushort* pointer = (ushort*)self;
        if (IsLargeWideString(self))
        {
            pointer = UnfancyWidePointer((ushort*)*(int*)self);
        }
        ushort* result = pointer;
        return result;
    }

    internal static unsafe ushort* GetWidePointerConst(std.WideStringVal* self)
    {
        ushort* pointer = (ushort*)self;
        if (IsLargeWideString(self))
        {
            pointer = UnfancyWidePointer((ushort*)*(int*)self);
        }
        ushort* result = pointer;
        return result;
    }

    internal static unsafe std.WideCharAllocator* CopyWideAllocator(std.WideCharAllocator* self, std.WideCharAllocator* _Al)
    {
        std.WideCharAllocator* result = self;
        return result;
    }

    internal static unsafe std.NarrowString* AssignNarrowChars(std.NarrowString* self, sbyte* _Ptr)
    {
        std.NarrowString* result = AssignNarrowChars(self, _Ptr, ConvertSize(NarrowLength(_Ptr)));
        return result;
    }

    internal static unsafe sbyte* GetStringPointerConst(std.NarrowStringVal* self)
    {
        sbyte* pointer = (sbyte*)self;
        if (IsLargeString(self))
        {
            pointer = UnfancyCharPointer((sbyte*)*(int*)self);
        }
        sbyte* result = pointer;
        return result;
    }

    internal static unsafe uint NarrowLength(sbyte* _First)
    {
        uint result = strlen(_First);
        return result;
    }

    internal static unsafe sbyte* MoveChars(sbyte* _First1, sbyte* _First2, uint _Count)
    {
        memmove((void*)_First1, (void*)_First2, _Count);
        sbyte* result = _First1;
        return result;
    }

    internal static unsafe uint WideLength(ushort* _First)
    {
        uint result = wcslen(_First);
        return result;
    }

    internal static unsafe std.HandlerMapValue* GetNodeValue(std.HandlerTreeConstIterator* self)
    {
        // The map value starts 16 bytes into a node, after the three links, the two flag bytes and
        // two bytes of padding.
        std.HandlerMapValue* result = (std.HandlerMapValue*)(*(int*)self + 16);
        return result;
    }

    internal static unsafe std.HandlerNodeAllocator* GetNodeAllocatorFromPair(std.HandlerTreePair* self)
    {
        std.HandlerNodeAllocator* result = (std.HandlerNodeAllocator*)self;
        return result;
    }

    internal static unsafe std.CharAllocator* GetByteAllocator(std.ByteVector* self)
    {
        std.CharAllocator* result = GetByteAllocatorFromPair((std.ByteVectorPair*)self);
        return result;
    }

    internal static unsafe std.LongAllocator* GetLongAllocatorFromPair(std.LongVectorPair* self)
    {
        std.LongAllocator* result = (std.LongAllocator*)self;
        return result;
    }

    internal static unsafe std.LongAllocator* GetLongAllocatorRef(std.LongVector* self)
    {
        std.LongAllocator* result = GetLongAllocatorFromPairRef((std.LongVectorPair*)self);
        return result;
    }

    /// <summary>
    /// The largest long count whose byte size still fits a uint.
    /// </summary>
    internal static unsafe uint MaxLongAllocatorSize(std.LongAllocator* allocator)
    {
        uint result = 536870911u;
        return result;
    }

    internal static unsafe void DeallocateLongs(std.LongAllocator* self, long* _Ptr, uint _Count)
    {
        // The byte count must equal the one allocated, so that a large block's alignment is undone
        // correctly.
        DeallocateRaw((void*)_Ptr, _Count * 8u);
    }

    internal static unsafe std.WideCharAllocator* GetWideAllocatorFromPair(std.WideStringPair* self)
    {
        std.WideCharAllocator* result = (std.WideCharAllocator*)self;
        return result;
    }

    internal static unsafe std.WideCharAllocator* GetWideAllocatorFromPairRef(std.WideStringPair* self)
    {
        std.WideCharAllocator* result = (std.WideCharAllocator*)self;
        return result;
    }

    internal static unsafe void SwapWideStringProxy(std.WideString* self, std.WideString* _Right)
    {
        SwapProxy((std._Container_base0*)self, (std._Container_base0*)_Right);
    }

    internal static unsafe void DeallocateWideString(std.WideCharAllocator* _Al, ushort* _Old_ptr, uint _Capacity)
    {
        DeallocateWideChars(_Al, _Old_ptr, _Capacity + 1u);
    }

    internal static unsafe void DestroyWideBufferPtr(std.WideStringVal._Bxty* self)
    {
        DestroyWidePointer((ushort**)self);
    }

    internal static unsafe void CheckWideStringInvariants(std.WideStringVal* self)
    {
    }

    /// <summary>
    /// A wide string counts as large once its capacity exceeds 7. Up to 7 wide chars plus the
    /// terminator fit in 16 inline bytes.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsLargeWideString(std.WideStringVal* self)
    {
        int flag;
        if ((uint)(*(int*)((nint)self + 20)) > 7u)
        {
            flag = 1;
        }
        else
        {
            flag = 0;
        }
        bool result = flag != 0;
        return result;
    }

    internal static unsafe void AssignWideChar(ushort* _Left, ushort* _Right)
    {
        *_Left = *_Right;
    }

    internal static unsafe ushort* AssignWideChar(ushort* _First, uint _Count, ushort _Ch)
    {
        ushort* result = wmemset(_First, _Ch, _Count);
        return result;
    }

    internal static unsafe ushort* MoveWideChars(ushort* _First1, ushort* _First2, uint _Count)
    {
        memmove((void*)_First1, (void*)_First2, _Count * 2u);
        ushort* result = _First1;
        return result;
    }

    internal static unsafe ushort* CopyWideChars(ushort* _First1, ushort* _First2, uint _Count)
    {
        memcpy((void*)_First1, (void*)_First2, _Count * 2u);
        ushort* result = _First1;
        return result;
    }

    internal static unsafe std.CharAllocator* GetByteAllocatorFromPair(std.ByteVectorPair* self)
    {
        std.CharAllocator* result = (std.CharAllocator*)self;
        return result;
    }

    internal static unsafe std.LongAllocator* GetLongAllocatorFromPairRef(std.LongVectorPair* self)
    {
        std.LongAllocator* result = (std.LongAllocator*)self;
        return result;
    }

    internal static unsafe void DeallocateWideChars(std.WideCharAllocator* self, ushort* _Ptr, uint _Count)
    {
        DeallocateRaw((void*)_Ptr, _Count * 2u);
    }

    internal static unsafe void DestroyWireType(ipc.WireType* self)
    {
        DestroyMultiType((ipc.MultiType*)self);
    }

    internal static unsafe void DestroyEncoder(ipc.Encoder* self)
    {
        // Frees the slot buffer; the encoder holds nothing else.
        DestroyLongVector((std.LongVector*)self);
    }

    /// <summary>
    /// An argument of type id with the value 0 and both strings empty.
    /// </summary>
    internal static unsafe void ConstructMultiType(ipc.MultiType* self, int id)
    {
        *(int*)self = 0;
        ConstructStringPairDefault((std.NarrowStringPair*)((nint)self + 4), default(std._Zero_then_variadic_args_t));
        ConstructWidePairDefault((std.WideStringPair*)((nint)self + 28), default(std._Zero_then_variadic_args_t));
        SetMultiTypeId(self, id);
    }

    internal static unsafe void CopyMultiType(ipc.MultiType* self, ipc.MultiType* other)
    {
        // The copy starts as a fresh record with the other's type id; the value word and both
        // strings are then copied.
        ConstructMultiType(self, GetMultiTypeId(other));
        *(int*)self = *(int*)other;
        AssignNarrowString((std.NarrowString*)((nint)self + 4), (std.NarrowString*)((nint)other + 4));
        AssignWideString((std.WideString*)((nint)self + 28), (std.WideString*)((nint)other + 28));
    }

    internal static unsafe void DestroyMultiType(ipc.MultiType* self)
    {
        DestroyNarrowString((std.NarrowString*)((nint)self + 4));
        DestroyWideString((std.WideString*)((nint)self + 28));
    }

    internal static unsafe int GetInt(ipc.WireType* self)
    {
        // Plain arguments arrive in this word, filled by AddPlainArg.
        int result = *(int*)self;
        return result;
    }

    internal static unsafe void AddSlot(ipc.Encoder* self, ulong v)
    {
        // The push may reallocate, which invalidates any pointer GetEncodedBuffer returned
        // earlier.
        long value = (long)v;
        PushBackLong((std.LongVector*)self, &value);
    }

    /// <summary>
    /// Packs 8 chars per 8-byte slot, first char in the lowest byte. A 10-char string fills one
    /// full slot and one slot holding 2 chars and 6 zero bytes. The caller skips this for empty
    /// strings.
    /// </summary>
    internal static unsafe void AddNarrowChars(ipc.Encoder* self, std.NarrowString* s)
    {
        uint index = 0u;
        do
        {
            ulong word = 0ul;
            for (int offset = 0; offset != 8; offset++)
            {
                if (index == NarrowStringSize(s))
                {
                    break;
                }
                word = word | ShiftCharIntoPlace(self, *NarrowStringAt(s, index), offset);
                index = index + 1u;
            }
            AddSlot(self, word);
        }
        while (index != NarrowStringSize(s));
    }

    /// <summary>
    /// Packs 4 chars per slot, 16 bits per char, using the same loop shape as AddNarrowChars.
    /// </summary>
    internal static unsafe void AddWideChars(ipc.Encoder* self, std.WideString* s)
    {
        uint index = 0u;
        do
        {
            ulong word = 0ul;
            for (int offset = 0; offset != 4; offset++)
            {
                if (index == WideStringSize(s))
                {
                    break;
                }
                word = word | (ulong)*WideStringAt(s, index) << offset * 16;
                index = index + 1u;
            }
            AddSlot(self, word);
        }
        while (index != WideStringSize(s));
    }

    /// <summary>
    /// Each overload fixes the destination capacity in wide chars (2048, 2000 or 256). A longer
    /// source makes wcscpy_s fail rather than overrun.
    /// </summary>
    internal static unsafe int CopyWideString(WideCharArrays.Chars2048* _Destination, ushort* _Source)
    {
        int result = wcscpy_s((ushort*)_Destination, 2048u, _Source);
        return result;
    }

    internal static unsafe int CopyWideString(WideCharArrays.Chars2000* _Destination, ushort* _Source)
    {
        int result = wcscpy_s((ushort*)_Destination, 2000u, _Source);
        return result;
    }

    internal static unsafe int CopyWideString(WideCharArrays.Chars256* _Destination, ushort* _Source)
    {
        int result = wcscpy_s((ushort*)_Destination, 256u, _Source);
        return result;
    }

    internal static unsafe int* ForwardIntRef(int* _Arg)
    {
        int* result = _Arg;
        return result;
    }

    /// <summary>
    /// Longs need no destruction.
    /// </summary>
    internal static unsafe void DestroyLongRange(long* _First, long* _Last, std.LongAllocator* _Al)
    {
    }

    /// <summary>
    /// Shrinking only moves the end pointer. Growing within capacity value-initialises the new
    /// slots in place. Growing past capacity reallocates.
    /// </summary>
    internal static unsafe void ResizeLongVector(std.LongVector* self, uint _Newsize, std._Value_init_tag* _Val)
    {
        long** last;
        long* newLast;
        uint oldSize;
        long** first;
        std.LongVectorVal* data;
        long* oldLast;
        std.LongAllocator* allocator = GetLongAllocator(self);
        data = (std.LongVectorVal*)self;
        first = (long**)data;
        last = (long**)((nint)data + 4);
        oldSize = (uint)(*(int*)last - *(int*)first >> 3);
        if (_Newsize < oldSize)
        {
            newLast = (long*)(*(int*)first + (int)(_Newsize * 8u));
            OrphanLongRange(self, newLast, (long*)*(int*)last);
            DestroyLongRange(newLast, (long*)*(int*)last, allocator);
            *(int*)last = (int)newLast;
        }
        else if (_Newsize > oldSize)
        {
            uint capacity = (uint)(*(int*)((nint)data + 8) - *(int*)first >> 3);
            if (_Newsize > capacity)
            {
                ResizeLongVectorPastCapacity(self, _Newsize, _Val);
            }
            else
            {
                // The new slots are zeroed in place, so they read as 0 until written.
                oldLast = (long*)*(int*)last;
                *(int*)last = (int)ValueInitLongs(oldLast, _Newsize - oldSize, allocator);
                OrphanLongRange(self, oldLast, oldLast);
            }
        }
    }

    internal static unsafe void ResizeLongVector(std.LongVector* self, uint _Newsize)
    {
        std._Value_init_tag tag;
        ResizeLongVector(self, _Newsize, &tag);
    }

    /// <summary>
    /// Grows the capacity to exactly _Newcapacity, keeping the elements. A smaller request does
    /// nothing.
    /// </summary>
    internal static unsafe void ReserveLongVector(std.LongVector* self, uint _Newcapacity)
    {
        if (_Newcapacity > LongVectorCapacity(self))
        {
            if (_Newcapacity > MaxLongVectorSize(self))
            {
                throw new InvalidOperationException("vector too long");
            }
            uint size = LongVectorSize(self);
            long* newData = AllocateLongs(GetLongAllocator(self), _Newcapacity);
            // Copies exactly size elements; the spare capacity stays uninitialised.
            memcpy((void*)newData, (void*)*(int*)self, size * 8u);
            ChangeLongArray(self, newData, size, _Newcapacity);
        }
    }

    /// <summary>
    /// Resizes past the capacity: the new buffer holds the old elements followed by zeroes.
    /// </summary>
    internal static unsafe void ResizeLongVectorPastCapacity(std.LongVector* self, uint _Newsize, std._Value_init_tag* _Val)
    {
        if (_Newsize > MaxLongVectorSize(self))
        {
            throw new InvalidOperationException("vector too long");
        }
        uint oldSize = LongVectorSize(self);
        uint newCapacity = CalculateLongGrowth(self, _Newsize);
        long* newData = AllocateLongs(GetLongAllocator(self), newCapacity);
        // The new slots are zeroed before the old ones are copied in front of them.
        ValueInitLongs((long*)((nint)newData + (int)(oldSize * 8u)), _Newsize - oldSize, GetLongAllocator(self));
        memcpy((void*)newData, (void*)*(int*)self, oldSize * 8u);
        ChangeLongArray(self, newData, _Newsize, newCapacity);
    }

    /// <summary>
    /// Inserts value at _Whereptr into a grown buffer and returns where it now is.
    /// </summary>
    internal static unsafe long* InsertLongReallocating(std.LongVector* self, long* _Whereptr, long* value)
    {
        uint oldSize = LongVectorSize(self);
        if (oldSize == MaxLongVectorSize(self))
        {
            throw new InvalidOperationException("vector too long");
        }
        uint newCapacity = CalculateLongGrowth(self, oldSize + 1u);
        long* newData = AllocateLongs(GetLongAllocator(self), newCapacity);
        // The insert position as a byte offset, valid in both the old and the new buffer.
        uint whereBytes = (uint)((nint)_Whereptr - *(int*)self);
        long* added = (long*)((nint)newData + (int)whereBytes);
        ConstructLongAt(added, value);
        memcpy((void*)newData, (void*)*(int*)self, whereBytes);
        // The elements after the insert position move one slot up.
        memcpy((void*)((nint)added + 8), (void*)_Whereptr, oldSize * 8u - whereBytes);
        ChangeLongArray(self, newData, oldSize + 1u, newCapacity);
        return added;
    }

    internal static unsafe uint MaxLongVectorSize(std.LongVector* self)
    {
        uint result = LimitToDifferenceType(MaxLongAllocatorSize(GetLongAllocator(self)));
        return result;
    }

    internal static unsafe long* ZeroLongRange(long* _First, long* _Last)
    {
        memset((void*)_First, 0, (uint)((nint)_Last - (nint)_First));
        return _Last;
    }

    internal static unsafe void ConstructDefaultLong(std.LongAllocator* _Al, long* _Ptr)
    {
        *(long*)@new(8u, (void*)_Ptr) = 0L;
    }

    internal static unsafe long* ForwardLong(long* _Arg)
    {
        long* result = _Arg;
        return result;
    }

    /// <summary>
    /// Appends in place while end differs from capacity end. Otherwise it takes the reallocating
    /// path.
    /// </summary>
    internal static unsafe long* EmplaceBackLong(std.LongVector* self, long* value)
    {
        long* result;
        long** last;
        std.LongVectorVal* data = (std.LongVectorVal*)self;
        last = (long**)((nint)data + 4);
        // last differs from the end of capacity when there is room for one more element.
        if (*(int*)last != *(int*)((nint)data + 8))
        {
            result = EmplaceBackLongInPlace(self, ForwardLongArg(value));
        }
        else
        {
            result = InsertLongReallocating(self, (long*)*(int*)last, ForwardLongArg(value));
        }
        return result;
    }

    internal static unsafe std.LongVectorPair* ConstructLongVectorPair(std.LongVectorPair* self, std._Zero_then_variadic_args_t tag)
    {
        ConstructLongAllocator((std.LongAllocator*)self);
        // All three pointers start null: an empty vector with no buffer.
        ConstructLongVectorVal((std.LongVectorVal*)self);
        return self;
    }

    internal static unsafe std.WideString* AddressOfWideString(std.WideString* _Val)
    {
        std.WideString* result = _Val;
        return result;
    }

    internal static unsafe void CopyAssignWideAllocator(std.WideCharAllocator* _Left, std.WideCharAllocator* _Right)
    {
    }

    internal static unsafe std.WideString* AddressOfWideStringConst(std.WideString* _Val)
    {
        std.WideString* result = _Val;
        return result;
    }

    internal static unsafe void AssignWideAllocator(std.WideCharAllocator* _Left, std.WideCharAllocator* _Right)
    {
    }

    internal static unsafe std.WideCharAllocator* ForwardWideAllocator(std.WideCharAllocator* _Arg)
    {
        std.WideCharAllocator* result = _Arg;
        return result;
    }

    internal static unsafe std.WideStringPair* ConstructWidePair(std.WideStringPair* self, std._One_then_variadic_args_t __unnamed000, std.WideCharAllocator* _Val1)
    {
        ForwardWideAllocatorArg(_Val1);
        InitEmptyWideString((std.WideStringVal*)self);
        return self;
    }

    internal static unsafe std.WideStringPair* ConstructWidePairDefault(std.WideStringPair* self, std._Zero_then_variadic_args_t tag)
    {
        ConstructWideAllocator((std.WideCharAllocator*)self);
        InitEmptyWideString((std.WideStringVal*)self);
        return self;
    }

    internal static uint ConvertSize(uint _Len)
    {
        uint result = _Len;
        return result;
    }

    internal static unsafe std.NarrowString* AddressOfNarrowString(std.NarrowString* _Val)
    {
        std.NarrowString* result = _Val;
        return result;
    }

    internal static unsafe void CopyAssignCharAllocator(std.CharAllocator* _Left, std.CharAllocator* _Right)
    {
    }

    internal static unsafe std.NarrowString* AddressOfNarrowStringConst(std.NarrowString* _Val)
    {
        std.NarrowString* result = _Val;
        return result;
    }

    internal static unsafe void AssignCharAllocator(std.CharAllocator* _Left, std.CharAllocator* _Right)
    {
    }

    internal static unsafe void MoveAssignCharAllocator(std.CharAllocator* _Left, std.CharAllocator* _Right)
    {
        ForwardCharAllocator(_Right);
    }

    internal static unsafe std.NarrowStringPair* ConstructStringPairDefault(std.NarrowStringPair* self, std._Zero_then_variadic_args_t tag)
    {
        ConstructCharAllocator((std.CharAllocator*)self);
        InitEmptyString((std.NarrowStringVal*)self);
        return self;
    }

    internal static unsafe std.HandlerMapValue* AddressOfMapValue(std.HandlerMapValue* _Val)
    {
        std.HandlerMapValue* result = _Val;
        return result;
    }

    internal static unsafe std.HandlerTreeVal* AddressOfMapHead(std.HandlerTreeVal* _Val)
    {
        std.HandlerTreeVal* result = _Val;
        return result;
    }

    internal static unsafe std.HandlerTreeComparePair* ConstructComparePair(std.HandlerTreeComparePair* self, std._One_then_variadic_args_t __unnamed000, std.IntLess* _Val1, std._Zero_then_variadic_args_t* tag)
    {
        ForwardCompare(_Val1);
        ConstructNodeAllocatorPair((std.HandlerTreePair*)self, *ForwardEmptyTag(tag));
        return self;
    }

    internal static unsafe void DestroyCharRange(sbyte* _First, sbyte* _Last, std.CharAllocator* _Al)
    {
    }

    internal static unsafe std.WideStringVal* AddressOfWideVal(std.WideStringVal* _Val)
    {
        std.WideStringVal* result = _Val;
        return result;
    }

    internal static unsafe void ConstructWidePointer(ushort** _Obj, ushort** value)
    {
        *(int*)@new(4u, (void*)AddressOfWidePointer(_Obj)) = *(int*)ForwardWidePointerArg(value);
    }

    internal static unsafe ushort* UnfancyWidePointer(ushort* _Ptr)
    {
        ushort* result = _Ptr;
        return result;
    }

    internal static unsafe void ConstructWidePointerMove(ushort** _Obj, ushort** value)
    {
        *(int*)@new(4u, (void*)AddressOfWidePointer(_Obj)) = *(int*)MoveWidePointer(value);
    }

    internal static unsafe void DestroyWidePointer(ushort** _Obj)
    {
    }

    internal static unsafe std.HandlerTreeVal* GetMapHeadRef(std.HandlerTree* self)
    {
        std.HandlerTreeVal* result = AddressOfMapHeadRef((std.HandlerTreeVal*)self);
        return result;
    }

    internal static unsafe void CheckMapGrowth(std.HandlerTree* self)
    {
        // The map's element count is the word after its head pointer; InsertHandler raises it by
        // one per node.
        if ((int)MaxMapSize(self) == *(int*)((nint)GetMapHead(self) + 4))
        {
            ThrowMapTooLong();
        }
    }

    internal static unsafe std.HandlerTreeNode* AllocateTreeNodes(std.HandlerNodeAllocator* self, uint _Count)
    {
        // 24 bytes per node, so a single node stays below 4096 bytes and takes the plain heap
        // path.
        std.HandlerTreeNode* result = (std.HandlerTreeNode*)AllocateRaw(GetNodeByteSize(_Count));
        return result;
    }

    internal static unsafe std.LongVectorVal* ConstructLongVectorVal(std.LongVectorVal* self)
    {
        *(int*)self = 0;
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        return self;
    }

    internal static unsafe void OrphanLongRange(std.LongVector* self, long* first, long* last)
    {
    }

    /// <summary>
    /// Frees the old buffer if there was one, then adopts the new buffer with the given size and
    /// capacity, both counted in 8-byte elements.
    /// </summary>
    internal static unsafe void ChangeLongArray(std.LongVector* self, long* _Newvec, uint _Newsize, uint _Newcapacity)
    {
        long** first;
        std.LongVectorVal* data;
        long** end, last;
        std.LongAllocator* allocator = GetLongAllocator(self);
        data = (std.LongVectorVal*)self;
        first = (long**)data;
        last = (long**)((nint)data + 4);
        end = (long**)((nint)data + 8);
        OrphanAllIterators((std._Container_base0*)data);
        if (*(int*)first != 0)
        {
            DestroyLongRange((long*)*(int*)first, (long*)*(int*)last, allocator);
            DeallocateLongs(allocator, (long*)*(int*)first, (uint)(*(int*)end - *(int*)first >> 3));
        }
        *(int*)first = (int)_Newvec;
        *(int*)last = (int)((nint)_Newvec + (int)_Newsize * 8);
        *(int*)end = (int)((nint)_Newvec + (int)_Newcapacity * 8);
    }

    internal static unsafe std.LongAllocator* ConstructLongAllocator(std.LongAllocator* self)
    {
        return self;
    }

    internal static unsafe uint CalculateWideGrowth(std.WideString* self, uint _Requested)
    {
        uint result = CalculateWideGrowth(_Requested, (uint)(*(int*)((nint)self + 20)), MaxWideStringSize(self));
        return result;
    }

    internal static unsafe uint FindInWideString(std.WideString* self, ushort* _Ptr, uint _Off)
    {
        // The string's own size bounds the search, not a terminator.
        uint result = FindWideSubstring(GetWidePointer((std.WideStringVal*)self), (uint)(*(int*)((nint)self + 16)), _Off, _Ptr, WideLength(_Ptr));
        return result;
    }

    internal static unsafe std.WideString* AppendWideString(std.WideString* self, std.WideString* _Right)
    {
        std.WideString* result = AppendWideString(self, GetWidePointer((std.WideStringVal*)_Right), (uint)(*(int*)((nint)_Right + 16)));
        return result;
    }

    internal static unsafe std.WideCharAllocator* ConstructWideAllocator(std.WideCharAllocator* self)
    {
        return self;
    }

    internal static unsafe uint CalculateNarrowGrowth(std.NarrowString* self, uint _Requested)
    {
        uint result = CalculateNarrowGrowth(_Requested, (uint)(*(int*)((nint)self + 20)), MaxNarrowStringSize(self));
        return result;
    }

    internal static unsafe sbyte* NarrowStringAt(std.NarrowString* self, uint _Off)
    {
        sbyte* result = (sbyte*)((nint)GetStringPointer((std.NarrowStringVal*)self) + (int)_Off);
        return result;
    }

    internal static unsafe std.CharAllocator* ConstructCharAllocator(std.CharAllocator* self)
    {
        return self;
    }

    internal static unsafe sbyte* AssignChar(sbyte* _First, uint _Count, sbyte _Ch)
    {
        sbyte* result = (sbyte*)memset((void*)_First, _Ch, _Count);
        return result;
    }

    internal static unsafe void DestroyNodeHolder(std.HandlerNodeHolder* self)
    {
        FreeNodeHolder((std.HandlerNodeHolderBase*)self);
    }

    /// <summary>
    /// Releases the node only when one was allocated. A holder with a null node at offset 4 frees
    /// nothing.
    /// </summary>
    internal static unsafe void FreeNodeHolder(std.HandlerNodeHolderBase* self)
    {
        if (*(int*)((nint)self + 4) != 0)
        {
            DeallocateNodes((std.HandlerNodeAllocator*)*(int*)self, (std.HandlerTreeNode*)*(int*)((nint)self + 4), 1u);
        }
    }

    internal static unsafe uint MaxWideAllocatorSize(std.WideCharAllocator* allocator)
    {
        uint result = 2147483647u;
        return result;
    }

    internal static unsafe std.HandlerNodeAllocator* GetNodeAllocatorRef(std.HandlerTree* self)
    {
        std.HandlerNodeAllocator* result = GetNodeAllocatorFromPairRef((std.HandlerTreePair*)self);
        return result;
    }

    internal static unsafe uint MaxNodeAllocatorSize(std.HandlerNodeAllocator* allocator)
    {
        // 178956970 * 24 is the largest node total that fits a uint.
        uint result = 178956970u;
        return result;
    }

    /// <summary>
    /// Tree nodes are 24 bytes each, so the release size must be count times 24.
    /// </summary>
    internal static unsafe void DeallocateNodes(std.HandlerNodeAllocator* self, std.HandlerTreeNode* _Ptr, uint _Count)
    {
        DeallocateRaw((void*)_Ptr, _Count * 24u);
    }

    internal static unsafe void CheckWideOffset(std.WideStringVal* self, uint _Off)
    {
        // An offset equal to the size is allowed: the position just after the last char.
        if ((uint)(*(int*)((nint)self + 16)) < _Off)
        {
            ThrowInvalidStringPosition();
        }
    }

    internal static unsafe std.HandlerNodeAllocator* GetNodeAllocatorFromPairRef(std.HandlerTreePair* self)
    {
        std.HandlerNodeAllocator* result = (std.HandlerNodeAllocator*)self;
        return result;
    }

    internal static unsafe std.HandlerTreePair* ConstructNodeAllocatorPair(std.HandlerTreePair* self, std._Zero_then_variadic_args_t tag)
    {
        ConstructNodeAllocator((std.HandlerNodeAllocator*)self);
        ConstructMapHead((std.HandlerTreeVal*)self);
        return self;
    }

    /// <summary>
    /// Thread entry. p must point at a Context whose first field is the owning server.
    /// </summary>
    internal static unsafe uint ServerThreadProc(void* p)
    {
        SandboxPIServer.Context* context = (SandboxPIServer.Context*)p;
        // The server pointer comes from the context's first word.
        uint result = RunServer((SandboxPIServer*)*(int*)context, context);
        return result;
    }

    /// <summary>
    /// The service thread: opens the transport on the plug-in's pipe, maps each service to its
    /// message id, reports its start through the server's first event, then decodes the messages
    /// and hands each to its service until the pipe closes or a message cannot be decoded. Its end
    /// is reported through the second event.
    /// </summary>
    internal static unsafe uint RunServer(SandboxPIServer* self, SandboxPIServer.Context* context)
    {
        ipc.Channel channel;
        MsgDispatch dispatch;
        ipc.Decoder decoder;
        ipc.Decoder.Result decoded;
        uint size;
        // Room for 21 argument pointers: OnMessageStart refuses more than 20 arguments and AddArg
        // stops at 21, so the copy loop below stays inside.
        int* args = stackalloc int[21];
        // 20 bytes: the pipe object at 0 and the receive byte vector at 8.
        PipeTransportWithMessagePump* transport = (PipeTransportWithMessagePump*)@new(20u);
        ConstructPipeWin((PipeWinWithMessagePump*)transport);
        ConstructByteVectorPair((std.ByteVectorPair*)((nint)transport + 8), default(std._Zero_then_variadic_args_t));
        // The pipe handle is the context's second word.
        if (!OpenPipeWin((PipeWinWithMessagePump*)transport, (void*)*(int*)((nint)context + 4), true, null))
        {
            // On failure the transport is freed and the end event is signalled, so the main
            // thread's wait returns index 1 and StartSandboxPIServer returns 1.
            DeletePipeTransport(transport, 1u);
            SignalPisdkInit(self, (void*)*(int*)((nint)self + 8));
            return 1u;
        }
        // Published only after the pipe has opened.
        g_ipc_transport = transport;
        // The channel gives every service the transport for its reply.
        ConstructChannel(&channel, transport);
        g_service_manager = ConstructServiceManager();
        // The dispatcher answers the ids no service claims, as a bad message.
        *(int*)(&dispatch) = (int)(delegate*<BadMessageRecv*, int, ipc.Channel*, ipc.WireType**, int, uint>)&OnBadMessage;
        // 1184 bytes: a 4-byte argument count, 21 records of 56 bytes (1176) and the message id at
        // offset 1180.
        ipc.Channel.RxHandler* rx = (ipc.Channel.RxHandler*)@new(1184u);
        ConstructArgList((ipc.ArgList*)rx);
        *(int*)((nint)rx + 1180) = -1;
        *(int*)(&decoder) = (int)rx;
        // Decoder layout: receiver at 0, byte buffer at 4, tag list at 16, then the stage and
        // counters from 28 that ResetDecoder sets.
        ConstructByteVectorPair((std.ByteVectorPair*)((nint)(&decoder) + 4), default(std._Zero_then_variadic_args_t));
        ConstructIntVectorPair((std.IntVectorPair*)((nint)(&decoder) + 16), default(std._Zero_then_variadic_args_t));
        ResetDecoder(&decoder);
        // The start event fires only when the transport, services and decoder are ready, so the
        // main thread's first wait ends with index 0.
        SignalPisdkInit(self, (void*)*(int*)((nint)self + 4));
        while (true)
        {
            // Blocks until data arrives or the pipe ends.
            sbyte* data = GetReceiveBuffer(transport, &size);
            if (data == null)
            {
                break;
            }
            // New bytes join whatever is left from the previous read, so a message split across
            // reads is completed.
            AppendDecoderBytes(&decoder, data, size);
            // Several whole messages from one read are handled in turn before the next read.
            while ((decoded = RunDecoder(&decoder)) == ipc.Decoder.Result.Done)
            {
                int id = GetRxMessageId(rx);
                uint count = GetArgCount(rx);
                for (uint index = 0u; index != count; index++)
                {
                    // Each argument record's address in the receiver goes into the pointer array
                    // that the services index.
                    args[index] = (int)GetArg(rx, index);
                }
                // An id with no service gets the dispatcher, whose first word is OnBadMessage.
                ServiceHandler* handler = FindMessageHandler(&dispatch, id);
                ((delegate*<ServiceHandler*, int, ipc.Channel*, ipc.WireType**, int, uint>)*(int*)handler)(handler, id, &channel, (ipc.WireType**)args, (int)count);
                // The arguments are destroyed once the service returns, so a service must copy
                // anything it keeps.
                ResetRxHandler(rx);
                // The bytes of a following message move to the front for the next round.
                std.ByteVector* buffer = (std.ByteVector*)((nint)(&decoder) + 4);
                // The decoder's read offset: how many bytes this message used.
                uint read = (uint)(*(int*)((nint)(&decoder) + 40));
                // Leftover bytes belong to the next message: with 100 buffered and 64 read, 36
                // move to the front and the size becomes 36.
                uint left = ByteVectorSize(buffer) - read;
                MoveChars(ByteVectorAt(buffer, 0u), ByteVectorAt(buffer, read), left);
                *(int*)((nint)buffer + 4) = *(int*)buffer + (int)left;
                // Stage and read offset restart at 0 for the next message.
                ResetDecoder(&decoder);
            }
            // NeedMoreData goes back to reading; an error ends the service thread.
            if (decoded == ipc.Decoder.Result.Error)
            {
                break;
            }
        }
        // Teardown: decoder parts, receiver, service block and map, then the manager and transport
        // through CleanupServer, and last the end event.
        DestroyIntVector((std.IntVector*)((nint)(&decoder) + 16));
        DestroyByteVector((std.ByteVector*)((nint)(&decoder) + 4));
        DestroyRxHandler(rx);
        delete((void*)rx, 1184u);
        // The 28 services sit in one block, which starts with Init's.
        delete((void*)FindRegisteredService(5), 224u);
        // Freed here because CleanupServer frees only the manager's own 4 bytes.
        std.HandlerMap* handlers = (std.HandlerMap*)*(int*)g_service_manager;
        DestroyHandlerMap(handlers);
        delete((void*)handlers, 8u);
        CleanupServer();
        // Signals the end event, which ends the main thread's wait with index 1.
        SetEvent((void*)*(int*)((nint)self + 8));
        return 0u;
    }

    /// <summary>
    /// The service manager holds the map from message id to service. Service n (in the order of
    /// the HandleMessage overloads, Init first) answers id 5 + 2n, the ids after the SDK's own,
    /// and replies with the next id. Each service keeps its HandleMessage at offset 0.
    /// </summary>
    internal static unsafe SandboxPIServiceManager* ConstructServiceManager()
    {
        // The manager is one word, the map pointer.
        SandboxPIServiceManager* manager = (SandboxPIServiceManager*)@new(4u);
        // The map is two words: the head node pointer and the element count.
        std.HandlerMap* handlers = (std.HandlerMap*)@new(8u);
        // 28 services of 8 bytes each.
        sbyte* services = (sbyte*)@new(224u);
        // Handler addresses in service order; entry n becomes service n.
        int* handleMessage = stackalloc int[28];
        // The head node of an empty map points at itself and is marked black and nil.
        std.HandlerTreeNode* head = AllocateTreeNodes(GetNodeAllocator((std.HandlerTree*)handlers), 1u);
        *(int*)head = (int)head;
        *(int*)((nint)head + 4) = (int)head;
        *(int*)((nint)head + 8) = (int)head;
        *(sbyte*)((nint)head + 12) = 1;
        *(sbyte*)((nint)head + 13) = 1;
        *(int*)handlers = (int)head;
        *(int*)((nint)handlers + 4) = 0;
        *(int*)manager = (int)handlers;
        handleMessage[0] = (int)(delegate*<BriroVanPMBrokerInitSvc*, int, ipc.Channel*, ipc.WireType**, int, uint>)&HandleMessage;
        handleMessage[1] = (int)(delegate*<BriroVanPMBrokerShutdownSvc*, int, ipc.Channel*, ipc.WireType**, int, uint>)&HandleMessage;
        handleMessage[2] = (int)(delegate*<BriroVanPMBrokerGetBtnTextSvc*, int, ipc.Channel*, ipc.WireType**, int, uint>)&HandleMessage;
        handleMessage[3] = (int)(delegate*<BriroVanPMBrokerGetBtnStatus2Svc*, int, ipc.Channel*, ipc.WireType**, int, uint>)&HandleMessage;
        handleMessage[4] = (int)(delegate*<BriroVanPMBrokerGetBtnStatus3Svc*, int, ipc.Channel*, ipc.WireType**, int, uint>)&HandleMessage;
        handleMessage[5] = (int)(delegate*<BriroVanPMBrokerGetHyperlinksForWPSvc*, int, ipc.Channel*, ipc.WireType**, int, uint>)&HandleMessage;
        handleMessage[6] = (int)(delegate*<BriroVanPMBrokerGetHyperlinkDataSvc*, int, ipc.Channel*, ipc.WireType**, int, uint>)&HandleMessage;
        handleMessage[7] = (int)(delegate*<BriroVanPMBrokerNavigateToLinkInBrowserSvc*, int, ipc.Channel*, ipc.WireType**, int, uint>)&HandleMessage;
        handleMessage[8] = (int)(delegate*<BriroVanPMBrokerGetWorkpaperIdSvc*, int, ipc.Channel*, ipc.WireType**, int, uint>)&HandleMessage;
        handleMessage[9] = (int)(delegate*<BriroVanPMBrokerGetGroupIdSvc*, int, ipc.Channel*, ipc.WireType**, int, uint>)&HandleMessage;
        handleMessage[10] = (int)(delegate*<BriroVanPMBrokerGetIHaveDocCheckedOutSvc*, int, ipc.Channel*, ipc.WireType**, int, uint>)&HandleMessage;
        handleMessage[11] = (int)(delegate*<BriroVanPMBrokerCheckOutDocumentSvc*, int, ipc.Channel*, ipc.WireType**, int, uint>)&HandleMessage;
        handleMessage[12] = (int)(delegate*<BriroVanPMBrokerCheckInDocumentSvc*, int, ipc.Channel*, ipc.WireType**, int, uint>)&HandleMessage;
        handleMessage[13] = (int)(delegate*<BriroVanPMBrokerStartTrackSavedFlagTimerSvc*, int, ipc.Channel*, ipc.WireType**, int, uint>)&HandleMessage;
        handleMessage[14] = (int)(delegate*<BriroVanPMBrokerStopTrackSavedFlagTimerSvc*, int, ipc.Channel*, ipc.WireType**, int, uint>)&HandleMessage;
        handleMessage[15] = (int)(delegate*<BriroVanPMBrokerStartHeartbeatTimerSvc*, int, ipc.Channel*, ipc.WireType**, int, uint>)&HandleMessage;
        handleMessage[16] = (int)(delegate*<BriroVanPMBrokerStopHeartbeatTimerSvc*, int, ipc.Channel*, ipc.WireType**, int, uint>)&HandleMessage;
        handleMessage[17] = (int)(delegate*<BriroVanPMBrokerGetStringSizeSvc*, int, ipc.Channel*, ipc.WireType**, int, uint>)&HandleMessage;
        handleMessage[18] = (int)(delegate*<BriroVanPMBrokerGetLabelSvc*, int, ipc.Channel*, ipc.WireType**, int, uint>)&HandleMessage;
        handleMessage[19] = (int)(delegate*<BriroVanPMBrokerSetLanguageSvc*, int, ipc.Channel*, ipc.WireType**, int, uint>)&HandleMessage;
        handleMessage[20] = (int)(delegate*<BriroVanPMBrokerShowVersionMessageSvc*, int, ipc.Channel*, ipc.WireType**, int, uint>)&HandleMessage;
        handleMessage[21] = (int)(delegate*<BriroVanPMBrokerAddIssueSvc*, int, ipc.Channel*, ipc.WireType**, int, uint>)&HandleMessage;
        handleMessage[22] = (int)(delegate*<BriroVanPMBrokerAddNoteSvc*, int, ipc.Channel*, ipc.WireType**, int, uint>)&HandleMessage;
        handleMessage[23] = (int)(delegate*<BriroVanPMBrokerPasteSvc*, int, ipc.Channel*, ipc.WireType**, int, uint>)&HandleMessage;
        handleMessage[24] = (int)(delegate*<BriroVanPMBrokerCopySvc*, int, ipc.Channel*, ipc.WireType**, int, uint>)&HandleMessage;
        handleMessage[25] = (int)(delegate*<BriroVanPMBrokerDeleteLinkSvc*, int, ipc.Channel*, ipc.WireType**, int, uint>)&HandleMessage;
        handleMessage[26] = (int)(delegate*<BriroVanPMBrokerPleaseWaitSvc*, int, ipc.Channel*, ipc.WireType**, int, uint>)&HandleMessage;
        handleMessage[27] = (int)(delegate*<BriroVanPMBrokerStopCLRSvc*, int, ipc.Channel*, ipc.WireType**, int, uint>)&HandleMessage;
        // Service n is at services + 8n and answers id 5 + 2n: entry 1 is Shutdown at +8 with id
        // 7, entry 27 is StopCLR at +216 with id 59.
        for (int index = 0; index != 28; index++)
        {
            ServiceHandler* service = (ServiceHandler*)((nint)services + index * 8);
            *(int*)service = handleMessage[index];
            // Keys go in ascending order, so each new node becomes the right child of the previous
            // one and the unbalanced tree forms a chain of 28 nodes.
            InsertHandler((std.HandlerTree*)handlers, 5 + index * 2, service);
        }
        return manager;
    }

    /// <summary>
    /// Links a new node under the last node the key search passes. The tree is not rebalanced,
    /// which lookups do not need.
    /// </summary>
    internal static unsafe void InsertHandler(std.HandlerTree* self, int key, ServiceHandler* handler)
    {
        std.HandlerTreeNode* head = (std.HandlerTreeNode*)*(int*)GetMapHead(self);
        std.HandlerTreeNode* parent = head;
        std.HandlerTreeNode* node = (std.HandlerTreeNode*)*(int*)((nint)head + 4);
        bool addLeft = true;
        // Descends to a nil link, remembering the parent and the side taken.
        while (*(sbyte*)((nint)node + 13) == 0)
        {
            parent = node;
            addLeft = LessInt(GetMapCompare(self), &key, GetKeyPointer((std.HandlerMapValue*)((nint)node + 16)));
            node = (std.HandlerTreeNode*)*(int*)((nint)node + (addLeft ? 0 : 8));
        }
        // Refuses the insert when the map is already full.
        CheckMapGrowth(self);
        // The new node's child links point at the head, the nil marker; colour and nil flag are
        // both 0.
        std.HandlerTreeNode* added = AllocateTreeNodes(GetNodeAllocator(self), 1u);
        *(int*)added = (int)head;
        *(int*)((nint)added + 4) = (int)parent;
        *(int*)((nint)added + 8) = (int)head;
        *(sbyte*)((nint)added + 12) = 0;
        *(sbyte*)((nint)added + 13) = 0;
        *(int*)((nint)added + 16) = key;
        *(int*)((nint)added + 20) = (int)handler;
        // The first node becomes the root and both the smallest and the largest entry: head's
        // left, parent and right links all point at it.
        if (parent == head)
        {
            *(int*)head = (int)added;
            *(int*)((nint)head + 4) = (int)added;
            *(int*)((nint)head + 8) = (int)added;
        }
        else if (addLeft)
        {
            *(int*)parent = (int)added;
            // Head's left link tracks the smallest node; a new left child of that node takes its
            // place.
            if (*(int*)head == (int)parent)
            {
                *(int*)head = (int)added;
            }
        }
        else
        {
            *(int*)((nint)parent + 8) = (int)added;
            // Head's right link tracks the largest node, so each ascending insert moves it.
            if (*(int*)((nint)head + 8) == (int)parent)
            {
                *(int*)((nint)head + 8) = (int)added;
            }
        }
        *(int*)((nint)GetMapHead(self) + 4) = *(int*)((nint)GetMapHead(self) + 4) + 1;
    }

    /// <summary>
    /// Appends received bytes to the decoder's buffer, growing it as a vector grows.
    /// </summary>
    internal static unsafe void AppendDecoderBytes(ipc.Decoder* self, sbyte* data, uint size)
    {
        std.ByteVector* buffer = (std.ByteVector*)((nint)self + 4);
        uint oldSize = ByteVectorSize(buffer);
        // Grows only when the free room is below size. With capacity 150, 100 used and 60
        // arriving, the new capacity is 225.
        if (ByteVectorCapacity(buffer) - oldSize < size)
        {
            uint newCapacity = CalculateByteGrowth(buffer, oldSize + size);
            sbyte* newData = AllocateChars(GetByteAllocator(buffer), newCapacity);
            // The old bytes are copied before ChangeByteArray frees the old buffer.
            CopyCharCount((sbyte*)*(int*)buffer, oldSize, newData);
            ChangeByteArray(buffer, newData, oldSize, newCapacity);
        }
        // The new bytes go after the old ones, then last moves past them.
        CopyChars(ByteVectorAt(buffer, oldSize), data, size);
        *(int*)((nint)buffer + 4) = *(int*)((nint)buffer + 4) + (int)size;
    }

    /// <summary>
    /// Used after a lower-bound search. A byte at 13 set to nonzero marks the head sentinel,
    /// meaning no element. Otherwise, the key not being less than the bound's key means the two are
    /// equal.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool KeyFoundAt(std.HandlerTree* self, std.HandlerTreeNode* _Bound, int* _Keyval)
    {
        int flag;
        if (*(sbyte*)((nint)_Bound + 13) == 0 && !LessInt(GetMapCompare(self), _Keyval, GetKeyPointer((std.HandlerMapValue*)((nint)_Bound + 16))))
        {
            flag = 1;
        }
        else
        {
            flag = 0;
        }
        bool result = flag != 0;
        return result;
    }

    internal static unsafe std.HandlerTreeInsertResult* ConstructInsertResult(std.HandlerTreeInsertResult* self, std.HandlerTreeNode** _Val1, bool* _Val2)
    {
        *(int*)self = *(int*)ForwardNodePointer(_Val1);
        *(byte*)((nint)self + 4) = *(byte*)ForwardBool(_Val2);
        return self;
    }

    internal static unsafe int* ForwardInt(int* _Arg)
    {
        int* result = _Arg;
        return result;
    }

    internal static unsafe std.KeyTuple* ConstructKeyTuple(std.KeyTuple* self, int* key)
    {
        ConstructIntTuple(self, ForwardInt(key));
        std.KeyTuple* result = self;
        return result;
    }

    internal static unsafe std.EmptyTuple* GetEmptyTuple(std.EmptyTuple* self)
    {
        std.EmptyTuple* result = self;
        return result;
    }

    internal static unsafe std.HandlerTreeInsertResult* ConstructInsertResultMove(std.HandlerTreeInsertResult* self, std.HandlerTreeNode** _Val1, bool* _Val2)
    {
        *(int*)self = *(int*)ForwardNodePointerRef(_Val1);
        *(byte*)((nint)self + 4) = *(byte*)ForwardBool(_Val2);
        return self;
    }

    internal static unsafe void FreeTreeNode(std.HandlerNodeAllocator* _Al, std.HandlerTreeNode* _Ptr)
    {
        // Node links need no destruction; only the memory is freed.
        DestroyNodePointer((std.HandlerTreeNode**)_Ptr);
        DestroyNodePointer((std.HandlerTreeNode**)((nint)_Ptr + 4));
        DestroyNodePointer((std.HandlerTreeNode**)((nint)_Ptr + 8));
        DeallocateNode(_Al, _Ptr, 1u);
    }

    internal static unsafe long* AllocateLongsAtLeast(std.LongAllocator* _Al, uint* _Count)
    {
        long* result = AllocateLongs(_Al, (uint)(*(int*)_Count));
        return result;
    }

    internal static unsafe long* GetLongIterator(long** _It)
    {
        long* result = (long*)*(int*)_It;
        return result;
    }

    internal static unsafe long* ValueInitLongs(long* _First, uint _Count, std.LongAllocator* _Al)
    {
        long* result;
        long* first = UnfancyLongPointer(_First);
        ZeroLongRange(first, (long*)((nint)first + (int)(_Count * 8u)));
        result = (long*)((nint)_First + (int)(_Count * 8u));
        return result;
    }

    internal static unsafe long* ForwardLongArg(long* _Arg)
    {
        long* result = _Arg;
        return result;
    }

    internal static unsafe long* EmplaceBackLongInPlace(std.LongVector* self, long* value)
    {
        long** last;
        long* result, oldLast;
        std.LongVectorVal* data = (std.LongVectorVal*)self;
        last = (long**)((nint)data + 4);
        ConstructLongAt((long*)*(int*)last, ForwardLongArg(value));
        OrphanLongRange(self, (long*)*(int*)last, (long*)*(int*)last);
        oldLast = (long*)*(int*)last;
        *(int*)last = *(int*)last + 8;
        result = oldLast;
        return result;
    }

    internal static unsafe std.WideCharAllocator* ForwardWideAllocatorArg(std.WideCharAllocator* _Arg)
    {
        std.WideCharAllocator* result = _Arg;
        return result;
    }

    /// <summary>
    /// As AllocateStringBuffer: the terminator is counted for the allocation and taken off again. A
    /// request for 7 allocates 8 wide chars, 16 bytes.
    /// </summary>
    internal static unsafe ushort* AllocateWideStringBuffer(std.WideCharAllocator* _Al, uint* _Capacity)
    {
        *(int*)_Capacity = *(int*)_Capacity + 1;
        ushort* buffer = null;
        buffer = AllocateWideCharsAtLeast(_Al, _Capacity);
        *(int*)_Capacity = *(int*)_Capacity - 1;
        ushort* result = buffer;
        return result;
    }

    internal static unsafe std.IntLess* ForwardCompare(std.IntLess* _Arg)
    {
        std.IntLess* result = _Arg;
        return result;
    }

    internal static unsafe std._Zero_then_variadic_args_t* ForwardEmptyTag(std._Zero_then_variadic_args_t* _Arg)
    {
        std._Zero_then_variadic_args_t* result = _Arg;
        return result;
    }

    internal static unsafe ushort** ForwardWidePointer(ushort** _Arg)
    {
        ushort** result = _Arg;
        return result;
    }

    internal static unsafe uint* ForwardSize(uint* _Arg)
    {
        uint* result = _Arg;
        return result;
    }

    internal static unsafe ushort** AddressOfWidePointer(ushort** _Val)
    {
        ushort** result = _Val;
        return result;
    }

    internal static unsafe ushort** ForwardWidePointerArg(ushort** _Arg)
    {
        ushort** result = _Arg;
        return result;
    }

    internal static unsafe sbyte** ForwardCharPointerArg(sbyte** _Arg)
    {
        sbyte** result = _Arg;
        return result;
    }

    internal static unsafe void ConstructNodePointer(std.HandlerTreeNode** _Obj, std.HandlerTreeNode** value)
    {
        *(int*)@new(4u, (void*)AddressOfNodePointer(_Obj)) = *(int*)ForwardNodePointer(value);
    }

    internal static unsafe ushort** MoveWidePointer(ushort** _Arg)
    {
        ushort** result = _Arg;
        return result;
    }

    internal static unsafe void DestroyNodePointer(std.HandlerTreeNode** _Obj)
    {
    }

    internal static unsafe void DestroyMapValue(std.HandlerNodeAllocator* __unnamed000, std.HandlerMapValue* _Ptr)
    {
    }

    internal static unsafe std.HandlerTreeNode* ExchangeNodePointer(std.HandlerTreeNode** _Val, void** _New_val)
    {
        std.HandlerTreeNode* result;
        std.HandlerTreeNode* oldValue = (std.HandlerTreeNode*)*(int*)_Val;
        *(int*)_Val = *(int*)_New_val;
        result = oldValue;
        return result;
    }

    internal static unsafe std.HandlerTreeVal* AddressOfMapHeadRef(std.HandlerTreeVal* _Val)
    {
        std.HandlerTreeVal* result = _Val;
        return result;
    }

    /// <summary>
    /// The limit 178956970 is the largest count whose 24-byte total fits in a uint. Larger counts
    /// are rejected before the multiply.
    /// </summary>
    internal static uint GetNodeByteSize(uint _Count)
    {
        uint result;
        if (_Count > 178956970u)
        {
            ThrowBadArrayNewLength();
        }
        result = _Count * 24u;
        return result;
    }

    /// <summary>
    /// Returns uint.MaxValue when the needle cannot fit at or after _Start_at. An empty needle
    /// matches at _Start_at. searchEnd is one past the last possible start. For example, with
    /// haystack 10 and needle 3, starts 0..7 are tried.
    /// </summary>
    internal static unsafe uint FindWideSubstring(ushort* _Haystack, uint _Hay_size, uint _Start_at, ushort* _Needle, uint _Needle_size)
    {
        ushort* match;
        uint result;
        // With haystack 10, needle 3 and start 8, the search fails at once because 8 is above 7.
        if (_Needle_size > _Hay_size || _Start_at > _Hay_size - _Needle_size)
        {
            result = uint.MaxValue;
        }
        else if (_Needle_size == 0u)
        {
            result = _Start_at;
        }
        else
        {
            // searchEnd is one past the last start position, so no match is begun that would run
            // off the end.
            ushort* searchEnd = (ushort*)((nint)_Haystack + (int)((_Hay_size - _Needle_size) * 2u) + 2);
            match = (ushort*)((nint)_Haystack + (int)(_Start_at * 2u));
            while (true)
            {
                // Scans for the needle's first char among the remaining start positions.
                match = FindWideChar(match, (uint)(int)((nint)searchEnd - (nint)match >> 1), _Needle);
                if (match == null)
                {
                    result = uint.MaxValue;
                    break;
                }
                if (CompareWideChars(match, _Needle, _Needle_size) == 0)
                {
                    result = (uint)(int)((nint)match - (nint)_Haystack >> 1);
                    break;
                }
                // After a first-char hit that fails the full compare, the search resumes one
                // character later.
                match = (ushort*)((nint)match + 2);
            }
        }
        return result;
    }

    internal static unsafe std.WideStringPair* ConstructWidePairMove(std.WideStringPair* self, std._One_then_variadic_args_t __unnamed000, std.WideCharAllocator* _Val1)
    {
        ForwardWideAllocatorMove(_Val1);
        InitEmptyWideString((std.WideStringVal*)self);
        return self;
    }

    internal static unsafe long* ReleaseLongBackout(std.LongBackout* self)
    {
        *(int*)self = *(int*)((nint)self + 4);
        long* result = (long*)*(int*)((nint)self + 4);
        return result;
    }

    internal static unsafe void DestroyLongBackout(std.LongBackout* self)
    {
        DestroyLongRange((long*)*(int*)self, (long*)*(int*)((nint)self + 4), (std.LongAllocator*)*(int*)((nint)self + 8));
    }

    internal static unsafe std.LongBackout* ConstructLongBackout(std.LongBackout* self, long* _Dest, std.LongAllocator* _Al_)
    {
        *(int*)self = (int)_Dest;
        *(int*)((nint)self + 4) = (int)_Dest;
        *(int*)((nint)self + 8) = (int)_Al_;
        return self;
    }

    /// <summary>
    /// An empty head: null head node pointer and count 0.
    /// </summary>
    internal static unsafe std.HandlerTreeVal* ConstructMapHead(std.HandlerTreeVal* self)
    {
        *(int*)self = 0;
        *(int*)((nint)self + 4) = 0;
        return self;
    }

    /// <summary>
    /// The map orders its keys with a plain signed comparison.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool LessInt(std.IntLess* self, int* _Left, int* _Right)
    {
        int flag;
        if (*_Left < *_Right)
        {
            flag = 1;
        }
        else
        {
            flag = 0;
        }
        bool result = flag != 0;
        return result;
    }

    internal static unsafe std.IntLess* GetMapCompare(std.HandlerTree* self)
    {
        std.IntLess* result = GetCompareFromPair((std.HandlerTreeComparePair*)self);
        return result;
    }

    internal static unsafe void DeallocateNode(std.HandlerNodeAllocator* _Al, std.HandlerTreeNode* _Ptr, uint _Count)
    {
        // 24 bytes per node, matching AllocateTreeNodes.
        DeallocateRaw((void*)_Ptr, _Count * 24u);
    }

    internal static unsafe std.HandlerNodeAllocator* ConstructNodeAllocator(std.HandlerNodeAllocator* self)
    {
        return self;
    }

    /// <summary>
    /// Grows capacity by half, but at least to the requested size and at most to the maximum. For
    /// example, capacity 10 gives 15, and a request for 20 gives 20. When adding half would pass
    /// the maximum, the maximum is returned.
    /// </summary>
    internal static unsafe uint CalculateLongGrowth(std.LongVector* self, uint _Newsize)
    {
        uint result;
        uint oldCapacity = LongVectorCapacity(self);
        uint geometric;
        uint maxSize = MaxLongVectorSize(self);
        if (oldCapacity > maxSize - oldCapacity / 2u)
        {
            result = maxSize;
        }
        else
        {
            geometric = oldCapacity + oldCapacity / 2u;
            if (geometric < _Newsize)
            {
                result = _Newsize;
            }
            else
            {
                result = geometric;
            }
        }
        return result;
    }

    internal static unsafe long* AllocateLongs(std.LongAllocator* self, uint _Count)
    {
        long* result = (long*)AllocateRaw(GetLongByteSize(_Count));
        return result;
    }

    internal static unsafe ushort* FindWideChar(ushort* _First, uint _Count, ushort* _Ch)
    {
        ushort* result = wmemchr(_First, *_Ch, _Count);
        return result;
    }

    internal static unsafe int CompareWideChars(ushort* _First1, ushort* _First2, uint _Count)
    {
        int result = wmemcmp(_First1, _First2, _Count);
        return result;
    }

    /// <summary>
    /// The node pointer is cleared first so a throwing allocation leaves the holder empty.
    /// </summary>
    internal static unsafe void AllocateNodeHolder(std.HandlerNodeHolderBase* self)
    {
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 4) = (int)AllocateTreeNodes((std.HandlerNodeAllocator*)*(int*)self, 1u);
    }

    internal static unsafe std.HandlerNodeHolderBase* ConstructNodeHolder(std.HandlerNodeHolderBase* self, std.HandlerNodeAllocator* _Al_)
    {
        *(int*)self = (int)_Al_;
        *(int*)((nint)self + 4) = 0;
        return self;
    }

    internal static unsafe std.IntLess* GetCompareFromPair(std.HandlerTreeComparePair* self)
    {
        std.IntLess* result = (std.IntLess*)self;
        return result;
    }

    internal static unsafe int* GetKeyPointer(std.HandlerMapValue* _Val)
    {
        // The key is the first word of the map value.
        int* result = (int*)_Val;
        return result;
    }

    internal static unsafe std.HandlerTreeNode** ForwardNodePointer(std.HandlerTreeNode** _Arg)
    {
        std.HandlerTreeNode** result = _Arg;
        return result;
    }

    internal static unsafe bool* ForwardBool(bool* _Arg)
    {
        bool* result = _Arg;
        return result;
    }

    internal static unsafe std.KeyTuple* ConstructIntTuple(std.KeyTuple* self, int* _This_arg)
    {
        std._Exact_args_t tag = default(std._Exact_args_t);
        ConstructIntTupleExact(self, tag, ForwardInt(_This_arg));
        return self;
    }

    internal static unsafe std.piecewise_construct_t* ForwardPiecewiseTag(std.piecewise_construct_t* _Arg)
    {
        std.piecewise_construct_t* result = _Arg;
        return result;
    }

    internal static unsafe std.KeyTuple* ForwardKeyTuple(std.KeyTuple* _Arg)
    {
        std.KeyTuple* result = _Arg;
        return result;
    }

    internal static unsafe std.EmptyTuple* ForwardEmptyTuple(std.EmptyTuple* _Arg)
    {
        std.EmptyTuple* result = _Arg;
        return result;
    }

    internal static unsafe void ConstructNodePointerCopy(std.HandlerTreeNode** _Obj, std.HandlerTreeNode** value)
    {
        *(int*)@new(4u, (void*)AddressOfNodePointer(_Obj)) = *(int*)ForwardNodePointerCopy(value);
    }

    internal static unsafe std.HandlerTreeNode** ForwardNodePointerRef(std.HandlerTreeNode** _Arg)
    {
        std.HandlerTreeNode** result = _Arg;
        return result;
    }

    internal static unsafe std.HandlerTreeNode* ExchangeNodePointerTyped(std.HandlerTreeNode** _Val, std.HandlerTreeNode** _New_val)
    {
        std.HandlerTreeNode* result;
        std.HandlerTreeNode* oldValue = (std.HandlerTreeNode*)*(int*)_Val;
        *(int*)_Val = *(int*)_New_val;
        result = oldValue;
        return result;
    }

    internal static unsafe void FreeMapNode(std.HandlerNodeAllocator* _Al, std.HandlerTreeNode* _Ptr)
    {
        DestroyMapValue(_Al, AddressOfMapValue((std.HandlerMapValue*)((nint)_Ptr + 16)));
        FreeTreeNode(_Al, _Ptr);
    }

    internal static unsafe long* UnfancyLongPointer(long* _Ptr)
    {
        long* result = _Ptr;
        return result;
    }

    internal static unsafe long* GetLongPointer(long** _Val)
    {
        long* result = (long*)*(int*)_Val;
        return result;
    }

    /// <summary>
    /// Constructs at the current end and moves it on by one long.
    /// </summary>
    internal static unsafe void EmplaceLongBackout(std.LongBackout* self, long* value)
    {
        ConstructLongWithAllocator((std.LongAllocator*)*(int*)((nint)self + 8), UnfancyLongPointer((long*)*(int*)((nint)self + 4)), ForwardLongArg(value));
        *(int*)((nint)self + 4) = *(int*)((nint)self + 4) + 8;
    }

    internal static unsafe void EmplaceDefaultLongBackout(std.LongBackout* self)
    {
        ConstructDefaultLong((std.LongAllocator*)*(int*)((nint)self + 8), UnfancyLongPointer((long*)*(int*)((nint)self + 4)));
        *(int*)((nint)self + 4) = *(int*)((nint)self + 4) + 8;
    }

    internal static unsafe void ConstructLongAt(long* _Obj, long* value)
    {
        *(long*)@new(8u, (void*)AddressOfLong(_Obj)) = *ForwardLongArg(value);
    }

    internal static unsafe void ConstructLongWithAllocator(std.LongAllocator* __unnamed000, long* _Ptr, long* value)
    {
        *(long*)@new(8u, (void*)_Ptr) = *ForwardLongArg(value);
    }

    internal static unsafe ushort* AllocateWideCharsAtLeast(std.WideCharAllocator* _Al, uint* _Count)
    {
        ushort* result = AllocateWideChars(_Al, (uint)(*(int*)_Count));
        return result;
    }

    internal static unsafe std.HandlerTreeNode** AddressOfNodePointer(std.HandlerTreeNode** _Val)
    {
        std.HandlerTreeNode** result = _Val;
        return result;
    }

    internal static unsafe std.WideCharAllocator* ForwardWideAllocatorMove(std.WideCharAllocator* _Arg)
    {
        std.WideCharAllocator* result = _Arg;
        return result;
    }

    /// <summary>
    /// Counts above 536870911 would overflow a uint when multiplied by 8, so they are rejected.
    /// </summary>
    internal static uint GetLongByteSize(uint _Count)
    {
        uint result;
        if (_Count > 536870911u)
        {
            ThrowBadArrayNewLength();
        }
        result = _Count * 8u;
        return result;
    }

    internal static unsafe ushort* AllocateWideChars(std.WideCharAllocator* self, uint _Count)
    {
        ushort* result = (ushort*)AllocateRaw(GetWideByteSize(_Count));
        return result;
    }

    internal static unsafe std.KeyTuple* ConstructIntTupleExact(std.KeyTuple* self, std._Exact_args_t __unnamed000, int* _This_arg)
    {
        std._Exact_args_t tag = default(std._Exact_args_t);
        ConstructEmptyTuple((std.EmptyTuple*)self, tag);
        ConstructTupleValue((std.KeyTupleVal*)self, ForwardInt(_This_arg));
        return self;
    }

    internal static unsafe std.HandlerTreeNode** ForwardNodePointerCopy(std.HandlerTreeNode** _Arg)
    {
        std.HandlerTreeNode** result = _Arg;
        return result;
    }

    internal static unsafe long* AddressOfLong(long* _Val)
    {
        long* result = _Val;
        return result;
    }

    internal static unsafe std.ByteVectorPair* ConstructByteVectorPair(std.ByteVectorPair* self, std._Zero_then_variadic_args_t tag)
    {
        ConstructCharAllocator((std.CharAllocator*)self);
        ConstructByteVectorVal((std.ByteVectorVal*)self);
        return self;
    }

    /// <summary>
    /// Counts above 1073741823 would overflow when multiplied by 4.
    /// </summary>
    internal static uint GetIntByteSize(uint _Count)
    {
        uint result;
        if (_Count > 1073741823u)
        {
            ThrowBadArrayNewLength();
        }
        result = _Count * 4u;
        return result;
    }

    /// <summary>
    /// Counts above 2147483647 would overflow when multiplied by 2.
    /// </summary>
    internal static uint GetWideByteSize(uint _Count)
    {
        uint result;
        if (_Count > 2147483647u)
        {
            ThrowBadArrayNewLength();
        }
        result = _Count * 2u;
        return result;
    }

    internal static unsafe void DestroyRxHandler(ipc.Channel.RxHandler* self)
    {
        // Destroys every stored argument record.
        DestroyArgList((ipc.ArgList*)self);
    }

    /// <summary>
    /// Decoder state: offset 28 is the stage (0 header, 1, 2 arguments, 3, 4 failed). 32 is the
    /// argument count, 36 the remaining slot budget, 40 the read offset in bytes, and 44 the last
    /// step result.
    /// </summary>
    internal static unsafe void ResetDecoder(ipc.Decoder* self)
    {
        *(int*)((nint)self + 28) = 0;
        *(int*)((nint)self + 32) = -1;
        *(int*)((nint)self + 36) = -1;
        *(int*)((nint)self + 40) = 0;
        *(int*)((nint)self + 44) = 0;
    }

    /// <summary>
    /// Also reports true when the buffer is empty, even if the last result was not NeedMoreData.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool NeedsMoreData(ipc.Decoder* self)
    {
        int flag;
        if (ByteVectorSize((std.ByteVector*)((nint)self + 4)) != 0u && *(int*)((nint)self + 44) != (int)ipc.Decoder.Result.NeedMoreData)
        {
            flag = 0;
        }
        else
        {
            flag = 1;
        }
        bool result = flag != 0;
        return result;
    }

    /// <summary>
    /// Stage 4 is the failed stage; DecodeStep answers Error there.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasDecoderFailed(ipc.Decoder* self)
    {
        int flag;
        if (*(int*)((nint)self + 28) == 4)
        {
            flag = 1;
        }
        else
        {
            flag = 0;
        }
        bool result = flag != 0;
        return result;
    }

    internal static unsafe void DestroyArgList(ipc.ArgList* self)
    {
        ClearArgList(self);
    }

    /// <summary>
    /// Clears the arguments and resets the message id at offset 1180 to -1 for the next message.
    /// </summary>
    internal static unsafe void ResetRxHandler(ipc.Channel.RxHandler* self)
    {
        ClearArgList((ipc.ArgList*)self);
        *(int*)((nint)self + 1180) = -1;
    }

    internal static unsafe uint GetArgCount(ipc.Channel.RxHandler* self)
    {
        uint result = GetArgListCount((ipc.ArgList*)self);
        return result;
    }

    internal static unsafe ipc.WireType* GetArg(ipc.Channel.RxHandler* self, uint ix)
    {
        ipc.WireType* result = GetArgListItem((ipc.ArgList*)self, ix);
        return result;
    }

    internal static unsafe int GetRxMessageId(ipc.Channel.RxHandler* self)
    {
        // Set by OnMessageStart from the header and reset to -1 between messages.
        int result = *(int*)((nint)self + 1180);
        return result;
    }

    internal static unsafe void DestroyIntVector(std.IntVector* self)
    {
        FreeIntVector(self);
    }

    internal static unsafe std.ByteVectorVal* ConstructByteVectorVal(std.ByteVectorVal* self)
    {
        *(int*)self = 0;
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        return self;
    }

    /// <summary>
    /// Keeps stepping while a stage reports Continue. It returns the first other result:
    /// NeedMoreData, Error or completion.
    /// </summary>
    internal static unsafe ipc.Decoder.Result RunDecoder(ipc.Decoder* self)
    {
        do
        {
            *(int*)((nint)self + 44) = (int)DecodeStep(self);
        }
        while ((int)ipc.Decoder.Result.Continue == *(int*)((nint)self + 44));
        ipc.Decoder.Result result = (ipc.Decoder.Result)(*(int*)((nint)self + 44));
        return result;
    }

    /// <summary>
    /// Arguments are built in place in the handler's own storage, so only their destructors run
    /// (flags 0) and no memory is freed.
    /// </summary>
    internal static unsafe void ClearArgList(ipc.ArgList* self)
    {
        for (uint index = 0u; (int)index != *(int*)self; index++)
        {
            // Flag 0 runs only the destructor, since the records live inside the receiver.
            DeleteWireType(ArgAt(self, index), 0u);
        }
        *(int*)self = 0;
    }

    internal static unsafe uint GetArgListCount(ipc.ArgList* self)
    {
        uint result = (uint)(*(int*)self);
        return result;
    }

    internal static unsafe ipc.WireType* GetArgListItem(ipc.ArgList* self, uint ix)
    {
        ipc.WireType* result = ArgAt(self, ix);
        return result;
    }

    internal static unsafe ipc.ArgList* ConstructArgList(ipc.ArgList* self)
    {
        *(int*)self = 0;
        return self;
    }

    internal static unsafe void FreeIntVector(std.IntVector* self)
    {
        int** first;
        std.IntVectorVal* data;
        int** end, last;
        std.IntAllocator* allocator = GetIntAllocator(self);
        data = (std.IntVectorVal*)self;
        first = (int**)data;
        last = (int**)((nint)data + 4);
        end = (int**)((nint)data + 8);
        OrphanAllIterators((std._Container_base0*)data);
        if (*(int*)first != 0)
        {
            DestroyIntRange((int*)*(int*)first, (int*)*(int*)last, allocator);
            DeallocateInts(allocator, (int*)*(int*)first, (uint)(*(int*)end - *(int*)first >> 2));
            *(int*)first = 0;
            *(int*)last = 0;
            *(int*)end = 0;
        }
    }

    internal static unsafe uint ByteVectorSize(std.ByteVector* self)
    {
        std.ByteVectorVal* data = (std.ByteVectorVal*)self;
        // The byte count is last minus first.
        uint result = (uint)(*(int*)((nint)data + 4) - *(int*)data);
        return result;
    }

    internal static unsafe std.ByteIterator* ByteVectorEnd(std.ByteVector* self, std.ByteIterator* where)
    {
        std.ByteVectorVal* data = (std.ByteVectorVal*)self;
        ConstructByteIterator(where, (sbyte*)*(int*)((nint)data + 4), (std._Container_base0*)AddressOfByteVectorVal(data));
        std.ByteIterator* result = where;
        return result;
    }

    internal static unsafe void* DeleteWireType(ipc.WireType* self, uint flags)
    {
        DestroyWireType(self);
        if ((flags & 1u) != 0u)
        {
            // Flag 1 also frees a separately allocated 56-byte record.
            delete((void*)self, 56u);
        }
        void* result = (void*)self;
        return result;
    }

    internal static unsafe std.ByteIterator* ConstructByteIterator(std.ByteIterator* self, sbyte* pointer, std._Container_base0* container)
    {
        ConstructByteIteratorBase((std.ByteIteratorBase*)self, pointer, container);
        return self;
    }

    internal static unsafe std.ByteIteratorBase* ConstructByteIteratorBase(std.ByteIteratorBase* self, sbyte* _Parg, std._Container_base0* _Pvector)
    {
        *(int*)self = (int)_Parg;
        AdoptIterator((std._Iterator_base0*)self, (void*)_Pvector);
        return self;
    }

    /// <summary>
    /// Stage numbers above 3, including the failed stage 4, end decoding with Error.
    /// </summary>
    internal static unsafe ipc.Decoder.Result DecodeStep(ipc.Decoder* self)
    {
        ipc.Decoder.Result result;
        switch (*(int*)((nint)self + 28))
        {
            case 0:
                result = DecodeHeader(self);
                break;
            case 1:
                result = DecodeTags(self);
                break;
            case 2:
                result = DecodeArguments(self);
                break;
            case 3:
                result = DecodeTrailer(self);
                break;
            default:
                result = ipc.Decoder.Result.Error;
                break;
        }
        return result;
    }

    /// <summary>
    /// Arguments are 56-byte records packed after the 4-byte count.
    /// </summary>
    internal static unsafe ipc.WireType* ArgAt(ipc.ArgList* self, uint ix)
    {
        // Index 2 is at offset 4 + 112 = 116.
        ipc.WireType* result = (ipc.WireType*)((nint)self + 4 + (int)(ix * 56u));
        return result;
    }

    internal static unsafe std.IntAllocator* GetIntAllocator(std.IntVector* self)
    {
        std.IntAllocator* result = GetIntAllocatorFromPair((std.IntVectorPair*)self);
        return result;
    }

    internal static unsafe void DeallocateInts(std.IntAllocator* self, int* _Ptr, uint _Count)
    {
        DeallocateRaw((void*)_Ptr, _Count * 4u);
    }

    /// <summary>
    /// Needs the whole remaining slot budget buffered before reading any tag.
    /// </summary>
    internal static unsafe ipc.Decoder.Result DecodeArguments(ipc.Decoder* self)
    {
        int tag;
        uint index;
        ipc.Decoder.Result result;
        // The budget at offset 36 counts the slots still to come, the trailer included; all of
        // them must be buffered before the first argument is read.
        if (!HasBytesForInts(self, *(int*)((nint)self + 36)))
        {
            result = ipc.Decoder.Result.NeedMoreData;
        }
        else
        {
            index = 0u;
            while (true)
            {
                // The tags were saved by DecodeTags in argument order.
                tag = *IntVectorAt((std.IntVector*)((nint)self + 16), index);
                // String tags have their marker bit stripped before the string reader runs.
                if ((tag & 0x40000000) != 0)
                {
                    // Clears bit 30 to leave the plain type id.
                    tag = tag & -1073741825;
                    AddNarrowStringArg(self, tag);
                }
                else if ((tag & int.MinValue) != 0)
                {
                    // Clears the sign bit to leave the plain type id.
                    tag = tag & int.MaxValue;
                    AddWideStringArg(self, tag);
                }
                else
                {
                    *(int*)((nint)self + 36) = *(int*)((nint)self + 36) - 1;
                    // Each plain value uses one 8-byte slot, so the remaining budget drops by one.
                    if (!AddPlainArg((ipc.Channel.RxHandler*)*(int*)self, ReadRawSlot(self), tag))
                    {
                        result = ipc.Decoder.Result.Error;
                        break;
                    }
                }
                index = index + 1u;
                // When every tag is consumed, the tag list is cleared and decoding moves to stage
                // 3.
                if (IntVectorSize((std.IntVector*)((nint)self + 16)) == index)
                {
                    // The tag list is emptied for the next message.
                    ClearIntVector((std.IntVector*)((nint)self + 16));
                    *(int*)((nint)self + 28) = 3;
                    if (HasBytesForInts(self, 1))
                    {
                        result = ipc.Decoder.Result.Continue;
                    }
                    else
                    {
                        result = ipc.Decoder.Result.NeedMoreData;
                    }
                    break;
                }
                // Between arguments at least one more slot must be buffered.
                if (!HasBytesForInts(self, 1))
                {
                    result = ipc.Decoder.Result.NeedMoreData;
                    break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// The header is four 8-byte slots: signature, message id, argument count and total slot count.
    /// The message id must not be negative, the argument count must be 1..100, and the total must
    /// be 5..8388608 slots.
    /// </summary>
    internal static unsafe ipc.Decoder.Result DecodeHeader(ipc.Decoder* self)
    {
        ipc.Decoder.Result result;
        // All four header slots must be buffered before any is read.
        if (!HasBytesForInts(self, 4))
        {
            result = ipc.Decoder.Result.NeedMoreData;
        }
        else
        {
            int messageId;
            // Each ReadInt consumes a whole 8-byte slot.
            int signature = ReadInt(self);
            if (1297044043 != signature)
            {
                result = ipc.Decoder.Result.Error;
            }
            else
            {
                messageId = ReadInt(self);
                if (messageId < 0)
                {
                    result = ipc.Decoder.Result.Error;
                }
                else
                {
                    *(int*)((nint)self + 32) = ReadInt(self);
                    if (*(int*)((nint)self + 32) < 1 || *(int*)((nint)self + 32) > 100)
                    {
                        result = ipc.Decoder.Result.Error;
                    }
                    else
                    {
                        *(int*)((nint)self + 36) = ReadInt(self);
                        // Budget example: one int argument gives a total of 8 slots; 4 go to the
                        // header, 2 to the tag and the mark, 1 to the value and 1 to the trailer,
                        // ending at 0.
                        if (*(int*)((nint)self + 36) < 5 || *(int*)((nint)self + 36) > 8388608)
                        {
                            result = ipc.Decoder.Result.Error;
                        }
                        else if (!OnMessageStart((ipc.Channel.RxHandler*)*(int*)self, messageId, *(int*)((nint)self + 32)))
                        {
                            result = ipc.Decoder.Result.Error;
                        }
                        else
                        {
                            *(int*)((nint)self + 36) = *(int*)((nint)self + 36) - 4;
                            *(int*)((nint)self + 28) = 1;
                            // Continue lets RunDecoder go straight on to the tags when a slot is
                            // already buffered.
                            if (HasBytesForInts(self, 1))
                            {
                                result = ipc.Decoder.Result.Continue;
                            }
                            else
                            {
                                result = ipc.Decoder.Result.NeedMoreData;
                            }
                        }
                    }
                }
            }
        }
        return result;
    }

    internal static unsafe std.IntAllocator* GetIntAllocatorFromPair(std.IntVectorPair* self)
    {
        std.IntAllocator* result = (std.IntAllocator*)self;
        return result;
    }

    /// <summary>
    /// Compares the unread bytes with ints times 8. For example, 40 buffered bytes with 16 read
    /// allow 3 slots.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasBytesForInts(ipc.Decoder* self, int ints)
    {
        int flag;
        if ((uint)((int)ByteVectorSize((std.ByteVector*)((nint)self + 4)) - *(int*)((nint)self + 40)) >= (uint)(ints * 8))
        {
            flag = 1;
        }
        else
        {
            flag = 0;
        }
        bool result = flag != 0;
        return result;
    }

    internal static unsafe void* ReadRawSlot(ipc.Decoder* self)
    {
        void* result;
        // Returns a pointer into the buffer, valid until the buffer grows or is compacted.
        void* slot = (void*)ByteVectorAt((std.ByteVector*)((nint)self + 4), (uint)(*(int*)((nint)self + 40)));
        *(int*)((nint)self + 40) = *(int*)((nint)self + 40) + 8;
        result = slot;
        return result;
    }

    /// <summary>
    /// Reads the low 4 bytes of an 8-byte slot and always advances a full slot.
    /// </summary>
    internal static unsafe int ReadInt(ipc.Decoder* self)
    {
        int result;
        int value = *(int*)ByteVectorAt((std.ByteVector*)((nint)self + 4), (uint)(*(int*)((nint)self + 40)));
        *(int*)((nint)self + 40) = *(int*)((nint)self + 40) + 8;
        result = value;
        return result;
    }

    /// <summary>
    /// The id is recorded even when the message is then refused for having more than 20 arguments.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool OnMessageStart(ipc.Channel.RxHandler* self, int id, int n_args)
    {
        *(int*)((nint)self + 1180) = id;
        bool result;
        if ((uint)n_args > 20u)
        {
            result = false;
        }
        else
        {
            result = true;
        }
        return result;
    }

    internal static unsafe int* IntVectorAt(std.IntVector* self, uint _Pos)
    {
        int* result;
        std.IntVectorVal* data = (std.IntVectorVal*)self;
        result = (int*)(*(int*)data + (int)(_Pos * 4u));
        return result;
    }

    internal static unsafe uint IntVectorSize(std.IntVector* self)
    {
        std.IntVectorVal* data = (std.IntVectorVal*)self;
        uint result = (uint)(*(int*)((nint)data + 4) - *(int*)data >> 2);
        return result;
    }

    internal static unsafe void ClearIntVector(std.IntVector* self)
    {
        int** last, first;
        std.IntVectorVal* data = (std.IntVectorVal*)self;
        first = (int**)data;
        last = (int**)((nint)data + 4);
        if (*(int*)first != *(int*)last)
        {
            OrphanAllIterators((std._Container_base0*)data);
            DestroyIntRange((int*)*(int*)first, (int*)*(int*)last, GetIntAllocator(self));
            *(int*)last = *(int*)first;
        }
    }

    internal static unsafe void PushBackInt(std.IntVector* self, int* _Val)
    {
        EmplaceBackInt(self, ForwardIntRef(_Val));
    }

    internal static unsafe std.ByteIterator* ByteVectorBegin(std.ByteVector* self, std.ByteIterator* where)
    {
        std.ByteVectorVal* data = (std.ByteVectorVal*)self;
        ConstructByteIterator(where, (sbyte*)*(int*)data, (std._Container_base0*)AddressOfByteVectorVal(data));
        std.ByteIterator* result = where;
        return result;
    }

    internal static unsafe std.ByteIterator* AdvanceByteIterator(std.ByteIterator* self, int _Off)
    {
        AdvanceByteIteratorBase((std.ByteIteratorBase*)self, _Off);
        std.ByteIterator* result = self;
        return result;
    }

    /// <summary>
    /// Rounds a byte count up to whole 8-byte slots. For example, 9 bytes give 2 slots and 0 bytes
    /// give 0.
    /// </summary>
    internal static unsafe int SlotsForBytes(ipc.Decoder* self, int sz)
    {
        int result = (int)((uint)(sz + 7) / 8u);
        return result;
    }

    /// <summary>
    /// Stage 1: one type tag per argument, then the "MORK" start-of-data mark.
    /// </summary>
    internal static unsafe ipc.Decoder.Result DecodeTags(ipc.Decoder* self)
    {
        int tags = *(int*)((nint)self + 32);
        // Needs every tag slot plus the mark slot before reading any of them.
        if (!HasBytesForInts(self, tags + 1))
        {
            return ipc.Decoder.Result.NeedMoreData;
        }
        for (int index = 0; index != tags; index++)
        {
            int tag = ReadInt(self);
            PushBackInt((std.IntVector*)((nint)self + 16), &tag);
        }
        // The slot after the tags must hold the mark constant that EndEncoding writes there.
        if (ReadInt(self) != 1263685453)
        {
            return ipc.Decoder.Result.Error;
        }
        *(int*)((nint)self + 36) = *(int*)((nint)self + 36) - (tags + 1);
        *(int*)((nint)self + 28) = 2;
        ipc.Decoder.Result result = HasBytesForInts(self, 1) ? ipc.Decoder.Result.Continue : ipc.Decoder.Result.NeedMoreData;
        return result;
    }

    /// <summary>
    /// Stage 3: the "BANG" end-of-data mark completes the message.
    /// </summary>
    internal static unsafe ipc.Decoder.Result DecodeTrailer(ipc.Decoder* self)
    {
        if (!HasBytesForInts(self, 1))
        {
            return ipc.Decoder.Result.NeedMoreData;
        }
        // The closing constant must match the one EndEncoding appends.
        if (ReadInt(self) != 1196310850)
        {
            return ipc.Decoder.Result.Error;
        }
        *(int*)((nint)self + 36) = *(int*)((nint)self + 36) - 1;
        return ipc.Decoder.Result.Done;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool AddNarrowStringArg(ipc.Decoder* self, int tag)
    {
        // One byte per narrow char.
        bool result = AddStringArg(self, tag, 1);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool AddWideStringArg(ipc.Decoder* self, int tag)
    {
        // Two bytes per wide char.
        bool result = AddStringArg(self, tag, 2);
        return result;
    }

    /// <summary>
    /// A string argument: its length in chars, then its chars packed into 8-byte slots, 8 narrow
    /// or 4 wide chars a slot.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool AddStringArg(ipc.Decoder* self, int tag, int charSize)
    {
        ipc.MultiType arg;
        int length = ReadInt(self);
        // Slots are whole: 10 wide chars are 20 bytes, which take 3 slots.
        int slots = SlotsForBytes(self, length * charSize);
        // The chars are read in place from the buffer at the current read offset.
        sbyte* chars = ByteVectorAt((std.ByteVector*)((nint)self + 4), (uint)(*(int*)((nint)self + 40)));
        ConstructMultiType(&arg, tag);
        if (charSize == 1)
        {
            AssignNarrowChars((std.NarrowString*)((nint)(&arg) + 4), chars, (uint)length);
        }
        else
        {
            AssignWideChars((std.WideString*)((nint)(&arg) + 28), (ushort*)chars, (uint)length);
        }
        *(int*)((nint)self + 40) = *(int*)((nint)self + 40) + slots * 8;
        *(int*)((nint)self + 36) = *(int*)((nint)self + 36) - (slots + 1);
        // AddArg copies the record, so the temporary is destroyed afterwards.
        bool result = AddArg((ipc.ArgList*)*(int*)self, (ipc.WireType*)(&arg));
        DestroyMultiType(&arg);
        return result;
    }

    /// <summary>
    /// A plain argument: the low 4 bytes of its slot, under its type tag.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool AddPlainArg(ipc.Channel.RxHandler* self, void* slot, int tag)
    {
        ipc.MultiType arg;
        ConstructMultiType(&arg, tag);
        *(int*)(&arg) = *(int*)slot;
        bool result = AddArg((ipc.ArgList*)self, (ipc.WireType*)(&arg));
        DestroyMultiType(&arg);
        return result;
    }

    /// <summary>
    /// Refuses a further argument once the count reaches 21. The new record is copy-constructed in
    /// place in the next 56-byte slot.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool AddArg(ipc.ArgList* self, ipc.WireType* ob)
    {
        bool result;
        // 21 records is the size of the receiver's storage.
        if (*(int*)self == 21)
        {
            result = false;
        }
        else
        {
            // Placement copy into the next free record.
            CopyWireType((ipc.WireType*)@new(56u, (void*)ArgAt(self, (uint)(*(int*)self))), ob);
            *(int*)self = *(int*)self + 1;
            result = true;
        }
        return result;
    }

    internal static unsafe void OrphanByteRange(std.ByteVector* self, sbyte* first, sbyte* last)
    {
    }

    internal static unsafe sbyte* ByteVectorAt(std.ByteVector* self, uint _Pos)
    {
        sbyte* result;
        std.ByteVectorVal* data = (std.ByteVectorVal*)self;
        result = (sbyte*)(*(int*)data + (int)_Pos);
        return result;
    }

    [SpecialName]
    internal static unsafe ipc.WireType* CopyWireType(ipc.WireType* self, ipc.WireType* other)
    {
        CopyMultiType((ipc.MultiType*)self, (ipc.MultiType*)other);
        return self;
    }

    internal static unsafe std.ByteIteratorBase* AdvanceByteIteratorBase(std.ByteIteratorBase* self, int _Off)
    {
        VerifyOffset(self, _Off);
        *(int*)self = *(int*)self + _Off;
        std.ByteIteratorBase* result = self;
        return result;
    }

    internal static unsafe void VerifyOffset(std.ByteIteratorBase* self, int _Off)
    {
    }

    internal static unsafe std.EmptyTuple* ConstructEmptyTuple(std.EmptyTuple* self, std._Exact_args_t tag)
    {
        return self;
    }

    internal static unsafe std.KeyTupleVal* ConstructTupleValue(std.KeyTupleVal* self, int* _Arg)
    {
        *(int*)self = (int)ForwardInt(_Arg);
        return self;
    }

    /// <summary>
    /// The key comes from the tuple and the service pointer starts null.
    /// </summary>
    internal static unsafe std.HandlerMapValue* ConstructMapValuePiecewise(std.HandlerMapValue* self, std.KeyTuple* _Val1, std.EmptyTuple* _Val2, std.KeyIndexSequence __unnamed002, std.EmptyIndexSequence __unnamed003)
    {
        *(int*)self = *GetTupleElement(ForwardTuple(_Val1));
        *(int*)((nint)self + 4) = 0;
        return self;
    }

    internal static unsafe int* GetTupleElement(std.KeyTuple* _Tuple)
    {
        // The tuple holds a pointer to the key, not the key itself.
        int* result = *(int**)_Tuple;
        return result;
    }

    internal static unsafe sbyte* GetCharIterator(sbyte** _It)
    {
        sbyte* result = (sbyte*)*(int*)_It;
        return result;
    }

    internal static unsafe void DestroyIntRange(int* _First, int* _Last, std.IntAllocator* _Al)
    {
    }

    internal static unsafe std.IntVectorPair* ConstructIntVectorPair(std.IntVectorPair* self, std._Zero_then_variadic_args_t tag)
    {
        ConstructIntAllocator((std.IntAllocator*)self);
        ConstructIntVectorVal((std.IntVectorVal*)self);
        return self;
    }

    internal static unsafe std.ByteVectorVal* AddressOfByteVectorVal(std.ByteVectorVal* _Val)
    {
        std.ByteVectorVal* result = _Val;
        return result;
    }

    internal static unsafe int* EmplaceBackInt(std.IntVector* self, int* value)
    {
        int* result;
        int** last;
        std.IntVectorVal* data = (std.IntVectorVal*)self;
        last = (int**)((nint)data + 4);
        if (*(int*)last != *(int*)((nint)data + 8))
        {
            result = EmplaceBackIntInPlace(self, ForwardInt(value));
        }
        else
        {
            result = InsertIntReallocating(self, (int*)*(int*)last, ForwardInt(value));
        }
        return result;
    }

    /// <summary>
    /// Inserts value at _Whereptr into a grown buffer and returns where it now is.
    /// </summary>
    internal static unsafe int* InsertIntReallocating(std.IntVector* self, int* _Whereptr, int* value)
    {
        uint oldSize = IntVectorSize(self);
        if (oldSize == MaxIntVectorSize(self))
        {
            throw new InvalidOperationException("vector too long");
        }
        uint newCapacity = CalculateIntGrowth(self, oldSize + 1u);
        int* newData = AllocateInts(GetIntAllocator(self), newCapacity);
        // The insert position as a byte offset.
        uint whereBytes = (uint)((nint)_Whereptr - *(int*)self);
        int* added = (int*)((nint)newData + (int)whereBytes);
        ConstructIntAt(added, value);
        memcpy((void*)newData, (void*)*(int*)self, whereBytes);
        // The ints after the insert position move up by one.
        memcpy((void*)((nint)added + 4), (void*)_Whereptr, oldSize * 4u - whereBytes);
        ChangeIntArray(self, newData, oldSize + 1u, newCapacity);
        return added;
    }

    internal static unsafe uint MaxIntVectorSize(std.IntVector* self)
    {
        uint result = LimitToDifferenceType(MaxIntAllocatorSize(GetIntAllocator(self)));
        return result;
    }

    internal static unsafe uint MaxByteVectorSize(std.ByteVector* self)
    {
        uint result = LimitToDifferenceType(MaxCharAllocatorSize(GetByteAllocator(self)));
        return result;
    }

    internal static unsafe sbyte* CopyCharsMemmove(sbyte* _First, sbyte* _Last, sbyte* _Dest)
    {
        uint count = (uint)CharDistance(_First, _Last);
        memmove((void*)_Dest, (void*)_First, count);
        sbyte* result = (sbyte*)((nint)_Dest + (int)count);
        return result;
    }

    internal static unsafe sbyte* MoveCharsUnchecked(sbyte* _First, sbyte* _Last, sbyte* _Dest)
    {
        sbyte* result = CopyCharsMemmove(_First, _Last, _Dest);
        return result;
    }

    internal static unsafe sbyte* CopyCharsUnchecked(sbyte* _First, sbyte* _Last, sbyte* _Dest)
    {
        sbyte* result = CopyCharsMemmove(_First, _Last, _Dest);
        return result;
    }

    internal static unsafe sbyte* CopyCharRange(sbyte* _First, sbyte* _Last, sbyte* _Dest)
    {
        sbyte* result = CopyCharsMemmove(_First, _Last, _Dest);
        return result;
    }

    internal static unsafe std.IntVectorVal* ConstructIntVectorVal(std.IntVectorVal* self)
    {
        *(int*)self = 0;
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        return self;
    }

    internal static unsafe std.IntAllocator* ConstructIntAllocator(std.IntAllocator* self)
    {
        return self;
    }

    internal static unsafe std.ByteIterator* ByteIteratorAt(std.ByteVector* self, std.ByteIterator* where, uint _Offset)
    {
        std.ByteVectorVal* data = (std.ByteVectorVal*)self;
        ConstructByteIterator(where, (sbyte*)(*(int*)data + (int)_Offset), (std._Container_base0*)AddressOfByteVectorVal(data));
        std.ByteIterator* result = where;
        return result;
    }

    internal static unsafe std.KeyTuple* ForwardTuple(std.KeyTuple* _Arg)
    {
        std.KeyTuple* result = _Arg;
        return result;
    }

    internal static unsafe void VerifyCharRange(sbyte** _First, sbyte** _Last)
    {
    }

    internal static unsafe int CharDistance(sbyte* _First, sbyte* _Last)
    {
        int result = (int)((nint)_Last - (nint)_First);
        return result;
    }

    internal static unsafe int* EmplaceBackIntInPlace(std.IntVector* self, int* value)
    {
        int** last;
        int* result, oldLast;
        std.IntVectorVal* data = (std.IntVectorVal*)self;
        last = (int**)((nint)data + 4);
        ConstructIntAt((int*)*(int*)last, ForwardInt(value));
        OrphanIntRange(self, (int*)*(int*)last, (int*)*(int*)last);
        oldLast = (int*)*(int*)last;
        *(int*)last = *(int*)last + 4;
        result = oldLast;
        return result;
    }

    internal static unsafe sbyte* GetCharPointer(sbyte** _Val)
    {
        sbyte* result = (sbyte*)*(int*)_Val;
        return result;
    }

    internal static unsafe sbyte* ForwardCharArg(sbyte* _Arg)
    {
        sbyte* result = _Arg;
        return result;
    }

    internal static unsafe void OrphanIntRange(std.IntVector* self, int* first, int* last)
    {
    }

    /// <summary>
    /// The same as ChangeLongArray with 4-byte elements.
    /// </summary>
    internal static unsafe void ChangeIntArray(std.IntVector* self, int* _Newvec, uint _Newsize, uint _Newcapacity)
    {
        int** first;
        std.IntVectorVal* data;
        int** end, last;
        std.IntAllocator* allocator = GetIntAllocator(self);
        data = (std.IntVectorVal*)self;
        first = (int**)data;
        last = (int**)((nint)data + 4);
        end = (int**)((nint)data + 8);
        OrphanAllIterators((std._Container_base0*)data);
        if (*(int*)first != 0)
        {
            DestroyIntRange((int*)*(int*)first, (int*)*(int*)last, allocator);
            DeallocateInts(allocator, (int*)*(int*)first, (uint)(*(int*)end - *(int*)first >> 2));
        }
        *(int*)first = (int)_Newvec;
        *(int*)last = (int)((nint)_Newvec + (int)_Newsize * 4);
        *(int*)end = (int)((nint)_Newvec + (int)_Newcapacity * 4);
    }

    /// <summary>
    /// The same growth rule as for longs: capacity 4 grows to 6, or to the request when that is
    /// larger.
    /// </summary>
    internal static unsafe uint CalculateIntGrowth(std.IntVector* self, uint _Newsize)
    {
        uint result;
        uint oldCapacity = IntVectorCapacity(self);
        uint geometric;
        uint maxSize = MaxIntVectorSize(self);
        if (oldCapacity > maxSize - oldCapacity / 2u)
        {
            result = maxSize;
        }
        else
        {
            geometric = oldCapacity + oldCapacity / 2u;
            if (geometric < _Newsize)
            {
                result = _Newsize;
            }
            else
            {
                result = geometric;
            }
        }
        return result;
    }

    /// <summary>
    /// The same pattern in bytes: size and capacity are byte counts.
    /// </summary>
    internal static unsafe void ChangeByteArray(std.ByteVector* self, sbyte* _Newvec, uint _Newsize, uint _Newcapacity)
    {
        sbyte** first;
        std.ByteVectorVal* data;
        sbyte** end, last;
        std.CharAllocator* allocator = GetByteAllocator(self);
        data = (std.ByteVectorVal*)self;
        first = (sbyte**)data;
        last = (sbyte**)((nint)data + 4);
        end = (sbyte**)((nint)data + 8);
        OrphanAllIterators((std._Container_base0*)data);
        if (*(int*)first != 0)
        {
            DestroyCharRange((sbyte*)*(int*)first, (sbyte*)*(int*)last, allocator);
            DeallocateChars(allocator, (sbyte*)*(int*)first, (uint)(*(int*)end - *(int*)first));
        }
        *(int*)first = (int)_Newvec;
        *(int*)last = (int)((nint)_Newvec + (int)_Newsize);
        *(int*)end = (int)((nint)_Newvec + (int)_Newcapacity);
    }

    /// <summary>
    /// An empty vector grows straight to the request: the first 64 bytes received give capacity 64.
    /// </summary>
    internal static unsafe uint CalculateByteGrowth(std.ByteVector* self, uint _Newsize)
    {
        uint result;
        uint oldCapacity = ByteVectorCapacity(self);
        uint geometric;
        uint maxSize = MaxByteVectorSize(self);
        if (oldCapacity > maxSize - oldCapacity / 2u)
        {
            result = maxSize;
        }
        else
        {
            geometric = oldCapacity + oldCapacity / 2u;
            if (geometric < _Newsize)
            {
                result = _Newsize;
            }
            else
            {
                result = geometric;
            }
        }
        return result;
    }

    internal static unsafe std.IntAllocator* GetIntAllocatorRef(std.IntVector* self)
    {
        std.IntAllocator* result = GetIntAllocatorFromPairRef((std.IntVectorPair*)self);
        return result;
    }

    internal static unsafe uint IntVectorCapacity(std.IntVector* self)
    {
        std.IntVectorVal* data = (std.IntVectorVal*)self;
        uint result = (uint)(*(int*)((nint)data + 8) - *(int*)data >> 2);
        return result;
    }

    internal static unsafe uint MaxIntAllocatorSize(std.IntAllocator* allocator)
    {
        uint result = 1073741823u;
        return result;
    }

    internal static unsafe std.CharAllocator* GetByteAllocatorRef(std.ByteVector* self)
    {
        std.CharAllocator* result = GetByteAllocatorFromPairRef((std.ByteVectorPair*)self);
        return result;
    }

    internal static unsafe uint ByteVectorCapacity(std.ByteVector* self)
    {
        std.ByteVectorVal* data = (std.ByteVectorVal*)self;
        uint result = (uint)(*(int*)((nint)data + 8) - *(int*)data);
        return result;
    }

    internal static unsafe std.IntAllocator* GetIntAllocatorFromPairRef(std.IntVectorPair* self)
    {
        std.IntAllocator* result = (std.IntAllocator*)self;
        return result;
    }

    internal static unsafe std.CharAllocator* GetByteAllocatorFromPairRef(std.ByteVectorPair* self)
    {
        std.CharAllocator* result = (std.CharAllocator*)self;
        return result;
    }

    internal static unsafe sbyte** ForwardCharPointerPtr(sbyte** _Arg)
    {
        sbyte** result = _Arg;
        return result;
    }

    internal static unsafe sbyte* GetCharIteratorBase(sbyte** _It)
    {
        sbyte* result = (sbyte*)*(int*)_It;
        return result;
    }

    internal static unsafe sbyte* GetCharIteratorConst(sbyte** _It)
    {
        sbyte* result = (sbyte*)*(int*)_It;
        return result;
    }

    internal static unsafe sbyte* MoveCharRange(sbyte* _First, sbyte* _Last, sbyte* _Dest)
    {
        sbyte* result = MoveCharsUnchecked(_First, _Last, _Dest);
        return result;
    }

    internal static unsafe void ConstructIntAt(int* _Obj, int* value)
    {
        *(int*)@new(4u, (void*)AddressOfInt(_Obj)) = *ForwardInt(value);
    }

    internal static unsafe int* AllocateIntsAtLeast(std.IntAllocator* _Al, uint* _Count)
    {
        int* result = AllocateInts(_Al, (uint)(*(int*)_Count));
        return result;
    }

    internal static unsafe int* UnfancyIntPointer(int* _Ptr)
    {
        int* result = _Ptr;
        return result;
    }

    internal static unsafe void ConstructIntWithAllocator(std.IntAllocator* __unnamed000, int* _Ptr, int* value)
    {
        *(int*)@new(4u, (void*)_Ptr) = *ForwardInt(value);
    }

    internal static unsafe int* GetIntIterator(int** _It)
    {
        int* result = (int*)*(int*)_It;
        return result;
    }

    /// <summary>
    /// Marks the constructed range as kept: first is moved to last, so the destructor then destroys
    /// nothing.
    /// </summary>
    internal static unsafe int* ReleaseIntBackout(std.IntBackout* self)
    {
        *(int*)self = *(int*)((nint)self + 4);
        int* result = (int*)*(int*)((nint)self + 4);
        return result;
    }

    internal static unsafe void DestroyIntBackout(std.IntBackout* self)
    {
        DestroyIntRange((int*)*(int*)self, (int*)*(int*)((nint)self + 4), (std.IntAllocator*)*(int*)((nint)self + 8));
    }

    /// <summary>
    /// Starts with an empty constructed range at _Dest.
    /// </summary>
    internal static unsafe std.IntBackout* ConstructIntBackout(std.IntBackout* self, int* _Dest, std.IntAllocator* _Al_)
    {
        *(int*)self = (int)_Dest;
        *(int*)((nint)self + 4) = (int)_Dest;
        *(int*)((nint)self + 8) = (int)_Al_;
        return self;
    }

    internal static unsafe sbyte* ReleaseCharBackout(std.CharBackout* self)
    {
        *(int*)self = *(int*)((nint)self + 4);
        sbyte* result = (sbyte*)*(int*)((nint)self + 4);
        return result;
    }

    internal static unsafe void DestroyCharBackout(std.CharBackout* self)
    {
        DestroyCharRange((sbyte*)*(int*)self, (sbyte*)*(int*)((nint)self + 4), (std.CharAllocator*)*(int*)((nint)self + 8));
    }

    internal static unsafe std.CharBackout* ConstructCharBackout(std.CharBackout* self, sbyte* _Dest, std.CharAllocator* _Al_)
    {
        *(int*)self = (int)_Dest;
        *(int*)((nint)self + 4) = (int)_Dest;
        *(int*)((nint)self + 8) = (int)_Al_;
        return self;
    }

    internal static unsafe int* AllocateInts(std.IntAllocator* self, uint _Count)
    {
        int* result = (int*)AllocateRaw(GetIntByteSize(_Count));
        return result;
    }

    internal static unsafe sbyte* CopyCharCount(sbyte* _First, uint _Count, sbyte* _Dest)
    {
        sbyte* result;
        sbyte* end = CopyCharsUnchecked(_First, (sbyte*)((nint)_First + (int)_Count), _Dest);
        result = end;
        return result;
    }

    internal static unsafe void EmplaceCharBackout(std.CharBackout* self, sbyte* value)
    {
        ConstructCharWithAllocator((std.CharAllocator*)*(int*)((nint)self + 8), UnfancyCharPointer((sbyte*)*(int*)((nint)self + 4)), ForwardChar(value));
        *(int*)((nint)self + 4) = *(int*)((nint)self + 4) + 1;
    }

    internal static unsafe void EmplaceCharBackoutMove(std.CharBackout* self, sbyte* value)
    {
        ConstructCharWithAllocatorMove((std.CharAllocator*)*(int*)((nint)self + 8), UnfancyCharPointer((sbyte*)*(int*)((nint)self + 4)), MoveChar(value));
        *(int*)((nint)self + 4) = *(int*)((nint)self + 4) + 1;
    }

    internal static unsafe int* AddressOfInt(int* _Val)
    {
        int* result = _Val;
        return result;
    }

    internal static unsafe int* GetIntPointer(int** _Val)
    {
        int* result = (int*)*(int*)_Val;
        return result;
    }

    internal static unsafe void EmplaceIntBackout(std.IntBackout* self, int* value)
    {
        ConstructIntWithAllocator((std.IntAllocator*)*(int*)((nint)self + 8), UnfancyIntPointer((int*)*(int*)((nint)self + 4)), ForwardInt(value));
        *(int*)((nint)self + 4) = *(int*)((nint)self + 4) + 4;
    }

    internal static unsafe sbyte* GetCharPointerValue(sbyte** _Val)
    {
        sbyte* result = (sbyte*)*(int*)_Val;
        return result;
    }

    internal static unsafe sbyte* ForwardChar(sbyte* _Arg)
    {
        sbyte* result = _Arg;
        return result;
    }

    internal static unsafe void ConstructCharWithAllocator(std.CharAllocator* __unnamed000, sbyte* _Ptr, sbyte* value)
    {
        *(sbyte*)@new(1u, (void*)_Ptr) = *ForwardChar(value);
    }

    internal static unsafe sbyte* MoveChar(sbyte* _Arg)
    {
        sbyte* result = _Arg;
        return result;
    }

    internal static unsafe void ConstructCharWithAllocatorMove(std.CharAllocator* __unnamed000, sbyte* _Ptr, sbyte* value)
    {
        *(sbyte*)@new(1u, (void*)_Ptr) = *MoveChar(value);
    }

    internal static unsafe void* @new(uint __unnamed000, void* _Where, g.__clr_placement_new_t __unnamed002)
    {
        void* result = _Where;
        return result;
    }

    internal static unsafe void DestroyIntegrationWrapper(BriroVanIntegrationWrapper* self)
    {
        // The wrapper's first word is the GCHandle slot of its managed object.
        DestroyAutoGcRoot((msclr.auto_gcroot*)self);
    }

    /// <summary>
    /// Disposes the managed wrapper, if any, and frees its handle.
    /// </summary>
    internal static unsafe void DestroyAutoGcRoot(msclr.auto_gcroot* self)
    {
        BriroVanIntegrationManagedWrapper current = GetGcRootTarget((ManagedWrapperGcRoot*)self);
        if (current != null)
        {
            ((IDisposable)current).Dispose();
        }
        FreeGcRoot((ManagedWrapperGcRoot*)self);
    }

    /// <summary>
    /// The language pointer is stored as given and not copied, so it must outlive the wrapper. The
    /// managed wrapper is attached only after the native fields are zeroed.
    /// </summary>
    internal static unsafe void ConstructIntegrationWrapper(BriroVanIntegrationWrapper* self, ushort* lang)
    {
        // The handle is allocated with no target, so the managed wrapper can be attached after the
        // native fields are set.
        ConstructAutoGcRoot((msclr.auto_gcroot*)self, null);
        *(int*)((nint)self + 8) = (int)lang;
        *(int*)((nint)self + 12) = 0;
        *(int*)((nint)self + 16) = 0;
        *(int*)((nint)self + 36) = 0;
        *(int*)((nint)self + 40) = 0;
        *(int*)((nint)self + 44) = 0;
        *(int*)((nint)self + 48) = 0;
        *(int*)((nint)self + 52) = 0;
        *(int*)((nint)self + 56) = 0;
        *(int*)((nint)self + 60) = 0;
        *(int*)((nint)self + 28) = 0;
        *(int*)((nint)self + 32) = 0;
        // The managed wrapper gets the native pointer and the language pointer;
        // ResetManagedWrapper then points the handle at it.
        AssignManagedWrapper((msclr.auto_gcroot*)self, new BriroVanIntegrationManagedWrapper(self, lang));
    }

    internal static unsafe void ShutdownIntegration(BriroVanIntegrationWrapper* self)
    {
        // Every forwarder reads the managed object from the handle, and the services call them
        // with g_integration_wrapper, so Init must have run first.
        GetManagedWrapper((msclr.auto_gcroot*)self).Shutdown();
    }

    internal static unsafe ushort* GetTerminologyForIssueBtn(BriroVanIntegrationWrapper* self)
    {
        // ServeGetBtnText frees the returned caption with free after encoding it.
        ushort* result = GetManagedWrapper((msclr.auto_gcroot*)self).GetTerminologyForIssueBtn();
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetIssueBtnEnabled(BriroVanIntegrationWrapper* self)
    {
        bool result = GetManagedWrapper((msclr.auto_gcroot*)self).GetIssueBtnEnabled();
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetIssueBtnVisible(BriroVanIntegrationWrapper* self)
    {
        bool result = GetManagedWrapper((msclr.auto_gcroot*)self).GetIssueBtnVisible();
        return result;
    }

    internal static unsafe ushort* GetTerminologyForNoteBtn(BriroVanIntegrationWrapper* self)
    {
        ushort* result = GetManagedWrapper((msclr.auto_gcroot*)self).GetTerminologyForNoteBtn();
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetNoteBtnVisible(BriroVanIntegrationWrapper* self)
    {
        bool result = GetManagedWrapper((msclr.auto_gcroot*)self).GetNoteBtnVisible();
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetHyperlinksBtnsVisible(BriroVanIntegrationWrapper* self)
    {
        bool result = GetManagedWrapper((msclr.auto_gcroot*)self).GetHyperlinksBtnsVisible();
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetCheckInOutBtnsVisible(BriroVanIntegrationWrapper* self)
    {
        bool result = GetManagedWrapper((msclr.auto_gcroot*)self).GetCheckInOutBtnsVisible();
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetCheckInBtnVisible(BriroVanIntegrationWrapper* self)
    {
        bool result = GetManagedWrapper((msclr.auto_gcroot*)self).GetCheckInBtnVisible();
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetCheckOutBtnVisible(BriroVanIntegrationWrapper* self)
    {
        bool result = GetManagedWrapper((msclr.auto_gcroot*)self).GetCheckOutBtnVisible();
        return result;
    }

    internal static unsafe UnHyperlinkData* GetHyperlinksForWP(BriroVanIntegrationWrapper* self)
    {
        // ServeGetHyperlinkData frees the array and its strings with LocalFree.
        UnHyperlinkData* result = GetManagedWrapper((msclr.auto_gcroot*)self).GetHyperlinksForWP();
        return result;
    }

    internal static unsafe int GetHyperlinkCountForWP(BriroVanIntegrationWrapper* self)
    {
        int result = GetManagedWrapper((msclr.auto_gcroot*)self).GetHyperlinkCountForWP();
        return result;
    }

    internal static unsafe ushort* GetLinkToScrollTo(BriroVanIntegrationWrapper* self, ushort* path)
    {
        ushort* result = GetManagedWrapper((msclr.auto_gcroot*)self).GetLinkToScrollTo(path);
        return result;
    }

    internal static unsafe void NavigateToLinkInBrowser(BriroVanIntegrationWrapper* self, ushort* linkGuid)
    {
        GetManagedWrapper((msclr.auto_gcroot*)self).NavigateToLinkInBrowser(linkGuid);
    }

    internal static unsafe ushort* GetWorkpaperId(BriroVanIntegrationWrapper* self)
    {
        ushort* result = GetManagedWrapper((msclr.auto_gcroot*)self).GetWorkpaperId();
        return result;
    }

    internal static unsafe ushort* GetGroupId(BriroVanIntegrationWrapper* self)
    {
        ushort* result = GetManagedWrapper((msclr.auto_gcroot*)self).GetGroupId();
        return result;
    }

    internal static unsafe ushort* GetVersionMessage(BriroVanIntegrationWrapper* self)
    {
        ushort* result = GetManagedWrapper((msclr.auto_gcroot*)self).GetVersionMessage();
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetIHaveDocCheckedOut(BriroVanIntegrationWrapper* self)
    {
        bool result = GetManagedWrapper((msclr.auto_gcroot*)self).GetIHaveDocCheckedOut();
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetServerSendsSaveAck(BriroVanIntegrationWrapper* self)
    {
        bool result = GetManagedWrapper((msclr.auto_gcroot*)self).GetServerSendsSaveAck();
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CheckOutDocument(BriroVanIntegrationWrapper* self, ushort* path)
    {
        bool result = GetManagedWrapper((msclr.auto_gcroot*)self).CheckOutDocument(path);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CheckInDocument(BriroVanIntegrationWrapper* self, ushort* path)
    {
        bool result = GetManagedWrapper((msclr.auto_gcroot*)self).CheckInDocument(path);
        return result;
    }

    internal static unsafe void StartTrackSavedFlagTimer(BriroVanIntegrationWrapper* self)
    {
        GetManagedWrapper((msclr.auto_gcroot*)self).StartTrackSavedFlagTimer();
    }

    internal static unsafe void StopTrackSavedFlagTimer(BriroVanIntegrationWrapper* self)
    {
        GetManagedWrapper((msclr.auto_gcroot*)self).StopTrackSavedFlagTimer();
    }

    internal static unsafe void StartHeartbeatTimer(BriroVanIntegrationWrapper* self)
    {
        GetManagedWrapper((msclr.auto_gcroot*)self).StartHeartbeatTimer();
    }

    internal static unsafe void StopHeartbeatTimer(BriroVanIntegrationWrapper* self)
    {
        GetManagedWrapper((msclr.auto_gcroot*)self).StopHeartbeatTimer();
    }

    internal static unsafe int GetStringSize(BriroVanIntegrationWrapper* self, ushort* text, ushort* fontName, int fontHeight, int* width, int* height, int* widthActual, int* heightActual)
    {
        // The four sizes come back through pointers; ServeGetStringSize ignores this return value.
        int result = GetManagedWrapper((msclr.auto_gcroot*)self).GetStringSize(text, fontName, fontHeight, width, height, widthActual, heightActual);
        return result;
    }

    internal static unsafe ushort* GetLabel(BriroVanIntegrationWrapper* self, ushort* Id)
    {
        ushort* result = GetManagedWrapper((msclr.auto_gcroot*)self).GetLabel(Id);
        return result;
    }

    internal static unsafe void SetLanguage(BriroVanIntegrationWrapper* self, ushort* uiCulture)
    {
        GetManagedWrapper((msclr.auto_gcroot*)self).SetLanguage(uiCulture);
    }

    internal static unsafe void ShowVersionMessage(BriroVanIntegrationWrapper* self, ushort* versionMessage)
    {
        GetManagedWrapper((msclr.auto_gcroot*)self).ShowVersionMessage(versionMessage);
    }

    internal static unsafe void AddIssue(BriroVanIntegrationWrapper* self, ushort* tempPlaceholder)
    {
        GetManagedWrapper((msclr.auto_gcroot*)self).AddIssue(tempPlaceholder);
    }

    internal static unsafe void AddNote(BriroVanIntegrationWrapper* self, ushort* tempPlaceholder)
    {
        GetManagedWrapper((msclr.auto_gcroot*)self).AddNote(tempPlaceholder);
    }

    internal static unsafe void Paste(BriroVanIntegrationWrapper* self, ushort* tempPlaceholder)
    {
        GetManagedWrapper((msclr.auto_gcroot*)self).Paste(tempPlaceholder);
    }

    internal static unsafe void Copy(BriroVanIntegrationWrapper* self, ushort* tempPlaceholder)
    {
        GetManagedWrapper((msclr.auto_gcroot*)self).Copy(tempPlaceholder);
    }

    internal static unsafe void DeleteLink(BriroVanIntegrationWrapper* self, ushort* linkGuid)
    {
        GetManagedWrapper((msclr.auto_gcroot*)self).DeleteLink(linkGuid);
    }

    internal static unsafe void ShowPleaseWaitWindow(BriroVanIntegrationWrapper* self, ushort* windowClassName, ushort* windowName)
    {
        GetManagedWrapper((msclr.auto_gcroot*)self).ShowPleaseWaitWindow(windowClassName, windowName);
    }

    internal static unsafe void HidePleaseWaitWindow(BriroVanIntegrationWrapper* self)
    {
        GetManagedWrapper((msclr.auto_gcroot*)self).HidePleaseWaitWindow();
    }

    internal static unsafe void LogDebug(ushort* filename, ushort* message)
    {
        // Logging is static and needs no wrapper instance.
        BriroVanIntegrationManagedWrapper.LogDebug(filename, message);
    }

    internal static unsafe void LogInformation(ushort* filename, ushort* message)
    {
        BriroVanIntegrationManagedWrapper.LogInformation(filename, message);
    }

    internal static unsafe void LogError(ushort* filename, ushort* message)
    {
        BriroVanIntegrationManagedWrapper.LogError(filename, message);
    }

    internal static unsafe BriroVanIntegrationManagedWrapper GetManagedWrapper(msclr.auto_gcroot* self)
    {
        BriroVanIntegrationManagedWrapper result = GetGcRootTarget((ManagedWrapperGcRoot*)self);
        return result;
    }

    internal static unsafe msclr.auto_gcroot* AssignManagedWrapper(msclr.auto_gcroot* self, BriroVanIntegrationManagedWrapper _right)
    {
        msclr.auto_gcroot* result = AssignManagedWrapperPtr(self, _right);
        return result;
    }

    internal static unsafe msclr.auto_gcroot* ConstructAutoGcRoot(msclr.auto_gcroot* self, BriroVanIntegrationManagedWrapper _ptr)
    {
        AllocGcRoot((ManagedWrapperGcRoot*)self, _ptr);
        return self;
    }

    /// <summary>
    /// The first four bytes hold a GCHandle. The handle must already be allocated, or the cast
    /// throws.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe BriroVanIntegrationManagedWrapper GetGcRootTarget(ManagedWrapperGcRoot* self)
    {
        BriroVanIntegrationManagedWrapper result;
        nint handlePointer = new IntPtr(*(int*)self);
        GCHandle handle = (GCHandle)handlePointer;
        result = (BriroVanIntegrationManagedWrapper)handle.Target;
        return result;
    }

    /// <summary>
    /// Frees the handle and zeroes the slot so the handle is not freed a second time.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeGcRoot(ManagedWrapperGcRoot* self)
    {
        nint handlePointer = new IntPtr(*(int*)self);
        GCHandle handle = (GCHandle)handlePointer;
        handle.Free();
        *(int*)self = 0;
    }

    internal static unsafe ManagedWrapperGcRoot* AllocGcRoot(ManagedWrapperGcRoot* self, BriroVanIntegrationManagedWrapper t)
    {
        // A normal handle keeps the object reachable until FreeGcRoot frees it.
        IntPtr handlePointer = (IntPtr)GCHandle.Alloc((object)t);
        *(int*)self = (int)handlePointer.ToPointer();
        return self;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasManagedWrapper(msclr.auto_gcroot* self)
    {
        int flag;
        if (GetGcRootTarget((ManagedWrapperGcRoot*)self) != null)
        {
            flag = 1;
        }
        else
        {
            flag = 0;
        }
        bool result = flag != 0;
        return result;
    }

    internal static unsafe msclr.auto_gcroot* AssignManagedWrapperPtr(msclr.auto_gcroot* self, BriroVanIntegrationManagedWrapper _right)
    {
        ResetManagedWrapper(self, _right);
        msclr.auto_gcroot* result = self;
        return result;
    }

    /// <summary>
    /// Assigning the object already held does nothing. Otherwise the old wrapper is disposed before
    /// the handle is pointed at the new one, so two wrappers are never live in one slot.
    /// </summary>
    internal static unsafe void ResetManagedWrapper(msclr.auto_gcroot* self, BriroVanIntegrationManagedWrapper _new_ptr)
    {
        if ((object)GetGcRootTarget((ManagedWrapperGcRoot*)self) != (object)_new_ptr)
        {
            if (HasManagedWrapper(self))
            {
                BriroVanIntegrationManagedWrapper current = GetGcRootTarget((ManagedWrapperGcRoot*)self);
                if (current != null)
                {
                    ((IDisposable)current).Dispose();
                }
            }
            SetGcRootTarget((ManagedWrapperGcRoot*)self, _new_ptr);
        }
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe ManagedWrapperGcRoot* SetGcRootTarget(ManagedWrapperGcRoot* self, BriroVanIntegrationManagedWrapper t)
    {
        ManagedWrapperGcRoot* result;
        nint handlePointer = new IntPtr(*(int*)self);
        GCHandle handle = (GCHandle)handlePointer;
        // Retargets the existing handle; no new handle is made.
        handle.Target = (object)t;
        result = self;
        return result;
    }

    internal static void ThrowNestedModuleLoadException(System.Exception innerException, System.Exception nestedException)
    {
        throw new CrtImplementationDetails.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new CrtImplementationDetails.ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadException(string errorMessage, System.Exception innerException)
    {
        throw new CrtImplementationDetails.ModuleLoadException(errorMessage, innerException);
    }

    internal static void RegisterModuleUninitializer(EventHandler handler)
    {
        // The handler runs on domain unload; InitializeUninitializer passes OnDomainUnload.
        CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Copies the native GUID field by field: a 4-byte value, two 2-byte values and eight single
    /// bytes, matching the Guid constructor's order.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe Guid ToManagedGuid(_GUID* guid)
    {
        Guid result = new Guid((uint)(*(int*)guid), *(ushort*)((nint)guid + 4), *(ushort*)((nint)guid + 6), *(byte*)((nint)guid + 8), *(byte*)((nint)guid + 9), *(byte*)((nint)guid + 10), *(byte*)((nint)guid + 11), *(byte*)((nint)guid + 12), *(byte*)((nint)guid + 13), *(byte*)((nint)guid + 14), *(byte*)((nint)guid + 15));
        return result;
    }

    /// <summary>
    /// Reasons 0 and 1 are the loader-lock phases of DllMain (process detach and attach). Managed
    /// code must not run there.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        uint reason = __scrt_native_dllmain_reason;
        bool result;
        switch (reason)
        {
            case 0u:
            case 1u:
                result = false;
                break;
            default:
                result = true;
                break;
        }
        return result;
    }

    /// <summary>
    /// The callback that RunDefaultDomainInitialization runs: it keeps a boxed value alive and
    /// returns 0.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe int NoOpDomainCallback(void* cookie)
    {
        GC.KeepAlive((object)int.MaxValue);
        return 0;
    }

    /// <summary>
    /// True if per-process initializers exist and have not run in the default domain, or if native
    /// ones exist, have not run and the startup state is still uninitialized.
    /// </summary>
    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool RequiresNativeInitialization()
    {
        int flag;
        if ((HasPerProcessInitializers() && !DefaultDomainPerProcessInitialized) || (HasNativeInitializers() && !DefaultDomainNativeInitialized && __scrt_current_native_startup_state == __scrt_native_startup_state.__scrt_uninitialized))
        {
            flag = 1;
        }
        else
        {
            flag = 0;
        }
        return (byte)flag != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool GetNativeInitializedFlag()
    {
        return NativeInitializedFromCctor;
    }

    /// <summary>
    /// Whether the image has per-process initializers. A C# build has no native initializer
    /// tables, and likewise no native ones (HasNativeInitializers).
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasPerProcessInitializers()
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasNativeInitializers()
    {
        return false;
    }

    /// <summary>
    /// Runs the default domain's start callback when initialization is needed. The broker itself
    /// runs in the default domain, so the callback runs here.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe void RunDefaultDomainInitialization()
    {
        if (RequiresNativeInitialization())
        {
            NoOpDomainCallback(null);
        }
    }

    /// <summary>
    /// The module's start: the default domain, the exit lists of the process and the domain, and
    /// the unload handler, in that order. The progress fields record how far it came.
    /// </summary>
    [SecurityCritical]
    internal static unsafe void InitializeModule(CrtImplementationDetails.LanguageSupport* self)
    {
        InitializeDefaultDomain(self);
        // The native stage only records flags; its progress goes to Started and then to Finished.
        NativeProgress = CrtImplementationDetails.Progress.Started;
        NativeInitialized = true;
        NativeInitializedFromCctor = true;
        NativeProgress = CrtImplementationDetails.Progress.Finished;
        PerProcessProgress = CrtImplementationDetails.Progress.Started;
        // Sets up the process exit list with 32 entries.
        _initatexit_m();
        PerProcessProgress = CrtImplementationDetails.Progress.Finished;
        PerAppDomainProgress = CrtImplementationDetails.Progress.Started;
        // Then the per-domain exit list.
        _initatexit_app_domain();
        PerAppDomainProgress = CrtImplementationDetails.Progress.Finished;
        // The unload handler is registered last, so a failure before it leaves no handler behind.
        InitializeUninitializer(self);
        // Marks the module as up; OnDomainUnload acts only after this.
        ModuleInitialized = 1;
    }

    /// <summary>
    /// The last module's end: the default domain's exit callback, run here as RunDefaultDomainInitialization runs the start.
    /// </summary>
    [SecurityCritical]
    internal static unsafe void UninitializeDefaultDomain()
    {
        DomainExitCallback(null);
    }

    /// <summary>
    /// Runs the per-domain list once: both pointers are nulled afterwards, so a second call finds
    /// nothing.
    /// </summary>
    [SecurityCritical]
    internal static unsafe void _app_exit_callback()
    {
        if (__onexitbegin_app_domain != null)
        {
            RunExitList(__onexitbegin_app_domain, __onexitend_app_domain);
            __onexitbegin_app_domain = null;
            __onexitend_app_domain = null;
        }
    }

    /// <summary>
    /// The same for the process list.
    /// </summary>
    [SecurityCritical]
    internal static unsafe void _exit_callback()
    {
        if (__onexitbegin_m != null)
        {
            RunExitList(__onexitbegin_m, __onexitend_m);
            __onexitbegin_m = null;
            __onexitend_m = null;
        }
    }

    /// <summary>
    /// Calls the functions of an exit list, whose begin and end are encoded, newest first, and
    /// frees the list.
    /// </summary>
    [SecurityCritical]
    internal static unsafe void RunExitList(delegate*<void>* begin, delegate*<void>* end)
    {
        delegate*<void>* first = (delegate*<void>*)DecodePointer((void*)begin);
        delegate*<void>* last = (delegate*<void>*)DecodePointer((void*)end);
        while ((nint)last > (nint)first)
        {
            // Entries are 4 bytes; walking from the end runs the newest registration first.
            last = (delegate*<void>*)((nint)last - 4);
            delegate*<void> func = (delegate*<void>)*(int*)last;
            // Null entries are skipped.
            if (func != null)
            {
                func();
            }
        }
        // The whole list block is freed from its decoded start.
        Marshal.FreeHGlobal(new IntPtr((void*)first));
    }

    /// <summary>
    /// The Reset functions each put one state field back to its default.
    /// </summary>
    internal static void ResetModuleInitialized()
    {
        ModuleInitialized = 0;
    }

    internal static void ResetUninitializeStarted()
    {
        UninitializeStarted = 0;
    }

    internal static void ResetNativeInitialized()
    {
        NativeInitialized = false;
    }

    internal static void ResetPerAppDomainProgress()
    {
        PerAppDomainProgress = default(CrtImplementationDetails.Progress);
    }

    internal static void ResetPerProcessProgress()
    {
        PerProcessProgress = default(CrtImplementationDetails.Progress);
    }

    internal static void ResetVtablesProgress()
    {
        VtablesProgress = default(CrtImplementationDetails.Progress);
    }

    internal static void ResetNativeProgress()
    {
        NativeProgress = default(CrtImplementationDetails.Progress);
    }

    [SecuritySafeCritical]
    internal static unsafe void InitializeDefaultDomain(CrtImplementationDetails.LanguageSupport* self)
    {
        // Each start stage first stores its own failure message; if the stage throws,
        // InitializeLanguageSupport reports the last message stored.
        SetErrorMessage((StringGcRoot*)self, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        RunDefaultDomainInitialization();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void InitializeUninitializer(CrtImplementationDetails.LanguageSupport* self)
    {
        SetErrorMessage((StringGcRoot*)self, "The C++ module failed to load during registration for the unload events.\n");
        RegisterModuleUninitializer(new EventHandler(OnDomainUnload));
    }

    [SecurityCritical]
    internal static void RunAppExitCallbacks()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Runs the per-domain exit list. The process-wide C runtime is shut down only if this module
    /// started it, and the start flags are cleared so a later load starts again.
    /// </summary>
    [SecurityCritical]
    internal static unsafe int DomainExitCallback(void* cookie)
    {
        _exit_callback();
        DefaultDomainPerProcessInitialized = false;
        if (DefaultDomainNativeFromCctor)
        {
            _cexit();
            __scrt_current_native_startup_state = __scrt_native_startup_state.__scrt_uninitialized;
            DefaultDomainNativeFromCctor = false;
        }
        DefaultDomainNativeInitialized = false;
        return 0;
    }

    /// <summary>
    /// The exchange guarantees teardown runs once even if unload is signalled twice. Only the last
    /// module to leave, when the counter reaches zero, runs the process-wide cleanup.
    /// </summary>
    [SecurityCritical]
    [PrePrepareMethod]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static void OnDomainUnload(object sender, EventArgs args)
    {
        if (ModuleInitialized != 0 && Interlocked.Exchange(ref UninitializeStarted, 1) == 0)
        {
            bool lastModule = Interlocked.Decrement(ref AllDomainsCount) == 0;
            RunAppExitCallbacks();
            if (lastModule)
            {
                UninitializeDefaultDomain();
            }
        }
    }

    /// <summary>
    /// Undoes the module count after a failed load. An exception during cleanup is wrapped together
    /// with the original one rather than hiding it.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void CleanupAfterLoadFailure(CrtImplementationDetails.LanguageSupport* self, System.Exception innerException)
    {
        try
        {
            bool lastModule = Interlocked.Decrement(ref AllDomainsCount) == 0;
            RunAppExitCallbacks();
            if (lastModule)
            {
                UninitializeDefaultDomain();
            }
        }
        catch (System.Exception nestedException)
        {
            ThrowNestedModuleLoadException(innerException, nestedException);
        }
        catch
        {
            ThrowNestedModuleLoadException(innerException, null);
        }
    }

    /// <summary>
    /// Allocates the handle that holds the stage message, with no target at first.
    /// </summary>
    [SecurityCritical]
    internal static unsafe CrtImplementationDetails.LanguageSupport* ConstructLanguageSupport(CrtImplementationDetails.LanguageSupport* self)
    {
        AllocErrorMessage((StringGcRoot*)self);
        return self;
    }

    /// <summary>
    /// Frees that handle; _wWinMainCRTStartup calls this in a finally.
    /// </summary>
    [SecurityCritical]
    internal static unsafe void DestroyLanguageSupport(CrtImplementationDetails.LanguageSupport* self)
    {
        FreeErrorMessage((StringGcRoot*)self);
    }

    /// <summary>
    /// The counter is raised inside a finally block so a thread abort cannot split the increment
    /// from setting countIncremented. Cleanup then runs only if the count was really taken.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void InitializeLanguageSupport(CrtImplementationDetails.LanguageSupport* self)
    {
        bool countIncremented = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            // The general message stands until InitializeModule's stages replace it.
            SetErrorMessage((StringGcRoot*)self, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref AllDomainsCount);
                countIncremented = true;
            }
            InitializeModule(self);
        }
        catch (System.Exception ex)
        {
            if (countIncremented)
            {
                CleanupAfterLoadFailure(self, ex);
            }
            // The message of the last stage entered becomes the text of the thrown exception, with
            // the original exception inside.
            ThrowModuleLoadException(GetErrorMessage((StringGcRoot*)self), ex);
        }
        catch
        {
            if (countIncremented)
            {
                CleanupAfterLoadFailure(self, null);
            }
            ThrowModuleLoadException(GetErrorMessage((StringGcRoot*)self), (System.Exception)null);
        }
    }

    [SecuritySafeCritical]
    internal static unsafe string GetErrorMessage(StringGcRoot* self)
    {
        nint handlePointer = new IntPtr(*(int*)self);
        GCHandle handle = (GCHandle)handlePointer;
        return (string)handle.Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe StringGcRoot* SetErrorMessage(StringGcRoot* self, string t)
    {
        nint handlePointer = new IntPtr(*(int*)self);
        GCHandle handle = (GCHandle)handlePointer;
        handle.Target = (object)t;
        return self;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeErrorMessage(StringGcRoot* self)
    {
        nint handlePointer = new IntPtr(*(int*)self);
        GCHandle handle = (GCHandle)handlePointer;
        handle.Free();
        *(int*)self = 0;
    }

    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe StringGcRoot* AllocErrorMessage(StringGcRoot* self)
    {
        // The handle starts with a null target; SetErrorMessage fills it.
        IntPtr handlePointer = (IntPtr)GCHandle.Alloc((object)null);
        *(int*)self = (int)handlePointer.ToPointer();
        return self;
    }

    /// <summary>
    /// Returns 0 (keep searching) for any record that is not a C++ exception. For a C++ exception
    /// it publishes the record and its context as the current exception, then terminates.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [SecurityPermission(SecurityAction.Assert, UnmanagedCode = true)]
    internal static unsafe int CppExceptionFilter(_EXCEPTION_POINTERS* pExPtrs)
    {
        EHExceptionRecord* record = (EHExceptionRecord*)*(int*)pExPtrs;
        // The first word of the record is its exception code.
        if (*(int*)record != -529697949)
        {
            return 0;
        }
        *(int*)__current_exception() = (int)record;
        // The context record is the second word of the exception pointers.
        int context = *(int*)((nint)pExPtrs + 4);
        *(int*)__current_exception_context() = context;
        terminate();
        return 0;
    }

    /// <summary>
    /// The int count form converts the count to uint and forwards.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    internal static unsafe void __ehvec_dtor(void* ptr, uint size, int count, delegate*<void*, void> destructor)
    {
        __ehvec_dtor(ptr, size, (uint)count, destructor);
    }

    /// <summary>
    /// Destroys count elements of size bytes, the last one first.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    internal static unsafe void __ehvec_dtor(void* ptr, uint size, uint count, delegate*<void*, void> destructor)
    {
        // Starts one past the last element. With size 8 and count 3, the destructor sees offsets
        // 16, 8 and 0.
        ptr = (void*)((nint)ptr + (int)(size * count));
        while (count != 0u)
        {
            ptr = (void*)((nint)ptr - (int)size);
            destructor(ptr);
            count--;
        }
    }

    /// <summary>
    /// Returns the GCHandle boxed, or null when no lock handle exists.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe ValueType GetLockHandle()
    {
        if (LockHandle != null)
        {
            nint handlePointer = new IntPtr(LockHandle);
            return (ValueType)GCHandle.FromIntPtr(handlePointer);
        }
        return null;
    }

    /// <summary>
    /// Stores the new handle as a raw pointer in LockHandle.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void AllocLockHandle(object value)
    {
        LockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static object GetLockObject()
    {
        ValueType handle = GetLockHandle();
        object result = (handle != null) ? ((GCHandle)handle).Target : null;
        return result;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeLockHandle()
    {
        ValueType handle = GetLockHandle();
        if (handle != null)
        {
            ((GCHandle)handle).Free();
            // Cleared so IsLockInitialized reports no lock.
            LockHandle = null;
        }
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void SetLockObject(object value)
    {
        LockHandle = null;
        AllocLockHandle(value);
    }

    /// <summary>
    /// True while a lock object exists.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLockInitialized()
    {
        int flag;
        if (GetLockObject() == null)
        {
            flag = 0;
        }
        else
        {
            flag = 1;
        }
        return (byte)flag != 0;
    }

    /// <summary>
    /// Creates the lock object on the first reference. Each InitializeLock must be matched by one
    /// UninitializeLock, and the lock is dropped when the count returns to zero.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void AddLockRef()
    {
        if (!IsLockInitialized())
        {
            SetLockObject(new object());
            LockRefCount = 0;
        }
        LockRefCount = LockRefCount + 1;
    }

    /// <summary>
    /// Frees the lock handle when the last reference goes.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ReleaseLockRef()
    {
        LockRefCount = LockRefCount - 1;
        if (LockRefCount == 0)
        {
            FreeLockHandle();
        }
    }

    /// <summary>
    /// Monitor.Enter on the lock object, which must exist.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void EnterLock()
    {
        Monitor.Enter(GetLockObject());
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ExitLock()
    {
        Monitor.Exit(GetLockObject());
    }

    /// <summary>
    /// Returns false without locking when no lock exists, so callers must check the result before
    /// assuming exclusion.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
        bool result = false;
        if (IsLockInitialized())
        {
            EnterLock();
            result = true;
        }
        return result;
    }

    /// <summary>
    /// The matching exit; false when no lock exists.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        bool result = false;
        if (IsLockInitialized())
        {
            ExitLock();
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Takes a reference and reports whether a lock now exists.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool InitializeLock()
    {
        AddLockRef();
        return IsLockInitialized();
    }

    /// <summary>
    /// Drops one reference.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void UninitializeLock()
    {
        ReleaseLockRef();
    }

    /// <summary>
    /// Appends func to an encoded pointer list. It returns 0 on success and -1 for a null func, a
    /// missing lock or a failed allocation. The begin and end pointers are kept encoded and are
    /// decoded only while the lock is held.
    /// </summary>
    [SecurityCritical]
    internal static unsafe int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e)
    {
        // registered stays null unless func is stored, which decides the result.
        delegate*<void> registered = null;
        if (func == null)
        {
            return -1;
        }
        // Without a lock nothing is registered and the result is -1.
        if (TryEnterLock())
        {
            try
            {
                try
                {
                    delegate*<void>* begin = (delegate*<void>*)DecodePointer((void*)*(int*)__ponexitbegin_e);
                    delegate*<void>* end = (delegate*<void>*)DecodePointer((void*)*(int*)__ponexitend_e);
                    // Bytes in use; divided by 4, the entry count.
                    int usedBytes = (int)((nint)end - (nint)begin);
                    // The list is full when used entries reach size - 1, so it grows one entry
                    // before the end.
                    if ((uint)(*(int*)__pexit_list_size - 1) < (uint)usedBytes >> 2)
                    {
                        try
                        {
                            // Grows by the current size, at most 2048 bytes (512 entries). For
                            // example, 32 entries (128 bytes) become 64.
                            uint currentBytes = (uint)(*(int*)__pexit_list_size * 4);
                            uint growBytes;
                            if (currentBytes < 2048u)
                            {
                                growBytes = currentBytes;
                            }
                            else
                            {
                                growBytes = 2048u;
                            }
                            // ReAllocHGlobal may move the block, so end is rebuilt from the byte
                            // count in use.
                            IntPtr newBlock = Marshal.ReAllocHGlobal(new IntPtr((void*)begin), new IntPtr((int)(currentBytes + growBytes)));
                            end = (delegate*<void>*)((nint)newBlock.ToPointer() + usedBytes);
                            begin = (delegate*<void>*)newBlock.ToPointer();
                            uint listSize = (uint)(*(int*)__pexit_list_size);
                            uint growEntries;
                            // Entry growth is also capped at 512, matching 2048 bytes.
                            if (512u < listSize)
                            {
                                growEntries = 512u;
                            }
                            else
                            {
                                growEntries = listSize;
                            }
                            *(int*)__pexit_list_size = (int)(listSize + growEntries);
                        }
                        catch (OutOfMemoryException)
                        {
                            // If the larger grow fails, it retries with just 4 more entries. A
                            // failure there too leaves registered null and returns -1.
                            IntPtr newBlock = Marshal.ReAllocHGlobal(new IntPtr((void*)begin), new IntPtr(*(int*)__pexit_list_size * 4 + 16));
                            // end keeps its offset from the old begin in the moved block.
                            end = (delegate*<void>*)((nint)newBlock.ToPointer() - (nint)begin + (nint)end);
                            begin = (delegate*<void>*)newBlock.ToPointer();
                            *(int*)__pexit_list_size = *(int*)__pexit_list_size + 4;
                        }
                    }
                    *(int*)end = (int)func;
                    end = (delegate*<void>*)((nint)end + 4);
                    registered = func;
                    *(int*)__ponexitbegin_e = (int)EncodePointer((void*)begin);
                    *(int*)__ponexitend_e = (int)EncodePointer((void*)end);
                }
                catch (OutOfMemoryException)
                {
                }
            }
            finally
            {
                // The lock is released even when a reallocation throws.
                TryExitLock();
            }
            // Success only when func was stored.
            if (registered != null)
            {
                return 0;
            }
        }
        return -1;
    }

    /// <summary>
    /// Starts the list with 128 bytes, that is 32 four-byte entries, and begin equal to end
    /// (empty). It returns 0 if the lock could not be set up.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe int _initatexit_m()
    {
        int result = 0;
        if (InitializeLock())
        {
            // 128 bytes, 32 entries, with begin equal to end.
            IntPtr block = Marshal.AllocHGlobal(128);
            __onexitbegin_m = (delegate*<void>*)EncodePointer(block.ToPointer());
            __onexitend_m = __onexitbegin_m;
            __exit_list_size = 32u;
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// Same start-up as _initatexit_m for the per-domain list, but it reports success even when the
    /// lock could not be created.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_app_domain()
    {
        if (InitializeLock())
        {
            IntPtr block = Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(block.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32u;
        }
        return 1;
    }

    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// Treats the value as a metadata token of this module and resolves it to a callable pointer.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
    {
        IntPtr functionPointer;
        RuntimeMethodHandle methodHandle;
        ModuleHandle moduleHandle = GetThisModuleHandle();
        // Resolves the token in this module; the value passed in is the token itself, not an
        // address.
        methodHandle = moduleHandle.ResolveMethodHandle((int)methodToken);
        functionPointer = methodHandle.GetFunctionPointer();
        return (delegate*<void*>)functionPointer.ToPointer();
    }
}
