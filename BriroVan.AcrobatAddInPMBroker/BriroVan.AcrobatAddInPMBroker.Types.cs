/*
 * Relays the server's per-document events to the user and to the plug-in, and declares the native
 * types that Module1 works on through pointers as sized layouts without fields. A NativeMethods
 * handler first copies any string it is handed into a managed string and releases the native copy.
 * It then either shows a message box or reaches the plug-in through its frame window: Notify posts
 * a registered message and returns at once, while Ask sends one and waits up to a second for the
 * reply. The window and the message ids are looked up again on each call, so nothing is cached
 * between events, and off Windows no window is found. CustomTimer carries each timer's context to
 * its elapsed handler, and ModuleUninitializer runs the registered unload handlers once, newest
 * first.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows.Forms;
using BriroVan.OfficeCommon.Resources.Resources;
using BriroVan.OI.OfficeCommon;
using BriroVan.ServerCommunication;

// The types the broker's files use and do not hold. Module1 reaches the native ones only through
// pointers and byte offsets, so each is declared with its x86 size and no fields. Sizes follow the
// offsets Module1 uses; a size of 1 marks an empty C++ type (allocators, tags).

/// <summary>
/// The native half of the integration, one per document. Offsets (x86): the auto_gcroot of the
/// managed wrapper at 0, the language at 8, state words at 12 to 60 that the constructor zeroes,
/// and the document path, which the Init service copies in before construction.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4160)]
[NativeCppClass]
public unsafe struct BriroVanIntegrationWrapper
{
    /// <summary>
    /// The 16 ints cover bytes 0 to 63: the gcroot word at 0, the language at 8 and the state words
    /// through offset 60. With strPath after them, 64 + 2048 × 2 = 4160 bytes, the Size above, so
    /// changing either array's length moves every offset Module1 uses after it.
    /// </summary>
    private fixed int state[16];
    /// <summary>
    /// Holds 2048 UTF-16 units from byte 64, the same 4096 bytes as Chars2048.
    /// </summary>
    public fixed ushort strPath[2048];
}

/// <summary>
/// One link of the working paper, as the plug-in reads it. The array and its strings are
/// LocalAlloc memory (Marshal.AllocHGlobal), released by the service with LocalFree.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct UnHyperlinkData
{
    /// <summary>
    /// A zero-terminated UTF-16 string. JumpToItemInDocument reads it up to that zero and compares
    /// it with ordinal equality, so case and every character must match.
    /// </summary>
    public ushort* linkGuid;
    public ushort* label;
    /// <summary>
    /// Stored as the enum's int value, so the native side reads the member's number, 0 to 7, not
    /// its name.
    /// </summary>
    public MIMENO_WorkflowState workflowState;
}

/// <summary>
/// Members take 0 through 7 in declaration order, with None as 0, so zeroed memory reads as None.
/// Inserting or reordering members shifts the numbers the plug-in reads.
/// </summary>
public enum MIMENO_WorkflowState
{
    MIMENO_WorkflowState_None,
    MIMENO_WorkflowState_NotStarted,
    MIMENO_WorkflowState_InProgress,
    MIMENO_WorkflowState_Completed,
    MIMENO_WorkflowState_Implemented,
    MIMENO_WorkflowState_Reviewed,
    MIMENO_WorkflowState_Closed,
    MIMENO_WorkflowState_Issued
}

/// <summary>
/// The native functions the managed wrapper calls, under the names it uses: the timer handlers and
/// _wcsdup are Module1's. The server's events about the document (IsBlocked to SaveAck): what the
/// broker can show, it shows; the rest it posts to the plug-in's window, or asks it, as registered
/// window messages. Each takes over the string copies it is given.
/// </summary>
internal static unsafe class NativeMethods
{
    /// <summary>
    /// Each delegate is created once, at type initialization, and is reused wherever a timer's
    /// Elapsed event is wired to it. Both point at Module1's handlers.
    /// </summary>
    internal static readonly ElapsedEventHandler OnTrackSavedFlagTimerElapsed = Module1.OnTrackSavedFlagTimerElapsed;
    internal static readonly ElapsedEventHandler OnHeartbeatTimerElapsed = Module1.OnHeartbeatTimerElapsed;

    /// <summary>
    /// Mono mend: the C runtime's _wcsdup is Windows-only; elsewhere the copy comes from
    /// Marshal.StringToHGlobalUni.
    /// </summary>
    internal static ushort* _wcsdup(ushort* source)
    {
        // Both branches read up to the source's terminating zero. The heap that holds the copy
        // depends on the platform, so a copy made here must go back through free below, which
        // makes the same test and so picks the matching release.
        return Environment.OSVersion.Platform == PlatformID.Win32NT ? Module1._wcsdup(source) : (ushort*)Marshal.StringToHGlobalUni(new string((char*)source));
    }

    /// <summary>
    /// Releases a _wcsdup copy. Mono mend: off Windows the copy is Marshal.StringToHGlobalUni's.
    /// </summary>
    internal static void free(ushort* copy)
    {
        // Uses the same platform test as _wcsdup, so CRT copies meet the CRT free and
        // StringToHGlobalUni copies meet FreeHGlobal.
        if (Environment.OSVersion.Platform == PlatformID.Win32NT) Module1.free(copy); else Marshal.FreeHGlobal((IntPtr)copy);
    }

    /// <summary>
    /// The window that hears the broker's notices and questions: the frame of the Acrobat that the
    /// plug-in runs in. Window handles exist only on Windows; elsewhere there is none.
    /// </summary>
    private static HWND__* PlugInWindow()
    {
        // Returning null here is what makes Notify return false, Ask return 0 and Show open a box
        // without an owner off Windows.
        if (Environment.OSVersion.Platform != PlatformID.Win32NT)
        {
            return null;
        }
        // fixed pins the literal for the duration of the call. A null window name lets any title
        // match, so the first top-level window of that class is taken; with none open FindWindowW
        // returns null, and callers act as if there were no window to tell.
        fixed (char* frameClass = "AcrobatSDIWindow") return Module1.FindWindowW((ushort*)frameClass, null);
    }

    /// <summary>
    /// The broker's registered window message "BriroVanPMBroker.&lt;name&gt;", which the plug-in
    /// registers too.
    /// </summary>
    private static uint Message(string name)
    {
        // RegisterWindowMessageW gives every process in the session the same id for the same text,
        // so both sides agree on ids without sharing constants. For example, Notify("SaveAck")
        // posts the id registered for "BriroVanPMBroker.SaveAck".
        fixed (char* text = "BriroVanPMBroker." + name) return Module1.RegisterWindowMessageW((ushort*)text);
    }

    /// <summary>
    /// Posts the plug-in's window a notice, with a value; false when there is no window to tell.
    /// </summary>
    private static bool Notify(string name, uint value = 0u)
    {
        // Looked up on each call, so a window opened or closed since the last notice is picked up.
        HWND__* window = PlugInWindow();
        // The && skips PostMessageW when there is no window. PostMessageW only queues the message,
        // so true means queued, not handled; the value travels as wParam and lParam is always 0.
        return window != null && Module1.PostMessageW(window, Message(name), value, 0) != 0;
    }

    /// <summary>
    /// The plug-in's window's answer to a question: -1 when it does not answer within a second
    /// (Acrobat hangs), 0 when there is no window.
    /// </summary>
    internal static int Ask(string question)
    {
        // With a null window the send is skipped entirely, answer stays at 0 and that 0 is
        // returned.
        HWND__* window = PlugInWindow();
        uint answer = 0u;
        // SMTO_ABORTIFHUNG
        if (window != null && Module1.SendMessageTimeoutW(window, Message(question), 0u, 0, 2u, 1000u, &answer) == 0)
        {
            return -1;
        }
        // The window's reply is reinterpreted as an int, so a reply of 1 returns 1.
        return (int)answer;
    }

    /// <summary>
    /// Shows the user a message over Acrobat's window, as the Office add-ins show theirs; an empty
    /// one is not shown.
    /// </summary>
    internal static DialogResult Show(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
    {
        // Null and empty text both return None before any window lookup, so callers that compare
        // the result with OK, as ClipboardEmpty does, get false.
        if (string.IsNullOrEmpty(message))
        {
            return DialogResult.None;
        }
        HWND__* window = PlugInWindow();
        // WindowWrapper presents the raw handle as the box's owner; without a window the owner is
        // null. MessageBox.Show is modal and blocks this thread until the user closes the box.
        return MessageBox.Show(window == null ? null : new WindowWrapper((IntPtr)window), message, caption, buttons, icon);
    }

    /// <summary>
    /// Whether Acrobat can't take the server's request now: its window does not answer, or answers
    /// that it is blocked.
    /// </summary>
    internal static bool IsBlocked(BriroVanIntegrationWrapper* self, BriroVanIntegrationWrapper* wrapper)
    {
        // Any nonzero answer counts as blocked: -1 from a hung or silent window, or any nonzero
        // reply. No window gives 0, so off Windows this is always false.
        return Ask("IsBlocked") != 0;
    }

    /// <summary>
    /// The connection is ready: the plug-in is told, to read its buttons and links again. True
    /// when it was told, and so may be updated.
    /// </summary>
    internal static bool ServerInitComplete(BriroVanIntegrationWrapper* self, BriroVanIntegrationWrapper* wrapper)
    {
        // Reports only whether the notice was queued, so false also covers a missing window.
        return Notify("ServerInitComplete");
    }

    /// <summary>
    /// The clipboard held nothing to paste: the user is told. True once they have read it.
    /// </summary>
    internal static bool ClipboardEmpty(BriroVanIntegrationWrapper* self, BriroVanIntegrationWrapper* wrapper)
    {
        // The text is the label looked up under "ClipboardEmpty". If that lookup yields null or
        // empty, no box appears and the result is false.
        return Show(OfficeBaseClass.GetLabelExStatic("ClipboardEmpty"), LocalizedResources.ConfirmationTitle, MessageBoxButtons.OK, MessageBoxIcon.Stop) == DialogResult.OK;
    }

    /// <summary>
    /// The server shows a link: the plug-in's window is told which one, by its index among the
    /// links that GetHyperlinkData hands out. False when the document has no such link.
    /// </summary>
    internal static bool JumpToItemInDocument(BriroVanIntegrationWrapper* self, BriroVanIntegrationWrapper* wrapper, ushort* linkGuid)
    {
        // Copied into a managed string before the free below, because the native pointer is not
        // read again after it is released.
        string guid = new string((char*)linkGuid);
        free(linkGuid);
        // The array and its strings become this method's to release. Every entry's two strings,
        // and then the array itself, are freed before it returns.
        int count = Module1.GetHyperlinkCountForWP(self);
        UnHyperlinkData* links = Module1.GetHyperlinksForWP(self);
        int found = -1;
        // The loop runs to count even after a match so that every entry is freed, and found < 0
        // keeps the first match when GUIDs repeat. Example: with three links whose second matches,
        // found becomes 1, all six strings and the array are freed, and wParam 1 is posted. With
        // no links the loop does not run and found stays -1.
        for (int index = 0; index < count; index++)
        {
            if (found < 0 && new string((char*)links[index].linkGuid) == guid)
            {
                found = index;
            }
            Marshal.FreeHGlobal((IntPtr)links[index].linkGuid);
            Marshal.FreeHGlobal((IntPtr)links[index].label);
        }
        // Released only after the loop, because links[index] reads from this array.
        Marshal.FreeHGlobal((IntPtr)links);
        // No match means no notice and a false result; a match whose notice cannot be queued also
        // returns false.
        return found >= 0 && Notify("JumpToItemInDocument", (uint)found);
    }

    /// <summary>
    /// A link was deleted, and has left the links: the plug-in's window is told, to read them
    /// again.
    /// </summary>
    internal static bool DeleteLinkInDocument(BriroVanIntegrationWrapper* self, BriroVanIntegrationWrapper* wrapper, ushort* linkGuid)
    {
        // The GUID is not read, only released, because the handler takes over its copy; the notice
        // carries no value.
        free(linkGuid);
        return Notify("DeleteLinkInDocument");
    }

    /// <summary>
    /// The server's answer to a check-out, as the Office add-ins take it: the please-wait window
    /// goes, a refusal's message is shown, and the plug-in's window is told (1: checked out).
    /// </summary>
    internal static void DocumentCheckedOut(BriroVanIntegrationWrapper* self, BriroVanIntegrationWrapper* wrapper, bool docWasCheckedOut, ushort* failureMessage)
    {
        // Hidden first, so the please-wait window is gone before the modal box below holds the
        // thread.
        Module1.HidePleaseWaitWindow(self);
        // Only a refusal shows text, and an empty refusal message shows nothing, by Show's rule.
        if (!docWasCheckedOut)
        {
            Show(new string((char*)failureMessage), LocalizedResources.ConfirmationTitle, MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }
        // Released on both branches, so the copy is freed whether or not it was shown. The notice
        // is posted only after any box has been closed.
        free(failureMessage);
        Notify("DocumentCheckedOut", docWasCheckedOut ? 1u : 0u);
    }

    /// <summary>
    /// Shows the server's text with the information icon, then releases the copy. An empty text
    /// shows nothing but is still released.
    /// </summary>
    internal static void ServerMessage(BriroVanIntegrationWrapper* self, BriroVanIntegrationWrapper* wrapper, ushort* message)
    {
        Show(new string((char*)message), LocalizedResources.ConfirmationTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
        free(message);
    }

    /// <summary>
    /// Like the three handlers below it, posts a notice with value 0 and ignores whether it was
    /// queued.
    /// </summary>
    internal static void DocumentCheckedIn(BriroVanIntegrationWrapper* self, BriroVanIntegrationWrapper* wrapper)
    {
        Notify("DocumentCheckedIn");
    }

    internal static void SetAddinFocus(BriroVanIntegrationWrapper* self, BriroVanIntegrationWrapper* wrapper)
    {
        Notify("SetAddinFocus");
    }

    internal static void SetBrowserFocus(BriroVanIntegrationWrapper* self, BriroVanIntegrationWrapper* wrapper)
    {
        Notify("SetBrowserFocus");
    }

    internal static void SaveAck(BriroVanIntegrationWrapper* self, BriroVanIntegrationWrapper* wrapper)
    {
        Notify("SaveAck");
    }
}

/// <summary>
/// A timer that carries what its elapsed handler works on: the native wrapper or the server
/// integration.
/// </summary>
public unsafe class CustomTimer : System.Timers.Timer
{
    /// <summary>
    /// Set only by the first constructor. A timer built with the second constructor keeps it null,
    /// so an elapsed handler must read the field that its constructor set.
    /// </summary>
    public BriroVanIntegrationWrapper* _tmIntegWrapperCustomTimer;
    /// <summary>
    /// Set only by the second constructor and null otherwise.
    /// </summary>
    public BriroVanIntegration _tmServerIntegration;

    /// <summary>
    /// interval is in milliseconds, as for System.Timers.Timer. The timer is created stopped and
    /// runs only once the caller enables or starts it.
    /// </summary>
    public CustomTimer(double interval, BriroVanIntegrationWrapper* tmIntegWrapper)
        : base(interval)
    {
        _tmIntegWrapperCustomTimer = tmIntegWrapper;
    }

    public CustomTimer(double interval, BriroVanIntegration tmServerIntegration)
        : base(interval)
    {
        _tmServerIntegration = tmServerIntegration;
    }
}

namespace std
{
    /// <summary>
    /// 24 bytes, six x86 words. The wide string and both strings' Val and Pair types have the same
    /// size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal struct NarrowString
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal struct WideString
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal struct NarrowStringVal
    {
        /// <summary>
        /// Explicit layout lets members overlap, as in a union. Its 16 bytes hold 16 narrow
        /// characters, or 8 wide ones in the wide string's copy below.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 16)]
        [NativeCppClass]
        internal struct _Bxty
        {
        }
    }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal struct WideStringVal
    {
        [StructLayout(LayoutKind.Explicit, Size = 16)]
        [NativeCppClass]
        internal struct _Bxty
        {
        }
    }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal struct NarrowStringPair
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal struct WideStringPair
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct CharAllocator
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct WideCharAllocator
    {
    }

    /// <summary>
    /// 12 bytes, three x86 words. Every vector type below, with its Val and Pair, has the same
    /// size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    [NativeCppClass]
    internal struct LongVector
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    [NativeCppClass]
    internal struct LongVectorVal
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    [NativeCppClass]
    internal struct LongVectorPair
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct LongAllocator
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    [NativeCppClass]
    internal struct ByteVector
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    [NativeCppClass]
    internal struct ByteVectorVal
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    [NativeCppClass]
    internal struct ByteVectorPair
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    [NativeCppClass]
    internal struct IntVector
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    [NativeCppClass]
    internal struct IntVectorVal
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    [NativeCppClass]
    internal struct IntVectorPair
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct IntAllocator
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    internal struct ByteIterator
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    internal struct ByteIteratorBase
    {
    }

    /// <summary>
    /// HandlerMap, its tree and the tree's Val, Pair and ComparePair types are all 8 bytes, two x86
    /// words.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct HandlerMap
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct HandlerTree
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct HandlerTreeVal
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct HandlerTreePair
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct HandlerTreeComparePair
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct IntLess
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct HandlerNodeAllocator
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal struct HandlerTreeNode
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    internal struct HandlerTreeIterator
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    internal struct HandlerTreeConstIterator
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    internal struct HandlerTreeUncheckedConstIterator
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct HandlerMapValue
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct HandlerTreeInsertResult
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct HandlerNodeHolderBase
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct HandlerNodeHolder
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    internal struct KeyTuple
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    internal struct KeyTupleVal
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct EmptyTuple
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct KeyIndexSequence
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct EmptyIndexSequence
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    [NativeCppClass]
    internal struct LongBackout
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    [NativeCppClass]
    internal struct IntBackout
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    [NativeCppClass]
    internal struct CharBackout
    {
    }

    /// <summary>
    /// 12 bytes, 4 more than the 8 of __std_exception_data. The exception types down to range_error
    /// share this size, and the system error types and ios_base's failure add 8 more, for 20.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    [NativeCppClass]
    internal struct exception
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    [NativeCppClass]
    internal struct bad_alloc
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    [NativeCppClass]
    internal struct bad_array_new_length
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    [NativeCppClass]
    internal struct bad_cast
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    [NativeCppClass]
    internal struct bad_weak_ptr
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    [NativeCppClass]
    internal struct bad_variant_access
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    [NativeCppClass]
    internal struct runtime_error
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    [NativeCppClass]
    internal struct range_error
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 20)]
    [NativeCppClass]
    internal struct _System_error
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 20)]
    [NativeCppClass]
    internal struct system_error
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct ios_base
    {
        [StructLayout(LayoutKind.Sequential, Size = 20)]
        [NativeCppClass]
        internal struct failure
        {
        }
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct exception_ptr
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct nothrow_t
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct piecewise_construct_t
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct _Container_base0
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct _Iterator_base0
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct _Iterator_base12
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct _Fake_allocator
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct _Fake_proxy_ptr_impl
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct _Exact_args_t
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct _One_then_variadic_args_t
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct _Zero_then_variadic_args_t
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct _Value_init_tag
    {
    }
}

namespace ipc
{
    /// <summary>
    /// The wire type and the multi type are both 56 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 56)]
    [NativeCppClass]
    internal struct WireType
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 56)]
    [NativeCppClass]
    internal struct MultiType
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct ByteArray
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    internal struct Encoder
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct Channel
    {
        /// <summary>
        /// 1184 bytes, 4 more than the 1180 of ArgList below.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 1184)]
        [NativeCppClass]
        internal struct RxHandler
        {
        }
    }

    [StructLayout(LayoutKind.Sequential, Size = 1180)]
    [NativeCppClass]
    internal struct ArgList
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 48)]
    [NativeCppClass]
    internal struct Decoder
    {
        /// <summary>
        /// Continue is 0, NeedMoreData 1, Error 2 and Done 3, in declaration order; the native code
        /// sees these numbers.
        /// </summary>
        internal enum Result
        {
            Continue,
            NeedMoreData,
            Error,
            Done
        }
    }

    /// <summary>
    /// Each invoker is an empty 1-byte type. They run from StopCLR to Init, the reverse of the
    /// order of the service types further below.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct StopCLRSvcInvoker
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct PleaseWaitSvcInvoker
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct DeleteLinkSvcInvoker
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct CopySvcInvoker
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct PasteSvcInvoker
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct AddNoteSvcInvoker
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct AddIssueSvcInvoker
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct ShowVersionMessageSvcInvoker
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct SetLanguageSvcInvoker
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct GetLabelSvcInvoker
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct GetStringSizeSvcInvoker
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct StopHeartbeatTimerSvcInvoker
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct StartHeartbeatTimerSvcInvoker
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct StopTrackSavedFlagTimerSvcInvoker
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct StartTrackSavedFlagTimerSvcInvoker
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct CheckInDocumentSvcInvoker
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct CheckOutDocumentSvcInvoker
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct GetIHaveDocCheckedOutSvcInvoker
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct GetGroupIdSvcInvoker
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct GetWorkpaperIdSvcInvoker
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct NavigateToLinkInBrowserSvcInvoker
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct GetHyperlinkDataSvcInvoker
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct GetHyperlinksForWPSvcInvoker
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct GetBtnStatus3SvcInvoker
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct GetBtnStatus2SvcInvoker
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct GetBtnTextSvcInvoker
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct ShutdownSvcInvoker
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct InitSvcInvoker
    {
    }
}

namespace WideCharArrays
{
    /// <summary>
    /// 4096 bytes hold 2048 UTF-16 units, the size of strPath; likewise 4000 bytes hold 2000 units
    /// and 512 bytes hold 256.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4096)]
    [NativeCppClass]
    internal struct Chars2048
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 4000)]
    [NativeCppClass]
    internal struct Chars2000
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 512)]
    [NativeCppClass]
    internal struct Chars256
    {
    }
}

namespace CrtImplementationDetails
{
    /// <summary>
    /// NotStarted is 0, Started 1 and Finished 2.
    /// </summary>
    internal enum Progress
    {
        NotStarted,
        Started,
        Finished
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    internal struct LanguageSupport
    {
    }

    internal class ThisModule
    {
    }

    [Serializable]
    internal class ModuleLoadException : Exception
    {
        public ModuleLoadException(string message)
            : base(message)
        {
        }

        public ModuleLoadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>
        /// A third exception beyond the message and inner exception, set by the constructor and
        /// replaceable afterwards.
        /// </summary>
        public Exception NestedException { get; set; }

        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
            : base(message, innerException)
        {
            NestedException = nestedException;
        }
    }

    /// <summary>
    /// Keeps the module's unload handlers and runs them, newest first, when the domain unloads or
    /// the process exits.
    /// </summary>
    internal class ModuleUninitializer : Stack
    {
        /// <summary>
        /// Created with the type, so the constructor and its two subscriptions run once per
        /// application domain.
        /// </summary>
        internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

        /// <summary>
        /// Private, so this static instance is the only one and every handler goes to it.
        /// </summary>
        private ModuleUninitializer()
        {
            // Both events reach the same handler. Whichever fires first empties the stack, so the
            // second finds Count at 0 and runs nothing.
            AppDomain.CurrentDomain.DomainUnload += SingletonDomainUnload;
            AppDomain.CurrentDomain.ProcessExit += SingletonDomainUnload;
        }

        internal void AddHandler(EventHandler handler)
        {
            // The instance itself is the lock, so pushes and the unload loop never interleave.
            lock (this)
            {
                Push(handler);
            }
        }

        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            lock (this)
            {
                // Pop takes the newest handler first: with A pushed before B, B runs and then A.
                // If a handler throws, the loop stops, and the handlers still on the stack stay
                // there until the other event fires.
                while (Count != 0)
                {
                    ((EventHandler)Pop())(source, arguments);
                }
            }
        }
    }
}

namespace g
{
    internal struct __clr_placement_new_t
    {
    }
}

namespace h
{
    internal struct __clr_placement_new_t
    {
    }
}

namespace i
{
    internal struct __clr_placement_new_t
    {
    }
}

namespace r
{
    internal struct __clr_placement_new_t
    {
    }
}

namespace msclr
{
    /// <summary>
    /// 4 bytes, one x86 word, the size of the slot at offset 0 of BriroVanIntegrationWrapper;
    /// ManagedWrapperGcRoot and StringGcRoot below have the same size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    internal struct auto_gcroot
    {
    }

    namespace interop.details
    {
        [StructLayout(LayoutKind.Sequential, Size = 4)]
        [NativeCppClass]
        internal struct char_buffer
        {
        }
    }
}

/// <summary>
/// Uninitialized is 0, initializing 1 and initialized 2, in declaration order.
/// </summary>
internal enum __scrt_native_startup_state
{
    __scrt_uninitialized,
    __scrt_initializing,
    __scrt_initialized
}

[StructLayout(LayoutKind.Sequential, Size = 12)]
[NativeCppClass]
internal struct SandboxPIServer
{
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct Context
    {
    }
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct SandboxPIServiceManager
{
}

[StructLayout(LayoutKind.Sequential, Size = 20)]
[NativeCppClass]
internal struct PipeTransportWithMessagePump
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct PipeWinWithMessagePump
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct MessageHandler
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct BadMessageRecv
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct MsgDispatch
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct ServiceHandler
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct HINSTANCE__
{
}

/// <summary>
/// Only pointers to it are used. NativeMethods passes them to Module1 and WindowWrapper and
/// compares them with null, never reading through them.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct HWND__
{
}

/// <summary>
/// 28 bytes, seven x86 words, the size of a Win32 MSG on x86.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct tagMSG
{
}

/// <summary>
/// 16 bytes, the size of any GUID.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct _GUID
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct tagVARIANT
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct _bstr_t
{
}

/// <summary>
/// 16 bytes, the same as tagVARIANT above it.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct _variant_t
{
}

/// <summary>
/// 12 bytes, the x86 size of SECURITY_ATTRIBUTES: its length, its descriptor pointer and its
/// inherit flag.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 12)]
[NativeCppClass]
internal struct _SECURITY_ATTRIBUTES
{
}

/// <summary>
/// Two x86 pointers, 8 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct _EXCEPTION_POINTERS
{
}

[StructLayout(LayoutKind.Sequential, Size = 32)]
[NativeCppClass]
internal struct EHExceptionRecord
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct _s__ThrowInfo
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct __std_exception_data
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct ICLRMetaHost
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct ICLRRuntimeInfo
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct ICLRRuntimeHost
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct ManagedWrapperGcRoot
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct StringGcRoot
{
}

// The 28 services, each a handler the service manager maps to its message id, and their argument
// readers (the SDK's parameter converters), one per service in the same order.

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct BriroVanPMBrokerInitSvc
{
}

/// <summary>
/// Every service type is 8 bytes, two x86 words, against 4 for each argument reader below.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct BriroVanPMBrokerShutdownSvc
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct BriroVanPMBrokerGetBtnTextSvc
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct BriroVanPMBrokerGetBtnStatus2Svc
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct BriroVanPMBrokerGetBtnStatus3Svc
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct BriroVanPMBrokerGetHyperlinksForWPSvc
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct BriroVanPMBrokerGetHyperlinkDataSvc
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct BriroVanPMBrokerNavigateToLinkInBrowserSvc
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct BriroVanPMBrokerGetWorkpaperIdSvc
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct BriroVanPMBrokerGetGroupIdSvc
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct BriroVanPMBrokerGetIHaveDocCheckedOutSvc
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct BriroVanPMBrokerCheckOutDocumentSvc
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct BriroVanPMBrokerCheckInDocumentSvc
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct BriroVanPMBrokerStartTrackSavedFlagTimerSvc
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct BriroVanPMBrokerStopTrackSavedFlagTimerSvc
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct BriroVanPMBrokerStartHeartbeatTimerSvc
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct BriroVanPMBrokerStopHeartbeatTimerSvc
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct BriroVanPMBrokerGetStringSizeSvc
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct BriroVanPMBrokerGetLabelSvc
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct BriroVanPMBrokerSetLanguageSvc
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct BriroVanPMBrokerShowVersionMessageSvc
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct BriroVanPMBrokerAddIssueSvc
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct BriroVanPMBrokerAddNoteSvc
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct BriroVanPMBrokerPasteSvc
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct BriroVanPMBrokerCopySvc
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct BriroVanPMBrokerDeleteLinkSvc
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct BriroVanPMBrokerPleaseWaitSvc
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct BriroVanPMBrokerStopCLRSvc
{
}

/// <summary>
/// Each reader is 4 bytes, one word. The readers follow the order of the services, with Init first
/// and StopCLR last.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct InitSvcArgs
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct ShutdownSvcArgs
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct GetBtnTextSvcArgs
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct GetBtnStatus2SvcArgs
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct GetBtnStatus3SvcArgs
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct GetHyperlinksForWPSvcArgs
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct GetHyperlinkDataSvcArgs
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct NavigateToLinkInBrowserSvcArgs
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct GetWorkpaperIdSvcArgs
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct GetGroupIdSvcArgs
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct GetIHaveDocCheckedOutSvcArgs
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct CheckOutDocumentSvcArgs
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct CheckInDocumentSvcArgs
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct StartTrackSavedFlagTimerSvcArgs
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct StopTrackSavedFlagTimerSvcArgs
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct StartHeartbeatTimerSvcArgs
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct StopHeartbeatTimerSvcArgs
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct GetStringSizeSvcArgs
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct GetLabelSvcArgs
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct SetLanguageSvcArgs
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct ShowVersionMessageSvcArgs
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct AddIssueSvcArgs
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct AddNoteSvcArgs
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct PasteSvcArgs
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct CopySvcArgs
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct DeleteLinkSvcArgs
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct PleaseWaitSvcArgs
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct StopCLRSvcArgs
{
}
