/*
 * Delegates for thread-pool work, one receiving its state and enqueue time, plus a cancellable
 * request contract.
 */
using System;

namespace BRIMEBEX.Threading
{
    public delegate void ThreadPoolDelegate();

    public delegate void WorkRequestDelegate(object state, DateTime requestEnqueueTime);

    public interface IWorkRequest
    {
        bool Cancel();
    }
}
