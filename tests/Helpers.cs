using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using NetMonitor;
using NetMonitor.LoW;
using NetMonitor.LoW.StaticData;
using NetMonitor.View;
using Xunit;

// The program keeps its state in static classes, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LowMonitor.Tests
{
    static class Helpers
    {
        /// <summary>The folder the program's own files are copied to, with its trailing separator.</summary>
        public static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + @"\";

        /// <summary>Points Program's folders at dir, as Program.Main does with the exe's folder.</summary>
        public static void SetExeDir(string dir)
        {
            typeof(Program).GetProperty("ExeDir").SetValue(null, dir);
            typeof(Program).GetProperty("DataDir").SetValue(null, dir + @"LoWData\");
        }

        /// <summary>Puts the program's static state back as it is at start.</summary>
        public static void Reset()
        {
            DrainConsole();
            NMConsole.Error = false;
            NMConsole.TabTextList = new string[5] { "", "", "", "", "" };
            NMConsole.TextBoxText = "";
            NMConsole.NeedFocus = false;
            NMConsole.FocusTab = -1;
            MainData.Me = new Chara();
            MainData.CardList.Clear();
            MainData.CharaList.Clear();
            MainData.LBossList = new LBossList();
            BravaLix._Library.LangManager.setEncode(932);
            typeof(MainData).GetField("lastIdeal", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            typeof(MainData).GetField("state", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, LowState.None);
            LoWDataStatic.LBossDic.Clear();
            LoWDataStatic.EquipDic.Clear();
            LoWDataStatic.CardGroupDic.Clear();
        }

        public static List<string> DrainConsole()
        {
            var lines = new List<string>();
            while (NMConsole.TextCount > 0)
                lines.Add(NMConsole.TextDequeue());
            return lines;
        }

        /// <summary>A window made as Program.Main makes it, from the shipped files, and shown.</summary>
        public static MainWindow OpenWindow()
        {
            SetExeDir(BinDir);
            var window = new MainWindow();
            Assert.False(NMConsole.Error, NMConsole.ErrorMes);
            window.Show();
            return window;
        }

        /// <summary>Runs the window's timer handler until done() holds, as its ticks would.</summary>
        public static void Tick(MainWindow window, Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++)
            {
                System.Threading.Thread.Sleep(20);
                Call(window, "timer_Tick", window, EventArgs.Empty);
            }
        }

        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        public static void Call(object target, string method, params object[] args)
        {
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        /// <summary>Writes a table file into dir/LoWData in Shift-JIS, the program's CSV encoding.</summary>
        public static void WriteCsv(string dir, string file, params string[] lines)
        {
            Directory.CreateDirectory(dir + "LoWData");
            File.WriteAllLines(dir + "LoWData/" + file, lines, Encoding.GetEncoding(932));
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + "/";
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    /// <summary>
    /// AMF0 writer for hand-made replies: an Obj is an object with ordered members, an object[] a
    /// strict array, and numbers are written as doubles.
    /// </summary>
    static class Amf
    {
        public class Obj : List<KeyValuePair<string, object>> { }

        public static Obj O(params object[] keysAndValues)
        {
            var obj = new Obj();
            for (int i = 0; i < keysAndValues.Length; i += 2)
                obj.Add(new KeyValuePair<string, object>((string)keysAndValues[i], keysAndValues[i + 1]));
            return obj;
        }

        /// <summary>The game's form: the body's members, then auth: true.</summary>
        public static byte[] Reply(params object[] keysAndValues)
        {
            return Reply(O(keysAndValues));
        }

        public static byte[] Reply(Obj body)
        {
            body.Add(new KeyValuePair<string, object>("auth", true));
            return Archive(body);
        }

        /// <summary>The AMF object the program reads back from obj.</summary>
        public static NetMonitor.AmfFormat.AmfObjectData Parse(Obj obj)
        {
            return (NetMonitor.AmfFormat.AmfObjectData)NetMonitor.AmfFormat.Amf0Reader.ReadAmf0(Archive(obj)).Messages[0].Data;
        }

        /// <summary>Version 0, one header with a value, one message whose value is body.</summary>
        public static byte[] Archive(object body)
        {
            var s = new MemoryStream();
            U16(s, 0);
            U16(s, 1);
            Str(s, "AppendToGatewayUrl");
            s.WriteByte(0);
            U32(s, uint.MaxValue);
            Value(s, "?id=1");
            U16(s, 1);
            Str(s, "/1/onResult");
            Str(s, "null");
            U32(s, uint.MaxValue);
            Value(s, body);
            return s.ToArray();
        }

        static void Value(Stream s, object v)
        {
            switch (v)
            {
                case null: s.WriteByte(5); break;
                case bool b: s.WriteByte(1); s.WriteByte(b ? (byte)1 : (byte)0); break;
                case string str: s.WriteByte(2); Str(s, str); break;
                case Obj o:
                    s.WriteByte(3);
                    foreach (var m in o) { Str(s, m.Key); Value(s, m.Value); }
                    Str(s, "");
                    s.WriteByte(9);
                    break;
                case object[] a:
                    s.WriteByte(10);
                    U32(s, (uint)a.Length);
                    foreach (var e in a) Value(s, e);
                    break;
                default:
                    s.WriteByte(0);
                    byte[] d = BitConverter.GetBytes(Convert.ToDouble(v));
                    Array.Reverse(d);
                    s.Write(d, 0, 8);
                    break;
            }
        }

        static void U16(Stream s, int v) { s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }

        static void U32(Stream s, uint v) { U16(s, (int)(v >> 16)); U16(s, (int)(v & 0xffff)); }

        static void Str(Stream s, string str)
        {
            byte[] b = Encoding.UTF8.GetBytes(str);
            U16(s, b.Length);
            s.Write(b, 0, b.Length);
        }
    }
}
