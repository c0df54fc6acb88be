/*
 * Base for static game data read from a CSV row. `ReadCsvLine` fills the paid-only and
 * limited-time flags, `name`, and the element in `Param`, and sets `Doubt` whenever a column holds
 * an unexpected value. Subclasses supply a dictionary key and can override the reader to parse
 * further columns.
 */
using System;
using BravaLix._Library;

namespace NetMonitor.LoW.StaticData
{
    abstract class AbstractLoWDataStatic
    {
        public BParameter Param;

        public bool 課金専用
        {
            get;
            set;
        }

        public bool 期間限定
        {
            get;
            set;
        }

        public string name
        {
            get;
            set;
        }

        public bool Doubt
        {
            get;
            set;
        }

        public abstract string GetDictionaryKey();

        /// <summary>
        /// Needs at least six tokens. Column 0 is handled first because it is the only one that can
        /// clear `Doubt`; the later columns can only set it, so any bad column leaves the row
        /// marked doubtful.
        /// </summary>
        public virtual void ReadCsvLine(string[] tokens)
        {
            if (tokens[0] == "0")
            {
                Doubt = false;
            }
            else if (tokens[0] == "1")
            {
                Doubt = true;
            }
            else
            {
                Doubt = true;
            }

            if (tokens[1] == "課金")
            {
                課金専用 = true;
            }
            else if (tokens[1] == "一般")
            {
                課金専用 = false;
            }
            else
            {
                Doubt = true;
            }

            if (tokens[2] == "限定")
            {
                期間限定 = true;
            }
            else if (tokens[2] == "常設")
            {
                期間限定 = false;
            }
            else
            {
                Doubt = true;
            }

            name = tokens[3];

            // An unknown element leaves `Param.element.type` unchanged and only flags `Doubt`.
            if (tokens[4] == "無")
            {
                Param.element.type = Element.None;
            }
            else if (tokens[4] == "地")
            {
                Param.element.type = Element.Earth;
            }
            else if (tokens[4] == "水")
            {
                Param.element.type = Element.Water;
            }
            else if (tokens[4] == "火")
            {
                Param.element.type = Element.Fire;
            }
            else if (tokens[4] == "風")
            {
                Param.element.type = Element.Wind;
            }
            else
            {
                Doubt = true;
            }

            // Unlike the text columns, a non-numeric value here throws instead of setting `Doubt`.
            Param.element.num = Int32.Parse(tokens[5]);
        }
    }
}
