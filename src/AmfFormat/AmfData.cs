/*
 * Wraps decoded AMF values in one class per kind: number, boolean, string, object, null, undefined
 * and array. Callers read them through the base accessors, which throw NotSupportedException
 * unless a subclass overrides them, so each kind converts only to the types it supports. Objects
 * keep their key/value members in order, and arrays hold a fixed number of slots. Write prints any
 * value as an indented tree: containers call Write on their children with a deeper tab, up to a
 * caller-given depth.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace NetMonitor.AmfFormat
{
    /// <summary>
    /// Each subclass reports its Amf0Data tag through Type and overrides only the conversions it
    /// supports. Calling any other accessor throws NotSupportedException, so callers must know or
    /// check the kind first.
    /// </summary>
    abstract class AmfData
    {
        public abstract byte Type { get; }
        /// <summary>
        /// Writes one line for the value itself. Containers then write each child at tab+1 and stop
        /// once that exceeds max_tab. For example, an object written with tab 0 and max_tab 1
        /// prints its header and one line per member, but a nested object member prints only its
        /// own header.
        /// </summary>
        public abstract void Write(StreamWriter writer, int tab, int max_tab);
        public virtual string GetStrValue()
        {
            throw new NotSupportedException();
        }
        public virtual int GetIntValue()
        {
            throw new NotSupportedException();
        }
        public virtual bool GetBooleanValue()
        {
            throw new NotSupportedException();
        }
        public virtual DateTime GetDateTimeValue()
        {
            throw new NotSupportedException();
        }
    }

    class AmfNumberData : AmfData
    {
        public readonly double d;
        public AmfNumberData(double d)
        {
            this.d = d;
        }
        public override byte Type
        {
            get { return (byte)Amf0Data.Number; }
        }
        public override int GetIntValue()
        {
            // The cast truncates toward zero, so 2.9 gives 2 and -2.9 gives -2.
            return (int)d;
        }
        public override bool GetBooleanValue()
        {
            // Any value other than zero reads as true, NaN included.
            return (d != 0);
        }

        public override string ToString()
        {
            return d.ToString();
        }
        public override void Write(StreamWriter writer, int tab, int max_tab)
        {
            writer.WriteLine("num " + d.ToString());
        }
    }

    class AmfBooleanData : AmfData
    {
        public readonly bool b;
        public AmfBooleanData(bool b)
        {
            this.b = b;
        }
        public override byte Type
        {
            get { return (byte)Amf0Data.Boolean; }
        }
        public override int GetIntValue()
        {
            if (b) return 1;
            else return 0;
        }
        public override bool GetBooleanValue()
        {
            return b;
        }
        public override string ToString()
        {
            return b.ToString();
        }
        public override void Write(StreamWriter writer, int tab, int max_tab)
        {
            writer.WriteLine("bool " + b.ToString());
        }
    }

    class AmfStringData : AmfData
    {
        public readonly string s;
        public AmfStringData(string s)
        {
            this.s = s;
        }
        public override byte Type
        {
            get { return (byte)Amf0Data.String; }
        }
        public override string GetStrValue()
        {
            return s;
        }
        public override int GetIntValue()
        {
            // int.Parse throws on text that is not a whole number, such as "1.5" or an empty
            // string.
            return int.Parse(s);
        }
        public override bool GetBooleanValue()
        {
            // "0" gives false and any other integer text gives true. Non-numeric text throws, as
            // in GetIntValue.
            return (int.Parse(s) != 0);
        }
        public override DateTime GetDateTimeValue()
        {
            // DateTime.Parse uses the current culture's formats and throws on text it cannot read.
            return DateTime.Parse(s);
        }
        public override string ToString()
        {
            return s.ToString();
        }
        public override void Write(StreamWriter writer, int tab, int max_tab)
        {
            writer.WriteLine("str " + s.ToString());
        }
    }

    class AmfObjectData : AmfData
    {
        /// <summary>
        /// Members stay in insertion order and keys may repeat; GetMember returns the first match.
        /// </summary>
        public readonly List<AmfObjectMember> Members;
        /// <summary>
        /// uint.MaxValue marks a plain object. Any other value is a declared count from the second
        /// constructor, and Write then labels the value objArray.
        /// </summary>
        public readonly uint Length;
        public AmfObjectData()
        {
            Length = uint.MaxValue;
            Members = new List<AmfObjectMember>();
        }
        public AmfObjectData(uint len)
        {
            Length = len;
            Members = new List<AmfObjectMember>();
        }
        public AmfData GetMember(string key)
        {
            foreach (AmfObjectMember mem in Members)
            {
                // Keys are compared ignoring case, so "Type" finds a member stored as "type". A
                // missing key returns null, not AmfNullData.
                if (mem.Key.Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    return mem.Value;
                }
            }
            return null;
        }
        public override byte Type
        {
            get { return (byte)Amf0Data.Object; }
        }
        public override string ToString()
        {
            return Members.Count.ToString() + " members";
        }
        public override void Write(StreamWriter writer, int tab, int max_tab)
        {
            if (Length == uint.MaxValue)
            {
                writer.WriteLine("obj " + Members.Count.ToString() + " members");
            }
            else
            {
                writer.WriteLine("objArray " + Members.Count.ToString() + " members/" + Length.ToString() + " Length");
            }
            tab++;
            // Depth limit: a container past max_tab has printed its header but none of its
            // children.
            if (tab > max_tab) return;

            int i = 0;
            foreach (AmfObjectMember m in Members)
            {
                writer.Write(new string(' ', tab*2));
                // The first and last children get "+-" and the middle ones get "| ". With three
                // members the markers are "+-", "| ", "+-"; a single member gets "+-".
                if (i == 0 || i == Members.Count - 1)
                {
                    writer.Write("+-");
                }
                else
                {
                    writer.Write("| ");
                }
                writer.Write(m.Key);
                writer.Write(":");
                // The key and colon are written without a newline, so the child's own header line
                // finishes this line.
                m.Value.Write(writer, tab, max_tab);
                i++;
            }
        }
    }
    class AmfObjectMember
    {
        public readonly string Key;
        public readonly AmfData Value;
        public AmfObjectMember(string key, AmfData value)
        {
            Key = key; Value = value;
        }
        public override string ToString()
        {
            return Key + ":" + Value.ToString();
        }
    }

    class AmfNullData : AmfData
    {
        public override byte Type
        {
            get { return (byte)Amf0Data.Null; }
        }
        public override string ToString()
        {
            return "Null";
        }
        public override void Write(StreamWriter writer, int tab, int max_tab)
        {
            writer.WriteLine("Null");
        }
        /// <summary>
        /// Unlike the base class, Null yields null, 0 or false instead of throwing. A null field
        /// therefore reads as a default, although GetDateTimeValue still throws.
        /// </summary>
        public override string GetStrValue()
        {
            return null;
        }
        public override int GetIntValue()
        {
            return 0;
        }
        public override bool GetBooleanValue()
        {
            return false;
        }
    }

    /// <summary>
    /// Overrides no accessor, so every Get call on an undefined value throws NotSupportedException.
    /// </summary>
    class AmfUndefinedData : AmfData
    {
        public override byte Type
        {
            get { return (byte)Amf0Data.Undefined; }
        }
        public override string ToString()
        {
            return "Undefined";
        }
        public override void Write(StreamWriter writer, int tab, int max_tab)
        {
            writer.WriteLine("Undefined");
        }
    }

    class AmfArrayData : AmfData
    {
        public readonly AmfData[] Array;
        /// <summary>
        /// All slots start null and Write calls Write on each one, so every slot must be set before
        /// the array is written.
        /// </summary>
        public AmfArrayData(int length)
        {
            Array = new AmfData[length];
        }
        public override byte Type
        {
            get { return (byte)Amf0Data.Array; }
        }
        public override string ToString()
        {
            return Array.Length.ToString() + " values";
        }
        public override void Write(StreamWriter writer, int tab, int max_tab)
        {
            writer.WriteLine("array " + Array.Length.ToString() + " values");
            tab++;
            if (tab > max_tab) return;

            int i = 0;
            foreach (AmfData d in Array)
            {
                writer.Write(new string(' ', tab*2));
                if (i == 0 || i == Array.Length - 1)
                {
                    writer.Write("+-");
                }
                else
                {
                    writer.Write("| ");
                }
                d.Write(writer, tab, max_tab);
                i++;
            }
        }
    }
}
