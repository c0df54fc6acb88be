using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using NetMonitor;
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

        public static List<string> DrainConsole()
        {
            var lines = new List<string>();
            while (NMConsole.TextCount > 0)
                lines.Add(NMConsole.TextDequeue());
            return lines;
        }

        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        public static void Call(object target, string method, params object[] args)
        {
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }
    }
}
