// Part of the Office stand-ins: the host's UI thread, on which the Excel and Word stand-ins run calls
// from other threads, as COM runs them on the Office application's thread.
using System;
using System.Threading;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// Made on the host's UI thread, which it then stands for.
    /// </summary>
    internal class UiThread
    {
        private readonly SynchronizationContext _context = SynchronizationContext.Current;
        private readonly Thread _thread = Thread.CurrentThread;

        public bool IsCurrent => Thread.CurrentThread == _thread;

        /// <summary>
        /// Runs an action on the UI thread and returns once it has run; what it throws is thrown here.
        /// </summary>
        public void Run(Action action)
        {
            if (_context == null || SynchronizationContext.Current == _context)
            {
                action();
                return;
            }
            Exception failure = null;
            _context.Send(state =>
            {
                try { action(); }
                catch (Exception e) { failure = e; }
            }, null);
            if (failure != null) throw failure;
        }
    }
}
