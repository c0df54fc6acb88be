using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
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
            Helpers.Reset();
            while (NMConsole.DataCount > 0) NMConsole.DataDequeue();
        }

        /// <summary>
        /// A segment from the server (127.0.0.2:8080) to this machine, put on the wire and parsed
        /// back as the capture does.
        /// </summary>
        static TCPSegment Segment(uint seq, byte[] payload, bool fin = false, uint ack = 5000)
        {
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
            var parsed = Packet.ParsePacket(LinkLayers.Ethernet, eth.Bytes);
            return new TCPSegment(parsed.Extract<TcpPacket>(), DateTime.Now);
        }

        static byte[] HttpReply(byte[] body, string encoding)
        {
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
            int cut = reply.Length - 20;
            var list = new DatagramList();

            list.AddSegment(Segment(1000 + (uint)cut, reply.Skip(cut).ToArray()));
            list.AddSegment(Segment(1000, reply.Take(cut).ToArray()));
            list.SeekComplete();
            Assert.Equal(0, NMConsole.DataCount);

            list.AddSegment(Segment(1000 + (uint)reply.Length, new byte[0], fin: true));
            list.SeekComplete();
            Assert.Empty(list.PartialDatagrams);
            Assert.Equal(1, NMConsole.DataCount);
            Datagram data = NMConsole.DataDequeue();
            Assert.Equal(DatagramType.X_AMF, data.type);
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

            Assert.Empty(Helpers.DrainConsole());
            Assert.Equal(1, NMConsole.DataCount);
            Assert.Equal(amf, NMConsole.DataDequeue().Payload);
        }
    }
}
