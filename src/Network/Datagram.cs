using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PacketDotNet;
using NetMonitor.View;
using System.Text.RegularExpressions;
using System.IO;
using System.IO.Compression;

namespace NetMonitor.Network
{
    enum DatagramType
    {
        None = 0,
        X_AMF = 1,
        TEXT = 2,
    }

    // 複数のセグメントで構成されるこのアプリケーションのデータ単位
    class Datagram
    {
        /// <summary>
        /// Set at construction. DatagramList uses it for its ten-minute timeout, and it is passed
        /// along with the debug dumps.
        /// </summary>
        public DateTime Time = DateTime.Now;
        public List<TCPSegment> segments = new List<TCPSegment>();
        public byte[] Payload;
        public bool FlagFIN = false;
        /// <summary>
        /// Set by CheckComplete. ToString reads it only after completion, while it is guaranteed
        /// non-null.
        /// </summary>
        HttpHeader httph;
        public DatagramType type = DatagramType.None;
        public bool IsCompleted = false;
        public bool IsBroken = false;

        public uint AcknowledgmentNumber { get; set; }

        /// <summary>
        /// Datagramが完成済みまたは破損していれば、falseを返す。
        /// Ackが一致していなければ、falseを返す。
        /// 新たに空のパケットだったらfalseを返す。
        /// </summary>
        public bool AddSegment(TCPSegment seg)
        {
            if (IsCompleted || IsBroken) return false;
            if (AcknowledgmentNumber != seg.AcknowledgmentNumber) return false;
            // FIN is recorded before the empty-payload check, so a bare FIN still marks the end
            // even though the segment itself is dropped.
            if (seg.FlagFIN) FlagFIN = true;
            if (seg.Payload == null || seg.Payload.Length == 0) return false;
            segments.Add(seg);
            return true;
        }

        /// <summary>
        /// 破損または完成を調べ、完成だったらPayloadを作る
        /// </summary>
        public bool CheckComplete()
        {
            if (IsCompleted || IsBroken) return false;
            if (segments.Count == 0) return false;

            // Without FIN the body is never finished, even when Content-Length is already reached.
            if (!FlagFIN) return false;
            
            bool hasHttpHeader = false;
            int payloadLength = 0;


            // If several segments carry a header, the last one in list order wins.
            foreach (TCPSegment seg in segments)
            {
                if (seg.HasHttpHeader)
                {
                    httph = seg.HttpHeader;
                    hasHttpHeader = true;
                }
                if (seg.Payload != null) payloadLength += seg.Payload.Length;
                
            }

            // Content-Length is compared with the summed raw payload before decoding. For example,
            // a length of 1000 with 600 bytes received returns false, and a later call retries.
            if (!hasHttpHeader || httph.ContentLength > payloadLength) return false;

            // Uses TCPSegment's own ordering, because arrival order can differ from stream order.
            segments.Sort();

            // destination: デコードしたストリームの行き先
            MemoryStream destination = new MemoryStream();
            for (int i = 0; i < segments.Count; i++)
            {
                if (segments[i].Payload != null)
                {
                    destination.Write(segments[i].Payload, 0, segments[i].Payload.Length);
                }
            }

            string ext;
            // Dumps the still-encoded body, with a .gz extension when it is gzip.
            if(Program.FlagOutputGz)
            {
                ext = ".packet";
                if (httph.ContentEncoding.Equals("gzip", StringComparison.OrdinalIgnoreCase))
                {
                    ext = ".gz";
                }
                Program.OutputDebugFile(destination.ToArray(), ext, this.Time);
            }

            // 読み込みに使う一時バッファ
            byte[] temporaryBuffer = new byte[16384];
            int temporaryBufferLength = 0;

            try
            {
                // gzipならデコード
                if (httph.ContentEncoding.Equals("gzip", StringComparison.OrdinalIgnoreCase))
                {
                    // 先頭に戻す
                    destination.Seek(0, SeekOrigin.Begin);
                    // gzipデコードストリームを初期化
                    GZipStream decodeStream = new GZipStream(destination, CompressionMode.Decompress, false);
                    // destinationを使いまわす
                    destination = new MemoryStream();
                    while ((temporaryBufferLength = decodeStream.Read(temporaryBuffer, 0, temporaryBuffer.Length)) != 0)
                    {
                        destination.Write(temporaryBuffer, 0, temporaryBufferLength);
                    }
                    decodeStream.Dispose();
                }
                // deflateならデコード
                else if (httph.ContentEncoding.Equals("deflate", StringComparison.OrdinalIgnoreCase))
                {
                    destination.Seek(0, SeekOrigin.Begin);
                    DeflateStream decodeStream = new DeflateStream(destination, CompressionMode.Decompress, false);
                    destination = new MemoryStream();
                    while ((temporaryBufferLength = decodeStream.Read(temporaryBuffer, 0, temporaryBuffer.Length)) != 0)
                    {
                        destination.Write(temporaryBuffer, 0, temporaryBufferLength);
                    }
                    decodeStream.Dispose();
                }
                else if (httph.ContentEncoding.Equals("sdch", StringComparison.OrdinalIgnoreCase))
                {
                    // sdch cannot be decoded here, so the datagram is marked broken and
                    // DatagramList discards it.
                    IsBroken = true;
                    return false;
                }

                // Any other encoding is passed through unchanged.
                Payload = destination.ToArray();
            }
            catch (Exception)
            {
                NMConsole.TextEnqueue("受信したデータの解凍に失敗しました", TextType.Warnning);
                // デコードエラー = 破損パケットで来てる可能性あり、無視する（ゲームの通信が失敗するだけ）
                IsBroken = true;
                return false;
            }
            finally
            {
                // Disposes whichever stream destination refers to now. ToArray has already copied
                // the bytes out.
                destination.Dispose();
            }


            IsCompleted = true;
            // Content-Type decides the kind; anything that is neither JSON nor AMF stays None.
            type = DatagramType.None;
            if (httph.ContentType.StartsWith("application/json", StringComparison.OrdinalIgnoreCase))
            {
                Payload = UnicodeUnescape(Payload);
                type = DatagramType.TEXT;
            }
            else if (httph.ContentType.StartsWith("application/x-amf", StringComparison.OrdinalIgnoreCase))
            {
                type = DatagramType.X_AMF;
            }
            // Segments are released once the body exists, so ToString reports a count of 0
            // afterwards.
            segments.Clear();
            if (Program.FlagOutputAmf)
            {
                string pic_ext = ".dat";
                if (httph.ContentType.StartsWith("application/json", StringComparison.OrdinalIgnoreCase))
                {
                    pic_ext = ".txt";
                }
                else if (httph.ContentType.StartsWith("application/x-amf", StringComparison.OrdinalIgnoreCase))
                {
                    pic_ext = ".amf";
                }
                Program.OutputDebugFile(Payload, pic_ext, this.Time);
            }
            return true;
        }

        private static string Replace(Match m)
        {
            return ((char)Convert.ToInt32(m.Groups["code"].Value, 16)).ToString();
        }
        /// <summary>
        /// \uXXXX表記の文字を元に戻し、Shift-JISのバイト列に直す
        /// </summary>
        /// <param name="buf"></param>
        public byte[] UnicodeUnescape(byte[] buf)
        {
            string text = Encoding.UTF8.GetString(buf);
            text = Regex.Replace(text, @"\\u(?<code>[0-9a-fA-F]{4})", new MatchEvaluator(Replace));
            text = text.Replace("\\n", "\n");
            // Characters that Shift-JIS cannot represent are replaced by the encoder's fallback
            // character.
            return Encoding.GetEncoding("SHIFT-JIS").GetBytes(text);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("count = ");
            sb.Append(segments.Count.ToString());
            sb.Append(": A.Num = ");
            sb.Append(AcknowledgmentNumber.ToString());
            if (IsBroken)
            {
                return sb.ToString() + ": Broken";
            }
            else if (!IsCompleted)
            {
                return sb.ToString() + ": Not Completed";
            }
            sb.Append(": HttpLength = ");
            sb.Append(httph.ContentLength.ToString());
            sb.Append(": PLLength = ");
            if (Payload != null)
                sb.Append(Payload.Length.ToString());
            else sb.Append("null");
            return sb.ToString();
        }
    }
}
