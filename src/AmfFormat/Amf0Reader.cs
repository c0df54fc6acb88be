/*
 * Parses an AMF0 packet from a byte array or stream into an Amf0Archive of headers and messages,
 * reading integers big-endian through BigendianReader. ReadAmf0 walks the packet layout in order:
 * version, header count and headers, then message count and messages. ReadData decodes each header
 * or message value. It dispatches on a one-byte type marker and recurses for arrays and objects,
 * so nested values are read depth-first from the same reader position. A non-zero version yields
 * null, while unknown type markers, oversized array counts and malformed object ends throw.
 */
using System;
using System.IO;

namespace NetMonitor.AmfFormat
{
    static class Amf0Reader
    {
        /// <summary>
        /// Convenience overload: the whole buffer is parsed from offset zero, and the temporary
        /// stream is disposed once the archive is built.
        /// </summary>
        public static Amf0Archive ReadAmf0(byte[] buf)
        {
            using (MemoryStream ms = new MemoryStream(buf))
            {
                return ReadAmf0(ms);
            }
        }

        public static Amf0Archive ReadAmf0(Stream st)
        {
            // Everything below reads sequentially from this one reader, so the order of calls
            // mirrors the byte order of the packet and must not be rearranged.
            BigendianReader reader = new BigendianReader(st);

            // まずバージョンを取得
            ushort version = reader.ReadUInt16();
            // バージョン0以外だと保証しない
            if (version != 0) return null;
            // ヘッダ情報の要素数の取得
            ushort l_header_num = reader.ReadUInt16();
            // The header count is an unsigned 16-bit value, so at most 65535 header slots are
            // allocated up front.
            AmfHeaderData[] l_header = new AmfHeaderData[l_header_num];
            //ヘッダの読み出し
            for (int i = 0; i < l_header_num; i++)
            {
                AmfHeaderData lhd = new AmfHeaderData();
                l_header[i] = lhd;
                // ヘッダの名前を取得
                lhd.HeaderName = reader.ReadString();
                // フラグを取得
                lhd.Flag = reader.ReadByte() != 0x00;
                // ヘッダの長さ
                uint length = reader.ReadUInt32();
                // A zero length means no value follows and HeaderData stays null. For a non-zero
                // length the value is decoded by its type marker rather than by skipping that many
                // bytes, so the length itself is not used as a bound.
                if (length > 0)
                {
                    // ヘッダの内容とAMFタイプの取得
                    lhd.HeaderData = ReadData(reader);
                }
            }
            //メッセージ数の取得
            ushort l_message_num = reader.ReadUInt16();
            // Messages follow the headers directly; each carries a target URI, a response URI, a
            // 32-bit length and an optional value.
            var l_message = new AmfMessageData[l_message_num];
            for (int i = 0; i < l_message_num; i++)
            {
                AmfMessageData lmd = new AmfMessageData();
                l_message[i] = lmd;
                // メッセージ名の取得(ターゲットにはアスタリスク)
                lmd.TargetURI = reader.ReadString();
                lmd.ResponseURI = reader.ReadString();
                uint length = reader.ReadUInt32();
                // As with headers, a zero length leaves Data null.
                if (length > 0)
                {
                    lmd.Data = ReadData(reader);
                }
            }

            return new Amf0Archive(l_header, l_message);
        }


        /// <summary>
        /// Reads one type marker byte and the value after it, recursing for Object, EcmaArray and
        /// strict Array; any marker not listed in the switch throws.
        /// </summary>
        private static AmfData ReadData(BigendianReader reader)
        {
            AmfData result_object;
            // 型の取得
            switch (reader.ReadByte())
            {
                case (byte)Amf0Data.Number:
                    result_object = new AmfNumberData(reader.ReadDouble());
                    break;
                case (byte)Amf0Data.Boolean:
                    result_object = new AmfBooleanData(reader.ReadByte() != 0x00);
                    break;
                case (byte)Amf0Data.String:
                    result_object = new AmfStringData(reader.ReadString());
                    break;
                case (byte)Amf0Data.Null:
                    result_object = new AmfNullData();
                    break;
                case (byte)Amf0Data.Undefined:
                    result_object = new AmfUndefinedData();
                    break;
                case (byte)Amf0Data.Object:
                    result_object = ReadObjectData(reader, false);
                    break;
                case (byte)Amf0Data.EcmaArray:
                    result_object = ReadObjectData(reader, true);
                    break;
                case (byte)Amf0Data.Array:
                    // Strict arrays carry a 32-bit element count followed by that many typed
                    // values.
                    uint arrayLength = reader.ReadUInt32();
                    // 各要素は最低1バイトを要するため、残りのバイト数を超える要素数は異常
                    if (arrayLength > reader.BaseStream.Length - reader.BaseStream.Position)
                        throw new Exception("データ異常");
                    // Example: a count of 3 with 10 bytes left passes the check and reads three
                    // values; a count of 11 with 10 bytes left throws before any allocation.
                    int arrayCount = (int)arrayLength;
                    AmfArrayData arraydata = new AmfArrayData(arrayCount);
                    for (int i = 0; i < arrayCount; i++)
                        arraydata.Array[i] = ReadData(reader);
                    result_object = arraydata;
                    break;
                default:
                    throw new Exception("データ異常");
            }
            return result_object;
        }

        private static AmfObjectMember ReadObjectMemberData(BigendianReader reader)
        {
            if (reader.BaseStream.Position>=reader.BaseStream.Length)
                return new AmfObjectMember("",new AmfStringData(""));

            string key = reader.ReadString();
            if (key.Length == 0) throw new Exception("データ異常");

            return new AmfObjectMember(key, ReadData(reader));
        }

        /// <summary>
        /// Reads key/value pairs until an empty key followed by the ObjectEnd marker, or until the
        /// stream runs out. hasLength selects the EcmaArray form, whose leading 32-bit count is
        /// passed to AmfObjectData but does not limit the loop.
        /// </summary>
        private static AmfObjectData ReadObjectData(BigendianReader reader, bool hasLength)
        {
            AmfObjectData result_object = null;
            if (hasLength)
            {
                // ECMAの場合は最初の4バイトに要素数があるはず
                result_object = new AmfObjectData(reader.ReadUInt32());
            }
            else
            {
                result_object = new AmfObjectData();
            }

            while (true)
            {
                // Reaching the end of the stream without an end marker ends the object quietly
                // instead of throwing.
                if (reader.BaseStream.Position >= reader.BaseStream.Length)
                    break;
                string key = reader.ReadString();
                // An empty key is valid only as the terminator, so the byte after it must be the
                // ObjectEnd marker.
                if (key.Length == 0)
                {
                    if (reader.ReadByte() != (byte)Amf0Data.ObjectEnd)
                        throw new Exception("データ異常");
                    break;
                }
                // Members are added in the order they appear in the stream.
                result_object.Members.Add(new AmfObjectMember(key,ReadData(reader)));
            }
            return result_object;
        }
    }
}
