/*
 * Chara holds one character's state, updated from AMF data. UpdateData walks the object's members
 * and returns true only when the id, name, level, card set or equipment changed; other members are
 * refreshed silently. CalcParam rebuilds Param from a level-1 base plus equipment, while a
 * "parameter" member from the server replaces Param outright. Both paths set Param.type the same
 * way, which CalcExpected then reads. CalcMp, MyData and CalcExpected derive an MP shortfall
 * probability, a status text and an expected damage from the current fields.
 */
using System;
using System.Text;
using NetMonitor.AmfFormat;
using NetMonitor.LoW.StaticData;
using NetMonitor.LoW.BattleData;

namespace NetMonitor.LoW
{
    class Chara
    {
        public int lv = 0;
        public string chara_id = null;
        public string chara_name = null;
        /// <summary>
        /// Three card slots; null means the slot is empty.
        /// </summary>
        public Card[] setcard = new Card[3] { null, null, null };
        public Equipment[] equip = new Equipment[3] { null, null, null };
        public BParameter Param;
        public bool myself = false;
        public ActionParam energy, force;
        public int setcard_charisma = 0;
        public int exp_now = 0, exp_next = 0;
        public int battle_rank = 0, battle_winnum = 0;
        public bool lboss = false;
        public bool pstock = false;
        /// <summary>
        /// Set by CalcParam when any equipped item is Doubt, and cleared when server parameters
        /// arrive in UpdateData.
        /// </summary>
        public bool ParamIsDoubt = false;
        /// <summary>
        /// Recomputed on every MyData call.
        /// </summary>
        public bool cardInfoComplete = false;

        public void CalcParam()
        {
            // Sums element counts across equipment, indexed by the Element value. Index 0 is never
            // chosen by the selection loop below.
            int[] elenum = new int[5];
            ParamIsDoubt = false;
            Param = BParameter.Lv1Chara;
            // Adds 10 SP per level above 1; level 5 adds 40.
            Param.sp += (lv - 1) * 10;
            for (int i = 0; i < equip.Length; i++)
            {
                if (equip[i] != null)
                {
                    // Whatever this sum does to the element is discarded: the element is rebuilt
                    // at the next step.
                    Param += equip[i].Param;
                    if (equip[i].Param.element.type != Element.None)
                    {
                        elenum[(int)equip[i].Param.element.type] += equip[i].Param.element.num;
                    }
                    if (equip[i].Doubt) { ParamIsDoubt = true; }
                }
            }

            Param.element.type = Element.None;
            Param.element.num = 0;
            // Picks the element with the highest summed count. The comparison is strict, so on a
            // tie the lower enum value wins, and all-zero counts leave None with 0.
            for (int i = 1; i < elenum.Length; i++)
            {
                if (elenum[i] > Param.element.num)
                {
                    Param.element.type = (Element)i;
                    Param.element.num = elenum[i];
                }
            }

            // Attack type 1 (physical) when atk is at least mag, so ties count as physical;
            // otherwise type 2.
            if(Param.atk >= Param.mag){
                Param.type = 1;
            }
            else{
                Param.type = 2;
            }
        }

        /// <summary>
        /// SetcardをnewCardsに更新してよいかの判定用
        /// </summary>
        /// <param name="newCards"></param>
        /// <returns></returns>
        public bool UpdateSetcard(Card[] newCards)
        {
            // A null or wrong-length array is rejected and the current cards are kept.
            if (newCards == null || newCards.Length != setcard.Length)
            {
                return false;
            }
            // When Card.Consistent says the sets differ, the new cards replace the old ones
            // outright.
            if (!Card.Consistent(setcard, newCards))
            {
                setcard = newCards;
                return true;
            }
            // When the sets are consistent, only the first slot filled in both arrays decides.
            // Keep the old cards if the old one is Complete or the new one is Virtual. Replace
            // them if the old one is Virtual or the new one is Complete. In any other case keep
            // them.
            for (int i = 0; i < setcard.Length; i++)
            {
                if (setcard[i] != null && newCards[i] != null)
                {
                    if (setcard[i].Info == CardInfo.Complete || newCards[i].Info == CardInfo.Virtual)
                    {
                        return false;
                    }
                    if (setcard[i].Info == CardInfo.Virtual || newCards[i].Info == CardInfo.Complete)
                    {
                        setcard = newCards;
                        return true;
                    }
                    break;
                }
            }
            return false;
        }

        public bool UpdateData(AmfObjectData obj, DateTime updateTime)
        {
            // Only id, name, level, setcard consistency and equipment changes set this flag. The
            // action, exp, parameter, battle and other members update without reporting a change.
            bool isChanged = false;
            int newLv = 0;
            foreach (AmfObjectMember mem in obj.Members)
            {
                switch (mem.Key)
                {
                    case "chara_id":
                        if (chara_id == null || chara_id != mem.Value.GetStrValue())
                        {
                            isChanged = true;
                            chara_id = mem.Value.GetStrValue();
                        }
                        break;
                    case "chara_name":
                        if (chara_name == null || chara_name != mem.Value.GetStrValue())
                        {
                            isChanged = true;
                            chara_name = mem.Value.GetStrValue();
                        }
                        break;
                    case "lv":
                        newLv = mem.Value.GetIntValue();
                        if (lv != newLv)
                        {
                            isChanged = true;
                            lv = newLv;
                        }
                        break;
                    case "setcard":
                        // The sibling "card" member may be absent or not an array, in which case
                        // null is passed to SetcardFromAmfArray.
                        AmfArrayData partialCards = obj.GetMember("card") as AmfArrayData;
                        Card[] newCards = Card.SetcardFromAmfArray((AmfArrayData)mem.Value, partialCards);
                        if (!Card.Consistent(setcard, newCards))
                        {
                            isChanged = true;
                        }
                        // The result is ignored here; isChanged is set only by the consistency
                        // check above.
                        UpdateSetcard(newCards);
                        break;
                    case "equip":
                        Equipment[] newEquip = Equipment.EquipFromAmfObject((AmfObjectData)mem.Value);
                        if (!Equipment.Consistent(equip, newEquip))
                        {
                            isChanged = true;
                            equip = newEquip;
                        }
                        break;
                    case "action":
                        AmfObjectData amfAction = (AmfObjectData)mem.Value;
                        // Both action gauges are stamped with the same updateTime.
                        energy = ActionParam.FromAmfObject((AmfObjectData)amfAction.GetMember("energy"), updateTime);
                        force = ActionParam.FromAmfObject((AmfObjectData)amfAction.GetMember("force"), updateTime);
                        break;
                    case "exp":
                        AmfObjectData amfExp = (AmfObjectData)mem.Value;
                        exp_now = amfExp.GetMember("now").GetIntValue();
                        exp_next = amfExp.GetMember("next").GetIntValue();
                        break;
                    case "setcard_charisma":
                        setcard_charisma = mem.Value.GetIntValue();
                        break;
                    case "parameter":
                        // Server-supplied parameters overwrite anything CalcParam produced and are
                        // treated as certain.
                        Param = BParameter.FromAmfObject((AmfObjectData)mem.Value);
                        if (Param.atk >= Param.mag)
                        {
                            Param.type = 1;
                        }
                        else
                        {
                            Param.type = 2;
                        }
                        ParamIsDoubt = false;
                        break;
                    case "battle":
                        AmfObjectData amfBattle = (AmfObjectData)mem.Value;
                        battle_rank = amfBattle.GetMember("rank").GetIntValue();
                        battle_winnum = amfBattle.GetMember("winnum").GetIntValue();
                        break;
                    case "lboss":
                        lboss = mem.Value.GetBooleanValue();
                        break;
                    case "pstock":
                        // Only a boolean value is taken; any other value type leaves pstock
                        // unchanged.
                        if (mem.Value is AmfBooleanData)
                        {
                            pstock = mem.Value.GetBooleanValue();
                        }
                        break;
                }
            }
            return isChanged;
        }

        /// <summary>
        /// 全カードの発動率から計算
        /// </summary>
        /// <returns></returns>
        internal double CalcMp()
        {
            // mp here is the most SP the cards can spend, assuming every card fires twice. If
            // Param.sp covers that, a shortfall can never happen, and NegativeInfinity makes
            // MyData print "(十分)".
            int cost = Param.sp;
            int mp = 0;
            foreach (Card card in setcard)
            {
                if (card != null)
                {
                    mp += card.CardParam.sp * 2;
                }
            }
            if (cost >= mp) { return double.NegativeInfinity; }   // MPが足りなすぎるケース

            long cost_invalid_count = 0;
            int[] nact = new int[3];
            int[] num = new int[3];
            int per;
            // Enumerates all 27 combinations of 0, 1 or 2 activations per slot, read as base-3
            // digits of i. For example, i=14 gives 2, 1, 1.
            for (int i = 0; i < 3 * 3 * 3; i++)
            {
                nact[0] = i % 3;
                nact[1] = i / 3 % 3;
                nact[2] = i / 3 / 3;
                mp = 0;
                for (int j = 0; j < 3; j++)
                {
                    // s_per is read as thousandths. An empty slot uses 1000 and adds no SP, so
                    // only its two-activation case has weight (1e6) and the empty slot has no
                    // effect on the result.
                    per = 1000;
                    if (setcard[j] != null)
                    {
                        mp += setcard[j].CardParam.sp * nact[j];
                        per = setcard[j].CardParam.s_per;
                    }
                    // These are two-trial binomial weights, scaled by 1e6: none (1-p)², one
                    // 2p(1-p), both p².
                    if (nact[j] == 0) { num[j] = (1000 - per) * (1000 - per); }
                    else if (nact[j] == 1) { num[j] = per * (1000 - per) * 2; }
                    else { num[j] = per * per; }
                }
                // Each weight is at most 1e6, so the product is at most 1e18 and fits in a long.
                // The weights of all 27 combinations sum to exactly 1e18.
                if (mp > cost) { cost_invalid_count += (long)num[0] * num[1] * num[2]; }
            }
            // Dividing by 1e18 turns the sum into a probability between 0 and 1. Example: one card
            // with sp 30 and s_per 500, other slots empty, and Param.sp 40. Only two activations
            // (60 SP) exceed 40, giving 250000·1e6·1e6/1e18 = 0.25.
            return cost_invalid_count / 1e6 / 1e6 / 1e6;
        }

        internal string MyData()
        {
            int bossPower = 0;
            StringBuilder sb = new StringBuilder();
            // With no character name, only the guidance message is returned; no stats are shown.
            if (chara_name == null || chara_name.Length == 0)
            {
                sb.Append("◆自己情報がありません");
                sb.Append(Environment.NewLine);
                sb.Append("街に戻る、装備欄を開くなどで情報を更新して下さい");
                return sb.ToString();
            }
            sb.Append(chara_name);
            sb.Append(Environment.NewLine);
            sb.Append(string.Format("energy = {0,3}/{1,3} | force = {2,3}/{3,3}", energy.now, energy.max, force.now, force.max));
            sb.Append(Environment.NewLine);
            sb.Append(string.Format("atk = {0,5}  | mag = {1,5}", Param.atk, Param.mag));
            sb.Append(Environment.NewLine);
            sb.Append(string.Format("def = {0,5}  | rst = {1,5}", Param.def, Param.rst));
            sb.Append(Environment.NewLine);
            sb.Append(string.Format("cri = {0,5}  | bal = {1,5}", Param.critical, Param.balance));
            sb.Append(Environment.NewLine);
            sb.Append(string.Format("MP  = {0,5} ", Param.sp));
            // A negative result means the MP can never run short; otherwise the shortfall
            // probability is shown as a percentage.
            double calcMp = CalcMp();
            if (calcMp >= 0)
            {
                sb.Append(string.Format("(MP不足率 {0,4:0.0}%)", calcMp * 100));
            }
            else
            {
                sb.Append("(十分)");
            }
            sb.Append(Environment.NewLine);
            // The quest-boss power is four times the larger of atk and mag, plus atk and satk for
            // each set card. For example, atk 500 and mag 300 start it at 2000.
            bossPower += Math.Max(Param.atk, Param.mag) * 4;
            for (int i = 0; i < equip.Length; i++)
            {
                sb.Append("Equip[" + i.ToString() + "] : ");
                if (equip[i] != null)
                {
                    sb.Append(equip[i].NameWithPlus);
                }
                else
                {
                    sb.Append("null");
                }
                sb.Append(Environment.NewLine);
            }
            // Reset on every call and cleared by any filled slot whose Info is neither Complete
            // nor Calculated. Empty slots do not clear it.
            cardInfoComplete = true;
            for (int i = 0; i < setcard.Length; i++)
            {
                sb.Append("Card [" + i.ToString() + "] : ");
                if (setcard[i] != null)
                {
                    sb.Append(setcard[i].ToString());
                    bossPower += setcard[i].CardParam.atk;
                    bossPower += setcard[i].CardParam.satk;
                    if (setcard[i].Info != CardInfo.Complete && setcard[i].Info != CardInfo.Calculated)
                    {
                        cardInfoComplete = false;
                    }
                }
                else
                {
                    sb.Append("null");
                }
                sb.Append(Environment.NewLine);
            }
            sb.Append(string.Format("対クエストボス火力:{0,6}", bossPower));
            sb.Append(Environment.NewLine);
            if (!cardInfoComplete)
            {
                sb.Append("◆カード情報が不完全です");
                sb.Append(Environment.NewLine);
                sb.Append("カードデッキ欄を開き情報を更新して下さい");
            }
            return sb.ToString();
        }
        /// <summary>
        /// 大雑把なダメージ期待値計算
        /// </summary>
        /// <param name="defParam"></param>
        /// <returns></returns>
        internal ExpectedDamage CalcExpected(BParameter defParam)
        {
            ExpectedDamage ret = new ExpectedDamage();

            BParameter atkParam = this.Param;
            // When the defender is immune, the result is returned with all values at their
            // defaults.
            if (defParam.ImmuneTo(atkParam)) { return ret; }
            double eleRate = atkParam.element.GetElementFactor(defParam.element.type);
            double bal;
            double def;
            double atk;
            // critical and balance are percentages, so 25 becomes 0.25.
            double cri = atkParam.critical * 0.01;
            bal = atkParam.balance * 0.01;

            // Param.type decides the pairing: type 1 uses atk against def; anything else uses mag
            // against rst.
            if (atkParam.type == 1)
            {
                atk = atkParam.atk * eleRate;
                def = defParam.def;
            }
            else
            {
                atk = atkParam.mag * eleRate;
                def = defParam.rst;
            }
            // Min is the low roll minus defence, floored at 0. Max is the high roll rounded up
            // without subtracting defence, and never below Min. For atk 1000, bal 0.2 and def 300
            // this gives Min 500 and Max 1200.
            ret.Min = (int)Math.Max(atk * (1.0 - bal) - def, 0);
            ret.Max = (int)Math.Max(atk * (1.0 + bal) + 0.9999, ret.Min);

            // The critical part ignores defence: atk times the critical chance.
            double exp = atk * cri; // 期待ダメージ(1.0倍換算)
            if (ret.Min > 0) // atk *(1.0 - bal) > def
            {
                // When even the lowest roll beats defence, the non-critical mean is atk minus def.
                // For atk 1000, def 300 and cri 0.1, the expected value is 100 + 700·0.9 = 730.
                exp += (atk - def) * (1.0 - cri); // 期待ダメージ加算
            }
            else
            {
                // When defence falls inside the roll range, the term equals
                // (atk(1+bal)-def)²/(4·atk·bal). That is the mean of max(X-def, 0) for X uniform
                // on atk(1±bal). For atk 1000, bal 0.2 and def 1100 it gives 12.5. The bal>0 test
                // avoids dividing by zero.
                if (atk * (1.0 + bal) > def && bal > 0.0) // 一部ダメージが減衰するアレ
                {
                    exp += (atk * (1.0 + bal) - def) * (bal - ((def - atk) / atk)) / 4 / bal * (1.0 - cri);
                }
            }
            // The fractional part is truncated.
            ret.Expected = (int)exp;

            return ret;
        }
    }
}
