/*
 * Turns one captured `TcpPacket` into a record for reassembly: sequence and acknowledgment
 * numbers, the FIN flag, and the application bytes that follow the IP and TCP headers. When those
 * bytes begin with an HTTP status line, the header's `Content-Type`, `Content-Length` and
 * `Content-Encoding` are parsed and `Payload` starts at the body instead. `CompareTo` orders
 * segments by raw sequence number so a list of them can be sorted.
 */
using System;
using System.Text;
using System.IO;
using PacketDotNet;

namespace NetMonitor.Network
{
    class TCPSegment : IComparable<TCPSegment>
    {
        public DateTime ReceivedTime;
        public bool HasHttpHeader;
        public HttpHeader HttpHeader;
        public byte[] Payload;
        public uint SequenceNumber;
        public uint AcknowledgmentNumber;
        public bool FlagFIN;

        public TCPSegment(TcpPacket tcpPacket, DateTime time)
        {
            ReceivedTime = time;
            SequenceNumber = tcpPacket.SequenceNumber;
            // Without the ACK flag the acknowledgment field carries no meaning, so 0 is stored
            // instead.
            if (tcpPacket.Acknowledgment)
            {
                AcknowledgmentNumber = tcpPacket.AcknowledgmentNumber;
            }
            else
            {
                AcknowledgmentNumber = 0;
            }
            FlagFIN = tcpPacket.Finished;

            HasHttpHeader = false;
            // The cast throws if the parent is not an `IPPacket`.
            IPPacket ipPacket = (IPPacket)tcpPacket.ParentPacket;
            int totalLen = ipPacket.TotalLength;
            int curPos = 0;
            // OSI参照モデルにおける第３層=IP,第４層=TCP のさらに上の層(第5～7層）をデータとして扱う
            // PacketDotNetライブラリのpayloadDataはセッション層が含まれないので使わない
            // IPとTCPのヘッダを除外したデータ領域の先頭位置を算出
            curPos += (ipPacket.HeaderLength * 4) + (tcpPacket.DataOffset * 4);
            // For example, a 20-byte IP header and a 20-byte TCP header give `curPos` 40; if
            // `TotalLength` is also 40 the segment carries no data, so `Payload` stays null and
            // `HasHttpHeader` false.
            if (curPos >= totalLen)
            {
                Payload = null;
                return;
            }

            // Offsets count from the start of the IP header, since these bytes come from the same
            // IP packet that `TotalLength` describes.
            byte[] payloadBytes = tcpPacket.ParentPacket.Bytes;
            if (payloadBytes != null && payloadBytes.Length >= curPos + 4 &&
                payloadBytes[curPos] == 'H' && payloadBytes[curPos + 1] == 'T' && payloadBytes[curPos + 2] == 'T' && payloadBytes[curPos + 3] == 'P')
            {
                int hHeaderLength = 0;
                HttpHeader = new HttpHeader();
                // A reply without Content-Encoding is taken as not encoded.
                HttpHeader.ContentEncoding = "";
                // `StreamReader` buffers ahead, so the stream position cannot show where the
                // header ended; `hHeaderLength` is counted by hand instead.
                MemoryStream ms = new MemoryStream(payloadBytes);
                ms.Seek(curPos, SeekOrigin.Begin);
                string str;
                using (StreamReader sr = new StreamReader(ms, Encoding.GetEncoding("SHIFT-JIS")))
                {
                    while (true)
                    {
                        str = sr.ReadLine();
                        // A blank line ends the header, and null means the packet ended before a
                        // blank line appeared.
                        if (str == null || str.Length == 0)
                            break;
                        // Counts one terminator byte per line, and characters rather than bytes,
                        // so with CRLF endings or multi-byte text this lands short of the blank
                        // line; the scan below moves on to it. With LF-only endings the count is
                        // exact, so one byte is taken off below for the scan to see the last
                        // header line's end before the blank line.
                        hHeaderLength += 1 + str.Length;

                        if (str.StartsWith("Content-Type:", StringComparison.OrdinalIgnoreCase))
                        {
                            str = str.Substring("Content-Type:".Length);
                            HttpHeader.ContentType = str.Trim();
                        }
                        else if (str.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                        {
                            str = str.Substring("Content-Length:".Length);
                            // A malformed length makes `int.Parse` throw out of the constructor.
                            HttpHeader.ContentLength = int.Parse(str.Trim());
                        }
                        else if (str.StartsWith("Content-Encoding:", StringComparison.OrdinalIgnoreCase))
                        {
                            str = str.Substring("Content-Encoding:".Length);
                            HttpHeader.ContentEncoding = str.Trim();
                        }
                    }
                }
                HasHttpHeader = true;
                curPos += hHeaderLength - 1;

                // `CR` records that the last step consumed a line end; a second line end straight
                // after it is the blank line, leaving `curPos` on the first body byte. For
                // example, with `...OK\r\n\r\nBODY` the first CRLF sets `CR`, and the second moves
                // `curPos` to the B and stops.
                bool CR = false;
                while (true)
                {
                    // Fewer than two bytes are left, so no body can follow and the whole packet
                    // counts as header.
                    if (curPos + 1 >= totalLen)
                    {
                        curPos = totalLen;
                        break;
                    }
                    if (payloadBytes[curPos] == 13 &&
                        payloadBytes[curPos + 1] == 10)
                    {
                        curPos += 2;
                        if (CR)
                            break;
                        CR = true;
                    }
                    else if (payloadBytes[curPos] == 13 || payloadBytes[curPos] == 10)
                    {
                        curPos++;
                        if (CR)
                            break;
                        CR = true;
                    }
                    else
                    {
                        curPos++;
                        CR = false;
                    }
                }
            }

            if (payloadBytes != null)
            {
                if (curPos == 0)
                {
                    Payload = payloadBytes;
                }
                else
                {
                    // When the body is empty, `Payload` stays null even though a header was
                    // parsed.
                    if (totalLen > curPos)
                    {
                        Payload = new byte[totalLen - curPos];
                        // Copying stops at `TotalLength`, so bytes in the buffer past the IP
                        // packet's end are left out.
                        Array.Copy(payloadBytes, curPos, Payload, 0, Payload.Length);
                    }
                }
            }
        }

        public int CompareTo(TCPSegment other)
        {
            return SequenceNumber.CompareTo(other.SequenceNumber);
        }

        /// <summary>
        /// Produces a debug line such as `&lt;FIN&gt; &lt;Http&gt;S.Num = 1000: PLLength = 512`.
        /// </summary>
        public override string ToString()
        {
            StringBuilder buffer = new StringBuilder();
            if (FlagFIN)
            {
                buffer.Append("<FIN> ");
            }
            if (HasHttpHeader)
            {
                buffer.Append("<Http>");
            }
            buffer.Append("S.Num = ");
            buffer.Append(SequenceNumber.ToString());
            buffer.Append(": PLLength = ");
            if (Payload != null)
            {
                buffer.Append(Payload.Length.ToString());
            }
            else
            {
                buffer.Append("null");
            }
            return buffer.ToString();
        }
    }
}
