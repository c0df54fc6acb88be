/*
 * Checks the capture chain from TCP segments to the console queues: TCPSegment's HTTP header
 * parsing, DatagramList's joining of segments by sequence and acknowledgment number, NMConsole's
 * cross-thread queues, and a live PacketCapture on the loopback. Segments are built with
 * PacketDotNet, turned into bytes and parsed back, so each test feeds the same kind of object a
 * capture produces. Finished replies land in NMConsole's data queue, which the tests read and the
 * constructor empties.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NetMonitor.LoW;
using NetMonitor.Network;
using NetMonitor.View;
using PacketDotNet;
using Xunit;

namespace LowMonitor.Tests
{
    public class CaptureTests
    {
        public CaptureTests()
        {
            // xUnit builds a new instance for each test, so this runs before every test; Reset
            // drains only the text queue, which is why the data queue has its own loop.
            Helpers.Reset();
            while (NMConsole.DataCount > 0) NMConsole.DataDequeue();
        }

        /// <summary>
        /// A segment from the server (127.0.0.2:8080) to this machine, put on the wire and parsed
        /// back as the capture does.
        /// </summary>
        static TCPSegment Segment(uint seq, byte[] payload, bool fin = false, uint ack = 5000)
        {
            // The server's port is the source and the client's port the destination, so the
            // segment runs from server to client; ack is what tells replies apart in the grouping
            // test.
            var tcp = new TcpPacket(8080, 40000)
            {
                SequenceNumber = seq,
                AcknowledgmentNumber = ack,
                Acknowledgment = true,
                Finished = fin,
                PayloadData = payload,
            };
            var ip = new IPv4Packet(IPAddress.Parse("127.0.0.2"), IPAddress.Parse("127.0.0.1")) { PayloadPacket = tcp };
            ip.UpdateCalculatedValues();
            var eth = new EthernetPacket(new PhysicalAddress(new byte[6]), new PhysicalAddress(new byte[6]), EthernetType.IPv4) { PayloadPacket = ip };
            // Parsing the frame's bytes gives a TcpPacket read from its wire form rather than the
            // object built above.
            var parsed = Packet.ParsePacket(LinkLayers.Ethernet, eth.Bytes);
            return new TCPSegment(parsed.Extract<TcpPacket>(), DateTime.Now);
        }

        static byte[] HttpReply(byte[] body, string encoding)
        {
            // Content-Length is the length of the body as sent, after compression; when encoding
            // is null, no Content-Encoding line is written.
            string header = "HTTP/1.1 200 OK\r\nContent-Type: application/x-amf\r\n" +
                (encoding == null ? "" : "Content-Encoding: " + encoding + "\r\n") +
                "Content-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
            return Encoding.ASCII.GetBytes(header).Concat(body).ToArray();
        }

        static byte[] Gzip(byte[] data)
        {
            var ms = new MemoryStream();
            using (var gz = new GZipStream(ms, CompressionMode.Compress))
                gz.Write(data, 0, data.Length);
            return ms.ToArray();
        }

        [Fact]
        public void OutOfOrderGzipSegmentsAreJoinedOnFinAndQueuedAsAmf()
        {
            byte[] amf = Amf.Reply("chara_data", Amf.O("chara_name", "通信勇者", "lv", 3));
            byte[] reply = HttpReply(Gzip(amf), "gzip");
            // cut leaves the last 20 bytes as a segment of their own, which is added first at
            // sequence 1000 + cut.
            int cut = reply.Length - 20;
            var list = new DatagramList();

            list.AddSegment(Segment(1000 + (uint)cut, reply.Skip(cut).ToArray()));
            list.AddSegment(Segment(1000, reply.Take(cut).ToArray()));
            // Without a FIN the joined bytes are not yet a finished reply, so nothing is queued.
            list.SeekComplete();
            Assert.Equal(0, NMConsole.DataCount);

            // The FIN sits at the sequence right after the last reply byte, 1000 + reply.Length.
            list.AddSegment(Segment(1000 + (uint)reply.Length, new byte[0], fin: true));
            list.SeekComplete();
            Assert.Empty(list.PartialDatagrams);
            Assert.Equal(1, NMConsole.DataCount);
            Datagram data = NMConsole.DataDequeue();
            Assert.Equal(DatagramType.X_AMF, data.type);
            // The queued payload is the AMF itself: the HTTP header is stripped and the gzip body
            // inflated.
            Assert.Equal(amf, data.Payload);

            MainData.ReceiveData(data);
            Assert.StartsWith("通信勇者", NMConsole.TabTextList[0]);
        }

        [Fact]
        public void ReplyWithoutContentEncodingPassesUnchanged()
        {
            byte[] amf = Amf.Reply("chara_data", Amf.O("chara_name", "plain"));
            var list = new DatagramList();
            list.AddSegment(Segment(1000, HttpReply(amf, null), fin: true));
            list.SeekComplete();

            // A reply with no Content-Encoding logs no line.
            Assert.Empty(Helpers.DrainConsole());
            Assert.Equal(1, NMConsole.DataCount);
            Assert.Equal(amf, NMConsole.DataDequeue().Payload);
        }

        [Fact]
        public void HttpHeaderIsReadWhateverItsCaseAndTheBodyStartsAfterTheBlankLine()
        {
            // Header names come in lower, upper and mixed case, and X-Other is an extra line that
            // is not read.
            byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\ncontent-type: application/json\r\n" +
                "CONTENT-LENGTH: 4\r\ncontent-encoding: deflate\r\nX-Other: 1\r\n\r\nBODY");
            TCPSegment first = Segment(1, reply);
            Assert.True(first.HasHttpHeader);
            Assert.Equal("application/json", first.HttpHeader.ContentType);
            Assert.Equal(4, first.HttpHeader.ContentLength);
            Assert.Equal("deflate", first.HttpHeader.ContentEncoding);
            Assert.Equal("BODY", Encoding.ASCII.GetString(first.Payload));

            TCPSegment headerOnly = Segment(1, Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 4\r\n\r\n"));
            Assert.True(headerOnly.HasHttpHeader);
            // With nothing after the blank line, the payload is null rather than an empty array.
            Assert.Null(headerOnly.Payload);

            // A segment that does not start with a header keeps all its bytes as payload.
            TCPSegment next = Segment(100, Encoding.ASCII.GetBytes("more body"));
            Assert.False(next.HasHttpHeader);
            Assert.Equal("more body", Encoding.ASCII.GetString(next.Payload));

            // Fewer than four bytes cannot start a header.
            TCPSegment shortOne = Segment(200, new byte[] { (byte)'H' });
            Assert.False(shortOne.HasHttpHeader);
            Assert.Equal(new byte[] { (byte)'H' }, shortOne.Payload);
        }

        [Fact]
        public void RepliesAreGroupedByAcknowledgmentNumberAndDroppedAfterTenMinutes()
        {
            byte[] a = Amf.Reply("chara_data", Amf.O("chara_name", "a"));
            byte[] b = Amf.Reply("chara_data", Amf.O("chara_name", "b"));
            var list = new DatagramList();
            // Three replies share sequence 1 but differ in ack: 111 is whole but gets no FIN, 222
            // is whole with a FIN, and 333 is 10 bytes short of its Content-Length.
            list.AddSegment(Segment(1, HttpReply(a, null), ack: 111));
            list.AddSegment(Segment(1, HttpReply(b, null), ack: 222));
            // Content-Length not reached: the FIN does not complete it.
            byte[] cut = HttpReply(a, null);
            list.AddSegment(Segment(1, cut.Take(cut.Length - 10).ToArray(), ack: 333));
            list.AddSegment(Segment(500, new byte[0], fin: true, ack: 222));
            list.AddSegment(Segment(500, new byte[0], fin: true, ack: 333));
            list.SeekComplete();

            Assert.Equal(1, NMConsole.DataCount);
            Assert.Equal(b, NMConsole.DataDequeue().Payload);
            // Only 222 is queued; 111 and 333 stay partial, in the order they were added.
            Assert.Equal(new uint[] { 111, 333 }, list.PartialDatagrams.Select(d => d.AcknowledgmentNumber));

            // Aging the ack-111 entry to 11 minutes makes the next SeekComplete drop it, while 333
            // stays.
            list.PartialDatagrams[0].Time = DateTime.Now - TimeSpan.FromMinutes(11);
            list.SeekComplete();
            Assert.Equal(new uint[] { 333 }, list.PartialDatagrams.Select(d => d.AcknowledgmentNumber));
        }

        [Fact]
        public void QueuesPassEveryItemFromTheCaptureThreadToTheForm()
        {
            // The capture thread enqueues n lines and n datagrams while this thread dequeues them.
            // The loop keeps going after the thread ends until both queues are empty, and both
            // counts must come out exactly n.
            const int n = 100000;
            var capture = new Thread(() =>
            {
                for (int i = 0; i < n; i++)
                {
                    NMConsole.TextEnqueue("line", TextType.Network);
                    NMConsole.DataEnqueue(new Datagram());
                }
            });
            capture.Start();
            int lines = 0, datas = 0;
            while (capture.IsAlive || NMConsole.TextCount > 0 || NMConsole.DataCount > 0)
            {
                // TextEnqueue stores the line with its type in front, so a dequeued line ends with
                // :Network :line.
                if (NMConsole.TextCount > 0 && NMConsole.TextDequeue().EndsWith(":Network :line")) lines++;
                if (NMConsole.DataCount > 0 && NMConsole.DataDequeue() != null) datas++;
            }
            Assert.Equal((n, n), (lines, datas));
        }

        /// <summary>
        /// With no target server set, the live capture takes the replies of any server to this
        /// machine: here one from a server on 127.0.0.2, read by a client on 127.0.0.1.
        /// </summary>
        [Fact]
        public void LiveCaptureWithoutATargetTakesAnyServersReply()
        {
            byte[] amf = Amf.Reply("chara_data", Amf.O("chara_name", "live"));
            var server = new TcpListener(IPAddress.Parse("127.0.0.2"), 0);
            server.Start();
            using (var capture = new PacketCapture())
            {
                capture.SetIP(null, "127.0.0.1");
                capture.Open();
                capture.Start();
                // Half a second for the capture to start before any traffic flows.
                Thread.Sleep(500);
                // Binding to the loopback gives the client the address 127.0.0.1.
                using (var client = new TcpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    client.Connect((IPEndPoint)server.LocalEndpoint);
                    using (TcpClient accepted = server.AcceptTcpClient())
                    {
                        byte[] reply = HttpReply(amf, null);
                        accepted.GetStream().Write(reply, 0, reply.Length);
                        // Shutting down the send side puts a FIN on the wire, which completes the
                        // reply; the client reads until that FIN arrives.
                        accepted.Client.Shutdown(SocketShutdown.Send);
                        client.GetStream().CopyTo(Stream.Null);
                    }
                }
                // Polls up to 100 times at 50 ms each, five seconds in all, for the datagram.
                for (int i = 0; i < 100 && NMConsole.DataCount == 0; i++) Thread.Sleep(50);
            }
            server.Stop();
            Assert.Equal(1, NMConsole.DataCount);
            Assert.Equal(amf, NMConsole.DataDequeue().Payload);
        }
    }
}
