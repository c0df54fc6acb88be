/*
 * Holds combat parameters as a value type, filled from AMF objects by FromAmfObject. Lv1Chara
 * supplies a base set, and Growth scales five stat fields for upgrade steps. Operator + stacks two
 * sets, and ImmuneTo tests this side's ability flags against an attack's type and element.
 * Equality compares every field except ability, so two sets differing only in abilities count as
 * equal.
 */
using NetMonitor.AmfFormat;
using System.Windows.Forms;
using NetMonitor.LoW.StaticData;

namespace NetMonitor.LoW
{
    // 基礎パラメータ
    struct BParameter
    {
        // 技の名前から算出できるもの++++++++++++++++++++++++++++++++
        public int atk;     // ATK値
        /// <summary>
        /// ImmuneTo reads 1 as physical and 2 as magic.
        /// </summary>
        public int type;    // action type
        public int balance; // バランス
        public int critical;// クリティカル
        public int sp;      // SP
        /// <summary>
        /// Holds a single element; when several element keys are read, the last one wins.
        /// </summary>
        public ElementStr element;// 技の属性と属性値
        // 自分の状態から求まるもの++++++++++++++++++++++++++
        public BattleAbility ability;
        public int s_per;
        // 不十分な情報
        public int satk;
        public int def;
        public int mag;
        public int rst;

        /// <summary>
        /// Base parameters for a level-one character; fields not set here, such as type, satk and
        /// element, stay zero.
        /// </summary>
        public static BParameter Lv1Chara
        {
            get
            {
                 BParameter param = new BParameter();
                 param.atk = 10;
                 param.def = 10;
                 param.mag = 10;
                 param.rst = 10;
                 param.balance = 5;
                 param.critical = 10;
                 param.sp = 110;
                 return param;
            }
        }

        /// <summary>
        /// Each nonzero stat of atk, satk, def, mag and rst grows by stat * rate * num, truncated.
        /// The added 0.001 lets a product like 2.9999999 from floating rounding still truncate to
        /// 3. Example: atk 10, rate 0.1 and num 3 give 10 + 3 = 13. Balance, critical and sp are
        /// not grown, and num 0 returns the value as is.
        /// </summary>
        public BParameter Growth(GrowthRate rate, int num)
        {
            if (num == 0) return this;
            BParameter result = this;
            if (atk != 0 && rate.atk != 0)
            {
                result.atk = result.atk + (int)(result.atk * rate.atk * num + 0.001);
            }
            if (satk != 0 && rate.satk != 0)
            {
                result.satk = result.satk + (int)(result.satk * rate.satk * num + 0.001);
            }
            if (def != 0 && rate.def != 0)
            {
                result.def = result.def + (int)(result.def * rate.def * num + 0.001);
            }
            if (mag != 0 && rate.mag != 0)
            {
                result.mag = result.mag + (int)(result.mag * rate.mag * num + 0.001);
            }
            if (rst != 0 && rate.rst != 0)
            {
                result.rst = result.rst + (int)(result.rst * rate.rst * num + 0.001);
            }
            return result;
        }

        /// <summary>
        /// Adds the numeric stats field by field; type, element, ability and s_per are taken from x
        /// alone, so the operands are not interchangeable for those fields.
        /// </summary>
        public static BParameter operator +(BParameter x, BParameter y)
        {
            BParameter result = x;
            result.atk = x.atk + y.atk;
            result.def = x.def + y.def;
            result.mag = x.mag + y.mag;
            result.rst = x.rst + y.rst;

            result.balance = x.balance + y.balance;
            result.critical = x.critical + y.critical;

            result.sp = x.sp + y.sp;
            result.satk = x.satk + y.satk;
            return result;
        }

        /// <summary>
        /// Unboxes and delegates to operator ==, so Equals and == agree.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is BParameter)) return false;
            BParameter param=(BParameter)obj;
            return (this == param);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public bool Equals(BParameter obj)
        {
            return this == obj;
        }

        public static bool operator ==(BParameter x, BParameter y)
        {
            if (x.atk != y.atk) return false;
            if (x.type != y.type) return false;
            if (x.balance != y.balance) return false;
            if (x.critical != y.critical) return false;
            if (x.sp != y.sp) return false;
            if (x.element.num != y.element.num) return false;
            if (x.element.type != y.element.type) return false;
            if (x.s_per != y.s_per) return false;
            if (x.satk != y.satk) return false;
            if (x.def != y.def) return false;
            if (x.mag != y.mag) return false;
            if (x.rst != y.rst) return false;
            return true;
        }

        public static bool operator !=(BParameter x, BParameter y)
        {
            return !(x == y);
        }

        /// <summary>
        /// Returns true when this side's ability flags cover the attack's category (type 1
        /// physical, type 2 magic) or its element. Each check masks a single flag and needs all its
        /// bits set, and with no abilities it returns false at once.
        /// </summary>
        internal bool ImmuneTo(BParameter atkParam)
        {
            if (ability == BattleAbility.None) return false;
            if ((ability & BattleAbility.ImmuneToPhysical) == BattleAbility.ImmuneToPhysical)
                if (atkParam.type == 1) return true;
            if ((ability & BattleAbility.ImmuneToMagic) == BattleAbility.ImmuneToMagic)
                if (atkParam.type == 2) return true;

            // Element checks run after the category checks, so either kind of immunity is enough.
            switch (atkParam.element.type)
            {
                case Element.None:
                    if ((ability & BattleAbility.ImmuneToNoElement)
                        == BattleAbility.ImmuneToNoElement)
                        return true;
                    break;
                case Element.Earth:
                    if ((ability & BattleAbility.ImmuneToEarth)
                        == BattleAbility.ImmuneToEarth)
                        return true;
                    break;
                case Element.Water:
                    if ((ability & BattleAbility.ImmuneToWater)
                        == BattleAbility.ImmuneToWater)
                        return true;
                    break;
                case Element.Fire:
                    if ((ability & BattleAbility.ImmuneToFire)
                        == BattleAbility.ImmuneToFire)
                        return true;
                    break;
                case Element.Wind:
                    if ((ability & BattleAbility.ImmuneToWind)
                        == BattleAbility.ImmuneToWind)
                        return true;
                    break;
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Unknown keys are ignored and missing ones stay zero. The four element keys and the
        /// nested element object all write the same element field, so whichever comes last in
        /// member order decides it. A non-object value under element makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public static BParameter FromAmfObject(AmfObjectData obj)
        {
            BParameter param=new BParameter();

            foreach (AmfObjectMember om in obj.Members)
            {
                switch (om.Key)
                {
                    case "s_per":
                        param.s_per = om.Value.GetIntValue(); break;
                    case "def":
                        param.def = om.Value.GetIntValue(); break;
                    case "mag":
                        param.mag = om.Value.GetIntValue(); break;
                    case "rst":
                        param.rst = om.Value.GetIntValue(); break;
                    case "type":
                        param.type = om.Value.GetIntValue(); break;
                    case "sp":
                        param.sp = om.Value.GetIntValue(); break;
                    case "atk":
                        param.atk = om.Value.GetIntValue(); break;
                    case "satk":
                        param.satk = om.Value.GetIntValue(); break;
                    case "balance":
                        param.balance = om.Value.GetIntValue(); break;
                    case "critical":
                        param.critical = om.Value.GetIntValue(); break;
                    case "water":
                        param.element.type = Element.Water;
                        param.element.num = om.Value.GetIntValue(); break;
                    case "wind":
                        param.element.type = Element.Wind;
                        param.element.num = om.Value.GetIntValue(); break;
                    case "earth":
                        param.element.type = Element.Earth;
                        param.element.num = om.Value.GetIntValue(); break;
                    case "fire":
                        param.element.type = Element.Fire;
                        param.element.num = om.Value.GetIntValue(); break;
                    case "element":
                        param.element = ElementStr.FromAmfObject((AmfObjectData)om.Value);
                        break;
                    default: break;
                }
            }

            return param;
        }
    }
}
