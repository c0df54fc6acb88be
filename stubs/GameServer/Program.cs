// Stand-in for the game's server, which can't be had here. It is not the game: it serves
// whatever JSON files it is given, each turned into a reply of the game's form (AMF0, gzip),
// so that LowMonitor's capture chain runs on this machine.
//
// Usage: GameServer <folder> [address] [port]   (127.0.0.2 8080 by default)
// A request for /NAME is answered with NAME.json from the folder; 404 for an unknown NAME.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

string folder = args.Length > 0 ? args[0] : ".";
IPAddress address = IPAddress.Parse(args.Length > 1 ? args[1] : "127.0.0.2");
int port = args.Length > 2 ? int.Parse(args[2]) : 8080;

var listener = new TcpListener(address, port);
listener.Start();
Console.WriteLine($"GameServer stand-in on {address}:{port}, serving {Path.GetFullPath(folder)}");

while (true)
{
    using TcpClient client = listener.AcceptTcpClient();
    NetworkStream stream = client.GetStream();
    string name = ReadRequestPath(stream).TrimStart('/');
    string file = Path.Combine(folder, name + ".json");
    byte[] reply;
    if (name.Length > 0 && name.IndexOfAny(new[] { '/', '\\', '.' }) < 0 && File.Exists(file))
    {
        byte[] body = Gzip(AmfReply(JsonDocument.Parse(File.ReadAllBytes(file)).RootElement));
        reply = Response("200 OK", "Content-Type: application/x-amf\r\nContent-Encoding: gzip\r\n", body);
    }
    else
    {
        reply = Response("404 Not Found", "Content-Type: text/plain\r\n", Encoding.ASCII.GetBytes("not found\n"));
    }
    Console.WriteLine($"/{name} -> {reply.Length} bytes");
    // Header and body go out in one write, then the server closes the connection.
    stream.Write(reply, 0, reply.Length);
    client.Client.Shutdown(SocketShutdown.Send);
}

static string ReadRequestPath(Stream stream)
{
    var request = new StringBuilder();
    int b;
    while ((b = stream.ReadByte()) >= 0)
    {
        request.Append((char)b);
        if (request.ToString().EndsWith("\r\n\r\n")) break;
    }
    string[] line = request.ToString().Split('\r')[0].Split(' ');
    return line.Length > 1 ? line[1].Split('?')[0] : "";
}

static byte[] Response(string status, string headers, byte[] body)
{
    string head = $"HTTP/1.1 {status}\r\n{headers}Content-Length: {body.Length}\r\nConnection: close\r\n\r\n";
    var all = new MemoryStream();
    all.Write(Encoding.ASCII.GetBytes(head));
    all.Write(body);
    return all.ToArray();
}

static byte[] Gzip(byte[] data)
{
    var output = new MemoryStream();
    using (var gzip = new GZipStream(output, CompressionMode.Compress))
        gzip.Write(data);
    return output.ToArray();
}

// AMF0 archive: version 0, one header with a value, one message whose value is the body.
static byte[] AmfReply(JsonElement body)
{
    var header = new MemoryStream();
    WriteValue(header, JsonDocument.Parse("\"stand-in\"").RootElement);
    var message = new MemoryStream();
    WriteValue(message, body);

    var amf = new MemoryStream();
    WriteU16(amf, 0);
    WriteU16(amf, 1);
    WriteString(amf, "AppendToGatewayUrl");
    amf.WriteByte(0);
    WriteU32(amf, (uint)header.Length);
    header.WriteTo(amf);
    WriteU16(amf, 1);
    WriteString(amf, "/1/onResult");
    WriteString(amf, "null");
    WriteU32(amf, (uint)message.Length);
    message.WriteTo(amf);
    return amf.ToArray();
}

static void WriteValue(Stream s, JsonElement value)
{
    switch (value.ValueKind)
    {
        case JsonValueKind.Number:
            s.WriteByte(0x00);
            byte[] d = BitConverter.GetBytes(value.GetDouble());
            if (BitConverter.IsLittleEndian) Array.Reverse(d);
            s.Write(d);
            break;
        case JsonValueKind.True:
        case JsonValueKind.False:
            s.WriteByte(0x01);
            s.WriteByte(value.GetBoolean() ? (byte)1 : (byte)0);
            break;
        case JsonValueKind.String:
            s.WriteByte(0x02);
            WriteString(s, value.GetString());
            break;
        case JsonValueKind.Object:
            s.WriteByte(0x03);
            foreach (JsonProperty member in value.EnumerateObject())
            {
                WriteString(s, member.Name);
                WriteValue(s, member.Value);
            }
            WriteString(s, "");
            s.WriteByte(0x09);
            break;
        case JsonValueKind.Array:
            s.WriteByte(0x0A);
            WriteU32(s, (uint)value.GetArrayLength());
            foreach (JsonElement item in value.EnumerateArray())
                WriteValue(s, item);
            break;
        default:
            s.WriteByte(0x05);
            break;
    }
}

static void WriteString(Stream s, string text)
{
    byte[] bytes = Encoding.UTF8.GetBytes(text);
    WriteU16(s, bytes.Length);
    s.Write(bytes);
}

static void WriteU16(Stream s, int v)
{
    s.WriteByte((byte)(v >> 8));
    s.WriteByte((byte)v);
}

static void WriteU32(Stream s, uint v)
{
    WriteU16(s, (int)(v >> 16));
    WriteU16(s, (int)(v & 0xffff));
}
