/*
 * Pairs an element with a strength number and compares elements on the cycle Earth, Water, Fire,
 * Wind, back to Earth. Each element beats the next one in that cycle, which the methods detect as
 * an enum difference of one, plus the Wind-beats-Earth wrap. FromAmfObject builds the struct from
 * "type" and "num" members. A zero num always leaves the type None, and that counts as neutral
 * everywhere.
 */
using System.Linq;
using System.Text;
using NetMonitor.AmfFormat;

namespace NetMonitor.LoW.StaticData
{
    // 属性と数値を格納する構造体。AMFObjectDataのラッパー。
    struct ElementStr
    {
        public Element type;
        public int num;

        // このオブジェクトに弱い属性を返す
        public Element GetWeakElement()
        {
            // Returns the next element in the cycle, with Wind wrapping to Earth.
            switch (type)
            {
                case Element.None:
                    return Element.None;
                case Element.Earth:
                    return Element.Water;
                case Element.Water:
                    return Element.Fire;
                case Element.Fire:
                    return Element.Wind;
                case Element.Wind:
                    return Element.Earth;
            }
            // Values outside the enum fall back to None.
            return Element.None;
        }

        /// <summary>
        /// このオブジェクトをAとしたときに、両者の属性の優劣とその割合を計算する
        /// Aが実行者の時、正ならば有利、負ならば不利
        /// Aが対象者の時、正ならば不利、負ならば有利
        /// </summary>
        /// <param name="other">比べる対象の別インスタンス</param>
        public double GetAffinity(ElementStr other)
        {
            // Example: this is Earth 20 and other is Water, so Water minus Earth is 1 and the
            // result is 1.2. If this is Water and other is Earth 20, the result is -1.2, using the
            // other side's num. Equal or opposite elements, such as Earth and Fire, give 0.0.
            if (type == Element.None || other.type == Element.None) return 0.0;
            if (other.type - type == 1 || (type == Element.Wind && other.type == Element.Earth))
            {
                return (100 + num) / 100.0;
            }
            if (type - other.type == 1 || (other.type == Element.Wind && type == Element.Earth))
            {
                return -((100 + other.num) / 100.0);
            }
            return 0.0;
        }

        /// <summary>
        /// この属性と対象の属性とを比較して、有利な時は(100+x)/100、それ以外は1.0を返す
        /// </summary>
        /// <param name="def">比較対象の属性</param>
        public double GetElementFactor(Element def)
        {
            // A zero num counts as no element. Example: Fire 30 against Wind gives 1.3, but Wind
            // against Fire gives 1.0, because a disadvantage is never penalized here.
            if (type == Element.None || def == Element.None || num == 0) return 1.0;
            if (def - type == 1 || (type == Element.Wind && def == Element.Earth))
            {
                return (100 + num) / 100.0;
            }
            return 1.0;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            switch (type)
            {
                case Element.None:
                    // None returns a fixed label padded to the same width as the other results.
                    return "無   ";
                case Element.Earth:
                    sb.Append("地");
                    break;
                case Element.Water:
                    sb.Append("水");
                    break;
                case Element.Fire:
                    sb.Append("火");
                    break;
                case Element.Wind:
                    sb.Append("風");
                    break;
            }
            // {0,3} right-aligns num in three characters, so Fire 5 gives the Fire character
            // followed by "  5".
            sb.Append(string.Format("{0,3}", num));
            return sb.ToString();
        }

        /// <summary>
        /// AMFオブジェクトをパースして作ります
        /// </summary>
        /// <param name="obj">入力のAMFオブジェクト</param>
        public static ElementStr FromAmfObject(AmfObjectData obj)
        {
            string p_value;
            ElementStr ele = new ElementStr();
            // メンバー配列をループ
            foreach (AmfObjectMember m in obj.Members)
            {
                // キーで検索しメンバーの意味を調べて転写
                switch (m.Key)
                {
                    case "type":
                        // The "type" member must be an AmfStringData or the cast throws.
                        // Unrecognized strings leave type as None.
                        p_value = ((AmfStringData)m.Value).s;
                        switch (p_value)
                        {
                            case "water":
                                ele.type = Element.Water;
                                break;
                            case "wind":
                                ele.type = Element.Wind;
                                break;
                            case "earth":
                                ele.type = Element.Earth;
                                break;
                            case "fire":
                                ele.type = Element.Fire;
                                break;
                        }
                        break;
                    case "num":
                        // Goes through GetIntValue, so number, boolean, integer-string and null
                        // members are all accepted.
                        ele.num = m.Value.GetIntValue();
                        break;
                }
            }
            // A missing or zero num forces None, so a type given without a strength is discarded.
            if (ele.num == 0) ele.type = Element.None;
            return ele;
        }
    }
}
