/*
 * Exercises the com.solnobex networking classes on loopback sockets, using Gateway.Frame to build
 * well-formed frames. The first test reads synchronously with AutoThread off while a task sends
 * the bytes in uneven pieces. The second relies on the Received event of a default client. The
 * third covers Udp send and receive, its async events, the multicast interface and a failed Open.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using com.solnobex.net;
using com.solnobex.nets;
using Stubs;
using Xunit;
using static Tests.Helpers;

namespace Tests
{
    public class NetTests
    {
        [Fact]
        public void SynchronousReadsGiveWholeFramesFromPieces()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            com.solnobex.net.TcpClient client = new com.solnobex.net.TcpClient { AutoThread = false };
            List<string> errors = new List<string>();
            client.Error += (s, msg) => errors.Add(msg);
            client.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            Socket peer = listener.AcceptSocket();
            // Each frame is a 50-byte head, the body and 1 end byte, so first is 54 bytes and
            // second 51; with the 5 trailing bytes, the wire is 110 bytes.
            byte[] first = Gateway.Frame(0x40, "AB1230001", new byte[] { 1, 2, 3 }), second = Gateway.Frame(0x13, "AB123", new byte[0]);
            byte[] wire = first.Concat(second).Concat(new byte[] { 7, 8, 9, 10, 11 }).ToArray();
            // the pieces arrive while the reads wait
            Task sending = Task.Run(() =>
            {
                // Pairs are offset and count: bytes 0–19, 20–49, then 50–109, so the first head
                // arrives split; the last piece sends nothing because wire is exactly 110 bytes.
                foreach (int[] piece in new[] { new[] { 0, 20 }, new[] { 20, 30 }, new[] { 50, 60 }, new[] { 110, wire.Length - 110 } })
                {
                    Thread.Sleep(50);
                    peer.Send(wire, piece[0], piece[1], SocketFlags.None);
                }
            });
            Assert.Equal(first, client.Recv());
            Assert.Equal(second, client.Recv());
            // Raw reads take what Recv left after the two frames: 7, 8, 9 here, then 10 and 11
            // written into buffer at offset 1 for a count of 2.
            Assert.Equal(new byte[] { 7, 8, 9 }, Parts.ReceiveRawBuffer(3, client.Socket));
            byte[] buffer = new byte[4];
            Parts.ReceiveRawBuffer(buffer, 1, 2, client.Socket);
            Assert.Equal(new byte[] { 0, 10, 11, 0 }, buffer);
            sending.Wait();

            // a frame larger than the 8 KB receive buffer
            byte[] large = Gateway.Frame(0x40, "AB1230001", new byte[9000]);
            peer.Send(large);
            Assert.Equal(large, client.Recv());

            peer.Close();
            // After the peer closes, a raw read throws SocketException, while Recv returns null,
            // and Error has been raised by then.
            Assert.Throws<SocketException>(() => { Parts.ReceiveRawBuffer(1, client.Socket); });
            Assert.Null(client.Recv());
            Assert.NotEmpty(errors);
            client.Close();
            listener.Stop();
        }

        [Fact]
        public void ReceivedGivesAFrameLargerThanTheReceiveBuffer()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            com.solnobex.net.TcpClient client = new com.solnobex.net.TcpClient();
            List<byte[]> received = new List<byte[]>();
            client.Received += (s, frame) => { lock (received) received.Add(frame); };
            client.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            Socket peer = listener.AcceptSocket();
            byte[] large = Gateway.Frame(0x40, "AB1230001", new byte[9000]), small = Gateway.Frame(0x13, "AB123", new byte[0]);
            // Both frames go out in one send, so the client has to split them apart itself.
            peer.Send(large.Concat(small).ToArray());
            // The handler locks the list and the test polls with Until, because frames arrive
            // through the event rather than as a call's result.
            Assert.True(Until(() => received.Count == 2));
            Assert.Equal(new[] { large, small }, received);
            client.Close();
            peer.Close();
            listener.Stop();
        }

        [Fact]
        public void UdpSendsAndReceivesOnLoopback()
        {
            Udp a = new Udp(), b = new Udp();
            // Port 0 gives each socket a free port; b's actual endpoint is read back to use as the
            // target.
            a.Open("127.0.0.1", 0);
            b.Open("127.0.0.1", 0);
            Assert.True(a.Active && b.Active);
            IPEndPoint toB = (IPEndPoint)b.Socket.LocalEndPoint;

            Assert.Equal(3, a.Send(new byte[] { 1, 2, 3 }, toB));
            byte[] buffer = new byte[16];
            Assert.Equal(3, b.Receive(buffer));
            Assert.Equal(new byte[] { 1, 2, 3 }, buffer.Take(3));

            List<byte[]> received = new List<byte[]>(), sended = new List<byte[]>();
            b.Received += (count, data) => { lock (received) received.Add(data.Take(count).ToArray()); return null; };
            a.Sended += (count, data) => { lock (sended) sended.Add(data.Take(count).ToArray()); return null; };
            b.ReceiveAsyc();
            // The test expects this empty datagram to add nothing to received; only the two async
            // datagrams are counted, and sended counts only the SendAsyc calls.
            a.Send(new byte[0], toB);
            a.SendAsyc(new byte[] { 4, 5 }, toB);
            a.SendAsyc(new byte[] { 6 }, toB);
            Assert.True(Until(() => received.Count == 2 && sended.Count == 2));
            Assert.Equal(new[] { new byte[] { 4, 5 }, new byte[] { 6 } }, received);

            // The last IPv4 address of this host; once set as MulticastInterface it must read back
            // unchanged.
            string local = Dns.GetHostEntry(Dns.GetHostName()).AddressList.Last(ip => ip.AddressFamily == AddressFamily.InterNetwork).ToString();
            a.MulticastInterface = local;
            Assert.Equal(local, a.MulticastInterface);

            Udp c = new Udp();
            string error = null;
            c.Error += msg => error = msg;
            // Binding to b's port, which b already holds, makes Open fail: Active stays false and
            // Error carries a message instead of an exception.
            c.Open("127.0.0.1", toB.Port);
            Assert.False(c.Active);
            Assert.NotNull(error);
            a.Socket.Close();
            b.Socket.Close();
        }
    }
}
