/*
 * Tests Peldatro.Net over loopback: the TCP listener and sender, the socket helpers, the subnet
 * filter, port reservation, SendBuffer and MultiplePing. The listener hands accepted clients to
 * the test through a queue and signals each arrival on a semaphore. The test then answers through
 * SenderTcp while the client side runs on a task. Port tests reserve ports in the 47000s and
 * release the ones they capture before finishing.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Peldatro.Net;
using Xunit;

namespace Peldatro.Tests
{
    public class NetTests
    {
        private static int FreeTcpPort()
        {
            // Port 0 makes the system choose a free port. The listener is stopped at once so the
            // port can be used by the code under test.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void ListenerQueuesTheClientAndTheSenderAnswersItsRequest()
        {
            int port = FreeTcpPort();
            var queue = new Queue<TcpClient>();
            var arrived = new Semaphore(0, 10);
            // The client binds local port 0, so the system picks its source port. ListenerBase
            // accepts the connection, puts it in the queue and releases the semaphore.
            using (new ListenerBase(port, queue, arrived, IPAddress.Loopback))
            using (Socket socket = GetSocket.ConnectSocket(new IPEndPoint(IPAddress.Loopback, 0), "127.0.0.1", port))
            {
                // The test waits up to five seconds for the arrival signal, then dequeues under
                // the queue's lock.
                Assert.True(arrived.WaitOne(5000));
                TcpClient accepted;
                lock (queue) { accepted = queue.Dequeue(); }
                using (var sender = new SenderTcp(accepted))
                {
                    // SocketSendReceive blocks until the answer arrives, so it runs on a task
                    // while this thread reads the request and replies.
                    Task<string> answer = Task.Run(() => GetSocket.SocketSendReceive(socket, "STATE\r\n", true));
                    byte[] request = new byte[7];
                    // Read may return fewer bytes than asked for, so the loop continues until all
                    // seven bytes of "STATE\r\n" have arrived.
                    for (int read = 0; read < request.Length; )
                        read += accepted.GetStream().Read(request, read, request.Length - read);
                    Assert.Equal("STATE\r\n", Encoding.ASCII.GetString(request));

                    sender.SendMessage(Encoding.ASCII.GetBytes("OK: 2010.05.12/11:29:48\r\n\r\nStateCode: 1000\n"));
                    Assert.True(answer.Wait(5000));
                    // Parsing splits the answer into lines and drops the empty one between the
                    // CRLF pairs, leaving two entries.
                    Assert.Equal(new[] { "OK: 2010.05.12/11:29:48", "StateCode: 1000" }, GetSocket.ParseServerAnswer(answer.Result));
                }
            }
        }

        [Fact]
        public void ConnectingToAClosedPortThrowsConnectionNotExists()
        {
            int port = FreeTcpPort();
            // Nothing listens on the port, so the connect fails and the exception message names
            // the host.
            var e = Assert.Throws<ConnectionNotExistsException>(() => GetSocket.ConnectSocket(new IPEndPoint(IPAddress.Loopback, 0), "127.0.0.1", port));
            Assert.Contains("127.0.0.1", e.Message);
        }

        [Fact]
        public void SubnetFilterKeepsOnlyAddressesOfTheGivenSubnets()
        {
            // The asserts show matching is by subnet, not by exact address. An address differing
            // from a listed one only in its last byte passes and one differing in its third byte
            // fails. An empty string fails, and an empty subnet list accepts any address.
            var subnets = new[] { IPAddress.Parse("192.0.2.10"), IPAddress.Parse("198.51.100.1") };
            Assert.True(NetUtils.IsValidInterfaceIP("198.51.100.77", subnets));
            Assert.False(NetUtils.IsValidInterfaceIP("192.0.3.10", subnets));
            Assert.False(NetUtils.IsValidInterfaceIP("", subnets));
            Assert.True(NetUtils.IsValidInterfaceIP("203.0.113.5", new IPAddress[0]));
        }

        [Fact]
        public void FreePortRunsAreAlignedReservedAndReleased()
        {
            // This call asks for two ports at a start divisible by 2 within 47001..47300, so the
            // odd bound 47001 cannot start a run. Both ports are reserved, which is why capturing
            // the second one fails.
            int first = NetUtils.GetFreePorts(47001, 47300, 2, 2);
            Assert.Equal(0, first % 2);
            Assert.InRange(first, 47002, 47298);
            Assert.False(NetUtils.CapturePort(first + 1));

            // The second request must skip the run already reserved and start at least two ports
            // later.
            int next = NetUtils.GetFreePorts(47001, 47300, 2, 2);
            Assert.True(next >= first + 2);

            // After both runs are released, the first port can be captured again, and it is then
            // released to leave the range as found.
            NetUtils.ReleasePorts(new[] { first, first + 1, next, next + 1 });
            Assert.True(NetUtils.CapturePort(first));
            NetUtils.ReleasePort(first);
        }

        [Fact]
        public void ARangeWithNoFreePortLeftIsRefused()
        {
            // With 47350 held, the range passed next offers no port GetFreePorts accepts, so it
            // throws GetFreePortException.
            Assert.True(NetUtils.CapturePort(47350));
            try
            {
                Assert.Throws<GetFreePortException>(() => NetUtils.GetFreePorts(47350, 47351));
            }
            finally
            {
                NetUtils.ReleasePort(47350);
            }
        }

        [Fact]
        public void PortBoundByAnotherSocketIsSkipped()
        {
            // Held as another program would hold it: Mono's own UdpClient shares its ports.
            using (var taken = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { ExclusiveAddressUse = true })
            {
                // Binding to port 0 lets the system choose the port, and ExclusiveAddressUse stops
                // others from sharing it.
                taken.Bind(new IPEndPoint(IPAddress.Any, 0));
                int port = ((IPEndPoint)taken.LocalEndPoint).Port;
                // The range starts at the bound port, so a result above it shows the bound port
                // was skipped.
                int free = NetUtils.GetFreePorts(port, port + 50);
                Assert.True(free > port);
                NetUtils.ReleasePort(free);
            }
        }

        [Fact]
        public void SendBufferPlacesChunksFirstFitAndOverflowsWhenFull()
        {
            // Trace of the 300-byte buffer: the fill takes 0..100 under id 7, then 100..200 and
            // 200..250 are taken. Freeing 100 lets 60 fit first at 100. The largest gap is then 50
            // bytes, so a request for 100 returns -1 when told not to throw and throws otherwise.
            // Freeing 0 leaves 60+50 = 110 in use.
            using (var buffer = new SendBuffer(300))
            {
                var events = new List<FillFreeSendBufferEventArgs>();
                buffer.OnFillFreeSendBuffer += events.Add;

                Assert.Equal(0, buffer.Fill(new byte[100], 0, 100, 7));
                Assert.Equal(100, buffer.GetUnusedChunk(100));
                Assert.Equal(200, buffer.GetUnusedChunk(50));
                buffer.Free(100);
                Assert.Equal(100, buffer.GetUnusedChunk(60));
                Assert.Equal(-1, buffer.GetUnusedChunk(100, false));
                Assert.Throws<SendBufferOverflow>(() => buffer.GetUnusedChunk(100));

                buffer.Free(0);
                Assert.Equal(110, buffer.UsedSize);
                Assert.Equal(3, events.Count);
                Assert.Equal(SendBufferOperation.Fill, events[0].Operation);
                Assert.Equal(-1, events[1].Id);
                Assert.Equal(SendBufferOperation.Free, events[2].Operation);
                Assert.Equal(7, events[2].Id);
            }
        }

        [Fact]
        public void SendBufferFillWaitsForAChunkThatAnotherThreadFrees()
        {
            // The first fill takes all 100 bytes, so the second fill blocks on its task. The sleep
            // gives it time to start waiting, and freeing offset 0 lets it complete at offset 0.
            using (var buffer = new SendBuffer(100, 2000))
            {
                Assert.Equal(0, buffer.Fill(new byte[100], 0, 100));
                Task<int> waiting = Task.Run(() => buffer.Fill(new byte[50], 0, 50));
                Thread.Sleep(200);
                Assert.True(Task.Run(() => buffer.Free(0)).Wait(1000));
                Assert.Equal(0, waiting.Result);
            }
        }

        [Fact]
        public void PingOfAnUnparsableAddressThrowsMultiplePingSend()
        {
            using (var ping = new MultiplePing())
            {
                // The target is not an IP address, so Send throws MultiplePingSendException.
                Assert.Throws<MultiplePingSendException>(() => ping.Send("camera-7", 100));
            }
        }
    }
}
