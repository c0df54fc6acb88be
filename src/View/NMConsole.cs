/*
 * NMConsole is a static mailbox between the capture side and the form. It carries a queue of
 * formatted log lines, a queue of captured datagrams, an error flag with its message and caption,
 * and tab and text-box state for the view. Readers check TextCount or DataCount before dequeuing.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace NetMonitor.View
{
    /// <summary>
    /// Shared state between the capture side and the form; the queues are plain Queue&lt;T&gt;, each
    /// used only under a lock on itself, and volatile covers only the references.
    /// </summary>
    static class NMConsole
    {
        /// <summary>
        /// Quit writes the message and caption before setting Error. Because the fields are
        /// volatile, a reader that sees Error true also sees those strings.
        /// </summary>
        public static volatile bool Error = false;
        public static volatile string ErrorMes, ErrorCaption;

        private static volatile Queue<string> lines = new Queue<string>();
        public static int TextCount
        {
            // Dequeue on an empty Queue throws, so this count is read before calling TextDequeue.
            // The same holds for DataCount and DataDequeue.
            get { lock (lines) return lines.Count; }
        }

        private static volatile Queue<Network.Datagram> datas = new Queue<Network.Datagram>();
        public static int DataCount
        {
            get { lock (datas) return datas.Count; }
        }

        public static volatile int FocusTab;
        public static volatile bool NeedFocus;
        public static volatile string[] TabTextList;
        public static volatile string TextBoxText;

        static NMConsole()
        {
            // Five tab texts start empty.
            TabTextList = new string[5] { "", "", "", "", "" };
            TextBoxText = "";
        }

        public static void Quit(string mes, string caption)
        {
            ErrorMes = mes;
            ErrorCaption = caption;
            Error = true;
        }

        public static string TextDequeue()
        {
            lock (lines) return lines.Dequeue();
        }

        public static void TextEnqueue(string str, TextType type)
        {
            Enqueue(str, type, DateTime.Now);
        }

        public static void Enqueue(string str, TextType type, DateTime time)
        {
            // Each line is a 14-digit timestamp, a colon, a 9-character type label and the text.
            // Unknown types get "????????:".
            StringBuilder enqStr = new StringBuilder();
            enqStr.Append(time.ToString("yyyyMMddHHmmss"));
            enqStr.Append(":");
            switch (type)
            {
                case TextType.Warnning:
                    enqStr.Append("Warning :"); break;
                case TextType.Caption:
                    enqStr.Append("Caption :"); break;
                case TextType.Error:
                    enqStr.Append("Error   :"); break;
                case TextType.Network:
                    enqStr.Append("Network :"); break;
                case TextType.FileLoad:
                    enqStr.Append("FileLoad:"); break;
                default:
                    enqStr.Append("????????:"); break;
            }
            enqStr.Append(str);
            // Formatting happens outside the lock; only the enqueue itself is locked.
            lock (lines) lines.Enqueue(enqStr.ToString());
        }

        internal static void DataEnqueue(Network.Datagram data)
        {
            lock (datas) datas.Enqueue(data);
        }

        public static Network.Datagram DataDequeue()
        {
            lock (datas) return datas.Dequeue();
        }
    }
}
