/*
 * Holds card fields read from an AMF object: identity, level, experience, added attack values and
 * flags. The private constructor leaves FromAmfObject as the only way to create one. Keys it does
 * not know are ignored, and missing keys leave their fields at 0 or false.
 */
using NetMonitor.AmfFormat;

namespace NetMonitor.LoW
{
    class PartialCard
    {
        public int card_id;
        public int card_lv;
        public int card_exp;
        public int add_atk;
        public int add_satk;
        public int set_flg;
        public bool trade_flg;
        public bool lock_flg;

        private PartialCard()
        {
        }

        /// <summary>
        /// Numeric fields go through GetIntValue and the two flag fields through GetBooleanValue.
        /// </summary>
        public static PartialCard FromAmfObject(AmfObjectData obj)
        {
            PartialCard result = new PartialCard();
            foreach (AmfObjectMember om in obj.Members)
            {
                switch (om.Key)
                {
                    case "card_id": result.card_id = om.Value.GetIntValue(); break;
                    case "card_lv": result.card_lv = om.Value.GetIntValue(); break;
                    case "card_exp": result.card_exp = om.Value.GetIntValue(); break;
                    case "add_atk": result.add_atk = om.Value.GetIntValue(); break;
                    case "add_satk": result.add_satk = om.Value.GetIntValue(); break;
                    case "set_flg": result.set_flg = om.Value.GetIntValue(); break;
                    case "trade_flg": result.trade_flg = om.Value.GetBooleanValue(); break;
                    case "lock_flg": result.lock_flg = om.Value.GetBooleanValue(); break;
                }
            }
            return result;
        }
    }
}
