/*
 * Tests for WorkRequest and UDPBroadcaster. The first checks that a request records the caller's
 * principal and call context when asked, and that it can be cancelled only once. The second sends
 * strings over loopback and reads back the framed datagrams.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Principal;
using System.Text;
using System.Threading;
using BRIMEBEX.Messaging.Socket.UDP;
using BRIMEBEX.Threading;
using Xunit;

namespace BRIMEBEX.Tests
{
    public class ThreadingAndMessagingTests
    {
        [Fact]
        public void WorkRequestCapturesTheThreadAndCancelsOnce()
        {
            IPrincipal principal = new GenericPrincipal(new GenericIdentity("worker"), new string[0]);
            IPrincipal before = Thread.CurrentPrincipal;
            // The principal is swapped so the test can see whether the request records it; finally
            // puts the old one back.
            Thread.CurrentPrincipal = principal;
            try
            {
                WorkRequest request = new WorkRequest((state, time) => { }, "arg", true, true, false, false);
                Assert.Same(principal, request.threadInfo.principal);
                Assert.NotNull(request.threadInfo.callContext);
                // There is no HTTP context outside a web request, so none is recorded.
                Assert.Null(request.threadInfo.httpContext);

                WorkRequest bare = new WorkRequest((state, time) => { }, null, false, false, false, false);
                Assert.Null(bare.threadInfo.principal);

                Assert.True(request.Cancel());
                // A second Cancel returns false, so cancellation takes effect once.
                Assert.False(request.Cancel());
            }
            finally
            {
                Thread.CurrentPrincipal = before;
            }
        }

        [Fact]
        public void UDPBroadcasterSendsToAListener()
        {
            // Port 0 lets the system choose a free port; the receive timeout makes a lost datagram
            // fail the test after 5 seconds instead of hanging.
            using (UdpClient listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int port = ((IPEndPoint)listener.Client.LocalEndPoint).Port;
                listener.Client.ReceiveTimeout = 5000;
                using (UDPBroadcaster broadcaster = new UDPBroadcaster(port, "127.0.0.1"))
                {
                    broadcaster.SendMessage(new[] { "one", "two" });
                }

                IPEndPoint from = null;
                string[] received = new string[4];
                for (int i = 0; i < 4; i++)
                    received[i] = Encoding.ASCII.GetString(listener.Receive(ref from));
                // Each string goes out as its own ASCII datagram, framed by "<BOF>" and "<EOF>"
                // datagrams.
                Assert.Equal(new[] { "<BOF>", "one", "two", "<EOF>" }, received);
                // The broadcaster sends from the port one above its target, 127.0.0.1.
                Assert.Equal(port + 1, from.Port);
            }
        }
    }
}
