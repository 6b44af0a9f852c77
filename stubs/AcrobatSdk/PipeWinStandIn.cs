// STAND-IN for the Acrobat plug-in broker SDK's pipe class (PipeWinWithMessagePump), which is not
// served: only the members that the broker calls, written from those calls. The pipe object is the
// 8 bytes that the broker gives it: the pipe handle (-1 while none), then a GCHandle of the stream
// that reads and writes the pipe. While it waits for the plug-in it dispatches the thread's window
// messages, as the class's name says. Windows only (a pipe handle from CreateNamedPipeW).
using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

internal sealed unsafe class PipeWinStandIn
{
    private readonly NamedPipeServerStream _stream;
    private readonly byte[] _received = new byte[4096];
    private GCHandle _pinned;

    private PipeWinStandIn(NamedPipeServerStream stream)
    {
        _stream = stream;
        _pinned = GCHandle.Alloc(_received, GCHandleType.Pinned);
    }

    internal static PipeWinWithMessagePump* Construct(PipeWinWithMessagePump* self)
    {
        *(int*)self = -1;
        *(int*)((nint)self + 4) = 0;
        return self;
    }

    /// <summary>
    /// Takes over the pipe (an overlapped one); as its server end, waits until the plug-in has
    /// connected. False when the pipe can't be used.
    /// </summary>
    internal static bool Open(PipeWinWithMessagePump* self, void* pipe, bool server)
    {
        try
        {
            var stream = new NamedPipeServerStream(PipeDirection.InOut, true, !server, new SafePipeHandle((IntPtr)pipe, true));
            *(int*)self = (int)pipe;
            *(int*)((nint)self + 4) = (int)GCHandle.ToIntPtr(GCHandle.Alloc(new PipeWinStandIn(stream)));
            if (server)
            {
                stream.EndWaitForConnection(Wait(stream.BeginWaitForConnection(null, null)));
            }
            return true;
        }
        catch (IOException)
        {
            return false;
        }
    }

    internal static bool Write(PipeWinWithMessagePump* self, void* buffer, uint size)
    {
        byte[] data = new byte[size];
        Marshal.Copy((IntPtr)buffer, data, 0, data.Length);
        NamedPipeServerStream stream = Of(self)._stream;
        try
        {
            stream.EndWrite(Wait(stream.BeginWrite(data, 0, data.Length, null, null)));
            return true;
        }
        catch (IOException)
        {
            return false;
        }
    }

    /// <summary>
    /// Waits for the plug-in's next bytes and returns them (valid until the next call), or null
    /// once the plug-in has closed its end.
    /// </summary>
    internal static sbyte* Receive(PipeWinWithMessagePump* self, uint* size)
    {
        PipeWinStandIn pipe = Of(self);
        try
        {
            *size = (uint)pipe._stream.EndRead(Wait(pipe._stream.BeginRead(pipe._received, 0, pipe._received.Length, null, null)));
        }
        catch (IOException)
        {
            *size = 0u;
        }
        return *size == 0u ? null : (sbyte*)pipe._pinned.AddrOfPinnedObject();
    }

    /// <summary>
    /// Closes the pipe and lets its stream go.
    /// </summary>
    internal static void Destroy(PipeWinWithMessagePump* self)
    {
        if (*(int*)((nint)self + 4) != 0)
        {
            GCHandle handle = GCHandle.FromIntPtr((IntPtr)(*(int*)((nint)self + 4)));
            PipeWinStandIn pipe = (PipeWinStandIn)handle.Target;
            pipe._stream.Dispose();
            pipe._pinned.Free();
            handle.Free();
        }
        Construct(self);
    }

    private static PipeWinStandIn Of(PipeWinWithMessagePump* self)
    {
        return (PipeWinStandIn)GCHandle.FromIntPtr((IntPtr)(*(int*)((nint)self + 4))).Target;
    }

    private static IAsyncResult Wait(IAsyncResult pending)
    {
        void* handle = (void*)pending.AsyncWaitHandle.SafeWaitHandle.DangerousGetHandle();
        Module1.WaitDispatchingMessages(1u, &handle);
        return pending;
    }
}
