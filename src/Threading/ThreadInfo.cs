using System.Security;
using System.Security.Principal;
using System.Threading;
using System.Web;

namespace BRIMEBEX.Threading
{
    /// <summary>
    /// What a WorkRequest takes from the thread that creates it, for the thread that runs it.
    /// </summary>
    public class ThreadInfo
    {
        public IPrincipal principal;
        public ExecutionContext callContext;
        public HttpContext httpContext;
        public CompressedStack compressedStack;

        /// <summary>
        /// Captures from the calling thread what each flag names; the rest stays null.
        /// </summary>
        public static ThreadInfo Capture(bool propogateThreadPrincipal, bool propogateCallContext,
            bool propogateHttpContext, bool propogateCASMarkers)
        {
            ThreadInfo threadInfo = new ThreadInfo();

            if (propogateThreadPrincipal)
                threadInfo.principal = Thread.CurrentPrincipal;
            if (propogateCallContext)
                threadInfo.callContext = ExecutionContext.Capture();
            if (propogateHttpContext)
                threadInfo.httpContext = HttpContext.Current;
            if (propogateCASMarkers)
                threadInfo.compressedStack = CompressedStack.Capture();

            return threadInfo;
        }
    }
}
