/*
 * Attack holds one attack decoded from an AMF object. FromAmfObject fills only action, element,
 * skill, skill_name and atk. The bal, isCri, EF, mgc, Doubt, immune and name fields are not set
 * there and keep their defaults unless other code assigns them. ToString gives a compact one-line
 * form. ToDebugString gives a slash-separated row whose columns line up under Title.
 */
using System.Text;
using BravaLix._Library;
using NetMonitor.AmfFormat;
using NetMonitor.LoW.StaticData;

namespace NetMonitor.LoW.BattleData
{
    class Attack
    {
        public int action;
        public ElementStr element;
        public int atk;
        public bool skill;
        public string skill_name;
        public double bal;
        public int isCri;
        public double EF;
        public bool mgc;
        public bool Doubt;
        public bool immune;
        public string name = "";
        /// <summary>
        /// Header whose columns line up with ToDebugString; the name column is padded to
        /// AbstractIdealBattle.MAX_NAME_COUNT.
        /// </summary>
        public static readonly string Title =
            "Ok/Ty/" +
            new string(' ', AbstractIdealBattle.MAX_NAME_COUNT) +
            "damage/ EF/Sk/cri/  bal"
            ;

        public string ToDebugString()
        {
            StringBuilder sb = new StringBuilder();
            if (Doubt) { sb.Append("×/"); }
            else { sb.Append("○/"); }
            if (mgc) { sb.Append("魔/"); }
            else { sb.Append("物/"); }
            sb.Append(name);
            // The name is padded by the gap between MAX_NAME_COUNT and the length that
            // GetStrlenLang reports. When the name is that long or longer, no padding is added and
            // the later columns shift right.
            int strleft = AbstractIdealBattle.MAX_NAME_COUNT - LangManager.GetStrlenLang(name);
            if (strleft > 0)
            {
                sb.Append(new string(' ', strleft));
            }
            sb.Append(string.Format("{0,6}/", atk));
            sb.Append(string.Format("{0,3:0.0}/", EF));
            if (skill) { sb.Append("Sk/"); }
            else { sb.Append("No/"); }

            // For an immune attack the row stops after the skill column, so the critical and
            // balance columns are left out.
            if (immune) { sb.Append("[無効]"); return sb.ToString(); }
            // isCri 0, 1 and 2 map to No, ？ and Yes. Any other value writes nothing for this
            // column, which misaligns the row.
            if (isCri == 0) { sb.Append(" No/"); }
            else if (isCri == 1) { sb.Append(" ？/"); }
            else if (isCri == 2) { sb.Append("Yes/"); }
            // bal is a fraction, so 0.125 is written as " 12.5", padded to five characters.
            sb.Append(string.Format("{0,5:##0.0}", bal * 100));
            return sb.ToString();
        }
        public static Attack FromAmfObject(AmfObjectData obj)
        {
            Attack a = new Attack();
            AmfObjectData AmfEle = null;
            foreach (AmfObjectMember mem in obj.Members)
            {
                switch (mem.Key)
                {
                    case "action":
                        a.action = mem.Value.GetIntValue(); break;
                    case "element":
                        // The cast throws if the element member is not an AMF object.
                        AmfEle = (AmfObjectData)mem.Value; break;
                    case "skill":
                        a.skill = mem.Value.GetBooleanValue(); break;
                    case "skill_name":
                        a.skill_name = ((AmfStringData)mem.Value).s; break;
                    case "atk":
                        a.atk = mem.Value.GetIntValue(); break;
                }
            }
            if (AmfEle != null)
            {
                foreach (AmfObjectMember mem in AmfEle.Members)
                {
                    switch (mem.Key)
                    {
                        case "type":
                            string str = ((AmfStringData)mem.Value).s;
                            // An unrecognised type string leaves element.type as it was.
                            switch (str)
                            {
                                case "water":
                                    a.element.type = Element.Water; break;
                                case "wind":
                                    a.element.type = Element.Wind; break;
                                case "earth":
                                    a.element.type = Element.Earth; break;
                                case "fire":
                                    a.element.type = Element.Fire; break;
                            }
                            break;
                        case "num":
                            a.element.num = mem.Value.GetIntValue(); break;
                    }
                }
                // A zero count forces the element to None, so {type:"fire", num:0} gives None.
                // Members missing from obj leave their fields at their defaults.
                if (a.element.num == 0) { a.element.type = Element.None; }
            }
            return a;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[");
            sb.Append(action.ToString());
            sb.Append("]");
            // Right-aligned to width 5. For example, action 2, atk 1500, Fire 3 and skill "X" give
            // "[2] 1500:Fire3<X>".
            sb.Append(string.Format("{0,5}:", atk));
            sb.Append(element.type.ToString());
            sb.Append(element.num.ToString());
            if (skill)
            {
                sb.Append("<");
                sb.Append(skill_name);
                sb.Append(">");
            }
            return sb.ToString();
        }
    }
}
