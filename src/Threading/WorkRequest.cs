/*
 * Describes one unit of work for a thread pool: the delegate to run with either a single argument
 * or an argument array, a state that starts at PENDING, start and working timestamps, and a
 * ThreadInfo captured at creation from the four propagate flags. Cancel is the only state change
 * made in this class, and it is atomic.
 */
using System;
using System.Threading;

namespace BRIMEBEX.Threading
{
    /// <summary>
    /// Represents an individual work unit to be performed by a ThreadPool's thread.
    /// </summary>
    public class WorkRequest : IWorkRequest
    {
        //
        // State of this WorkRequest
        //
        internal const int PENDING = 0;
        internal const int PROCESSED = 1;
        internal const int CANCELLED = 2;

        //
        // Required by ThreadPool
        //
        public Delegate targetProc;
        internal object procArg;
        internal object[] procArgs;
        public DateTime timeStampStarted;
        public DateTime workingTime;
        public ThreadInfo threadInfo;
        public int state = WorkRequest.PENDING;


        public WorkRequest(WorkRequestDelegate cb, object arg, bool propogateThreadPrincipal,
            bool propogateCallContext, bool propogateHttpContext, bool propogateCASMarkers)
        {
            this.targetProc = cb;
            this.procArg = arg;
            // Only one argument form is used, and the other field is null.
            this.procArgs = null;

            Initialize(propogateThreadPrincipal, propogateCallContext, propogateHttpContext,
                propogateCASMarkers);
        }

        public WorkRequest(Delegate cb, object[] args, bool propogateThreadPrincipal,
            bool propogateCallContext, bool propogateHttpContext, bool propogateCASMarkers)
        {
            this.targetProc = cb;
            this.procArg = null;
            this.procArgs = args;

            Initialize(propogateThreadPrincipal, propogateCallContext, propogateHttpContext,
                propogateCASMarkers);
        }


        /// <summary>
        /// Returns true if cancelled (WorkRequest was still pending), otherwise false
        /// </summary>
        public bool Cancel()
        {
            // CompareExchange stores CANCELLED only while the state is still PENDING and returns
            // the old value: from 0 it stores 2 and returns 0, so the result is true; a second
            // call sees 2 and returns false, and so does a request already PROCESSED.
            return (Interlocked.CompareExchange(ref state, WorkRequest.CANCELLED, WorkRequest.PENDING)
                == WorkRequest.PENDING);
        }

        private void Initialize(bool propogateThreadPrincipal, bool propogateCallContext,
            bool propogateHttpContext, bool propogateCASMarkers)
        {
            // Both times are set to the same moment of construction.
            workingTime = timeStampStarted = DateTime.Now;
            threadInfo = ThreadInfo.Capture(propogateThreadPrincipal, propogateCallContext,
                           propogateHttpContext, propogateCASMarkers);
        }

    }
}
