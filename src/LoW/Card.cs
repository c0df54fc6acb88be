/*
 * Represents one card and builds it from a server AMF object, choosing the most exact stats
 * available. With server attack values, FromAmfObject keeps them as Complete. With add values and
 * a level, taken from the packet or a matching PartialCard, it recomputes stats from static CSV
 * data as Calculated. Otherwise it falls back to the static data's best card or leaves the card
 * Unknown. Consistent compares two cards or decks, loosening the check for Virtual cards, and
 * CalcExpected turns CardParam into minimum, maximum and expected damage against a defender.
 */
namespace NetMonitor.LoW
{
    using NetMonitor.AmfFormat;
    using NetMonitor.LoW;
    using NetMonitor.LoW.BattleData;
    using NetMonitor.LoW.StaticData;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Text;

    internal class Card
    {
        public CardStatic StaticData;//予想値用
        /// <summary>
        /// Records how CardParam was obtained: Complete from server values, Calculated from add
        /// values and growth, Virtual from static data alone, and Unknown when neither applies.
        /// </summary>
        public CardInfo Info = CardInfo.Unknown;
        /// <summary>
        /// Set when the card's stats may be wrong; the name constructor starts it true and the
        /// Complete branch clears it.
        /// </summary>
        public bool Doubt { get; set; }

        public int card_id = 0;
        public int card_lv = 0;
        public int card_exp = 0;
        public int set_flg = 0;
        public bool trade_flg = false;
        public bool lock_flg = false;

        public string card_name = null;
        public bool max_lv = false;
        public int card_class = 0;
        public int card_rarity = 0;
        public int setcost = 0;
        public int lvup_max = 0;

        /// <summary>
        /// AddParam holds add_atk and add_satk, StParam the base stats, and CardParam the final
        /// stats read when hits are judged.
        /// </summary>
        public BParameter AddParam = new BParameter();
        public BParameter StParam = new BParameter();
        public BParameter CardParam = new BParameter();

        //説明書から
        public Card(string str, int card_class)
        {
            this.card_name = str;
            this.card_class = card_class;
            this.Doubt = true;
        }
        //DBから
        public Card(CardStatic data)
        {
            this.StaticData = data;
            this.card_lv = 1;
            this.StParam = data.Param;
            this.CardParam = data.Param;
            this.card_name = data.GetDictionaryKey();
            this.lvup_max = data.lvup_max;
            this.card_class = data.card_class;
            this.card_rarity = data.card_rarity;
            this.setcost = data.setcost;
            this.max_lv = false;
            this.Doubt = data.Doubt;
            this.Info = CardInfo.Virtual;
        }
        /// <summary>
        /// The same reference, including both null, counts as consistent; otherwise lengths and
        /// every slot must match.
        /// </summary>
        public static bool Consistent(Card[] x, Card[] y)
        {
            if (x == y)
            {
                return true;
            }
            if ((x == null) || (y == null))
            {
                return false;
            }
            if (x.Length != y.Length)
            {
                return false;
            }
            for (int i = 0; i < x.Length; i++)
            {
                if (!Consistent(x[i], y[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Name and class must match. A Virtual side skips the rest; otherwise level, exp and
        /// AddParam must match, and cards with different Info also need equal CardParam.
        /// </summary>
        public static bool Consistent(Card x, Card y)
        {
            if (x == y)
            {
                return true;
            }
            if ((x == null) || (y == null))
            {
                return false;
            }
            if (x.card_name != y.card_name)
            {
                return false;
            }
            if (x.card_class != y.card_class)
            {
                return false;
            }
            if ((x.Info == CardInfo.Virtual) || (y.Info == CardInfo.Virtual))
            {
                return true;
            }
            if (x.card_lv != y.card_lv)
            {
                return false;
            }
            if (x.card_exp != y.card_exp)
            {
                return false;
            }
            if (x.AddParam != y.AddParam)
            {
                return false;
            }
            if (x.Info == y.Info)
            {
                return true;
            }
            return (x.CardParam == y.CardParam);
        }

        /// <summary>
        /// There are always three slots: short arrays leave trailing nulls and longer ones are cut.
        /// </summary>
        public static Card[] SetcardFromAmfArray(AmfArrayData array)
        {
            Card[] cardArray = new Card[3];
            for (int i = 0; (i < cardArray.Length) && (i < array.Array.Length); i++)
            {
                cardArray[i] = FromAmfObject((AmfObjectData)array.Array[i], null);
            }
            return cardArray;
        }

        /// <summary>
        /// pcardArray, when given, becomes a PartialCard list that FromAmfObject searches for
        /// missing add values.
        /// </summary>
        public static Card[] SetcardFromAmfArray(AmfArrayData array, AmfArrayData pcardArray)
        {
            List<PartialCard> list = null;
            if (pcardArray != null)
            {
                list = new List<PartialCard>();
                foreach (AmfData d in pcardArray.Array)
                {
                    list.Add(PartialCard.FromAmfObject((AmfObjectData)d));
                }
            }
            Card[] cardArray = new Card[3];
            for (int i = 0; (i < cardArray.Length) && (i < array.Array.Length); i++)
            {
                cardArray[i] = FromAmfObject((AmfObjectData)array.Array[i], list);
            }
            return cardArray;
        }

        /// <summary>
        /// Returns null without card_name and class strings, and class must parse as an integer.
        /// Unknown keys are ignored.
        /// </summary>
        public static Card FromAmfObject(AmfObjectData obj, List<PartialCard> partialList)
        {
            AmfStringData nameData = obj.GetMember("card_name") as AmfStringData;
            AmfStringData classData = obj.GetMember("class") as AmfStringData;
            if ((nameData == null) || (classData == null))
            {
                return null;
            }
            int cardClass = int.Parse(classData.s);
            CardStatic staticData = LoWDataStatic.GetCardData(nameData.s, cardClass);
            Card rebuilt;
            // hasAdd records that add_atk or add_satk was seen; hasLv that card_lv was seen.
            bool hasAdd = false;
            bool hasLv = false;
            Card card = new Card(nameData.s, cardClass);
            // card_atk and card_satk stay -1 unless sent, which is how the Complete branch tells
            // that they arrived.
            int cardAtk = -1;
            int cardSatk = -1;
            foreach (AmfObjectMember member in obj.Members)
            {
                string key = member.Key;
                if (key != null)
                {
                
                    switch (key)
                    {
                        case "card_id":
                            card.card_id = member.Value.GetIntValue();
                            break;

                        case "card_lv":
                            card.card_lv = member.Value.GetIntValue();
                            hasLv = true;
                            break;

                        case "add_atk":
                            card.AddParam.atk = member.Value.GetIntValue();
                            hasAdd = true;
                            break;

                        case "add_satk":
                            card.AddParam.satk = member.Value.GetIntValue();
                            hasAdd = true;
                            break;

                        case "set_flg":
                            card.set_flg = member.Value.GetIntValue();
                            break;

                        case "trade_flg":
                            card.trade_flg = member.Value.GetBooleanValue();
                            break;

                        case "lock_flg":
                            card.lock_flg = member.Value.GetBooleanValue();
                            break;

                        case "max_lv":
                            card.max_lv = member.Value.GetBooleanValue();
                            break;

                        case "class":
                            card.card_class = member.Value.GetIntValue();
                            break;

                        case "card_exp":
                            card.card_exp = member.Value.GetIntValue();
                            break;

                        case "card_rarity":
                            card.card_rarity = member.Value.GetIntValue();
                            break;

                        case "card_type":
                            card.StParam.type = member.Value.GetIntValue();
                            break;

                        case "card_per":
                            card.StParam.s_per = member.Value.GetIntValue();
                            break;

                        case "setcost":
                            card.setcost = member.Value.GetIntValue();
                            break;

                        case "lvup_max":
                            card.lvup_max = member.Value.GetIntValue();
                            break;

                        case "sp":
                            card.StParam.sp = member.Value.GetIntValue();
                            break;

                        case "atk":
                            card.StParam.atk = member.Value.GetIntValue();
                            break;

                        case "satk":
                            card.StParam.satk = member.Value.GetIntValue();
                            break;

                        case "card_atk":
                            cardAtk = member.Value.GetIntValue();
                            break;

                        case "card_satk":
                            cardSatk = member.Value.GetIntValue();
                            break;

                        case "balance":
                            card.StParam.balance = member.Value.GetIntValue();
                            break;

                        case "critical":
                            card.StParam.critical = member.Value.GetIntValue();
                            break;

                        // Each element key sets both type and amount, so when several arrive the
                        // last one read wins.
                        case "water":
                            card.StParam.element.type = Element.Water;
                            card.StParam.element.num = member.Value.GetIntValue();
                            break;

                        case "wind":
                            card.StParam.element.type = Element.Wind;
                            card.StParam.element.num = member.Value.GetIntValue();
                            break;

                        case "earth":
                            card.StParam.element.type = Element.Earth;
                            card.StParam.element.num = member.Value.GetIntValue();
                            break;

                        case "fire":
                            card.StParam.element.type = Element.Fire;
                            card.StParam.element.num = member.Value.GetIntValue();
                            break;
                    }

                }
            }
            card.CardParam = card.StParam;
            // Server-side final attack values with a nonzero setcost make the card Complete, with
            // its stats taken as sent.
            if ((card.setcost != 0) && (cardAtk >= 0) && (cardSatk >= 0))
            {
                card.CardParam.atk = cardAtk;
                card.CardParam.satk = cardSatk;
                card.Doubt = false;
                card.Info = CardInfo.Complete;
                if ((staticData != null) && !staticData.Doubt)
                {
                    rebuilt = new Card(staticData);
                    staticData.CreateBestCard(card.card_lv);
                    staticData.CreateWorstCard(card.card_lv);
                }
                return card;
            }
            // Without add values in the packet, the first PartialCard with the same id, set_flg
            // and level supplies them and also counts as the level being known.
            if (!hasAdd && (partialList != null))
            {
                foreach (PartialCard partial in partialList)
                {
                    if ((partial.card_id == card.card_id) && (partial.set_flg == card.set_flg) && (partial.card_lv == card.card_lv))
                    {
                        card.AddParam.atk = partial.add_atk;
                        card.AddParam.satk = partial.add_satk;
                        hasLv = true;
                        hasAdd = true;
                        break;
                    }
                }
            }
            // The returned card is rebuilt from static data, so StParam comes from the CSV rather
            // than the packet; of the sent flags only set_flg is carried over, so a deck card keeps
            // its slot. The growth count is card_lv - 1, so a level 1 card passes 0.
            if (hasAdd && hasLv)
            {
                if (staticData != null)
                {
                    rebuilt = new Card(staticData);
                    rebuilt.card_lv = card.card_lv;
                    rebuilt.AddParam = card.AddParam;
                    rebuilt.set_flg = card.set_flg;
                    card = rebuilt;
                    card.CardParam = (card.StParam + card.AddParam).Growth(staticData.GRate, card.card_lv - 1);
                    card.Info = CardInfo.Calculated;
                    return card;
                }
                card.Info = CardInfo.Unknown;
                return card;
            }
            // With neither exact nor calculated stats and no static data, the card stays Unknown.
            if (staticData == null)
            {
                card.Info = CardInfo.Unknown;
                return card;
            }
            // Otherwise the static best card is used, at the known level or with -1 when no level
            // was sent; the result may be null.
            rebuilt = staticData.CreateBestCard(hasLv ? card.card_lv : -1);
            if (rebuilt != null) { rebuilt.set_flg = card.set_flg; }
            return rebuilt;
        }

        /// <summary>
        /// Returns unknown for a missing name. Classes 2 and 3 add one or two plus signs, followed
        /// by the level and an Info label.
        /// </summary>
        public override string ToString()
        {
            if ((this.card_name == null) || (this.card_name.Length == 0))
            {
                return "unknown";
            }
            StringBuilder builder = new StringBuilder();
            builder.Append(this.card_name);
            if (this.card_class == 2)
            {
                builder.Append("+");
            }
            if (this.card_class == 3)
            {
                builder.Append("++");
            }
            builder.Append(":lv = ");
            builder.Append(this.card_lv.ToString());
            if (this.Info == CardInfo.Complete)
            {
                builder.Append(":サーバー値");
            }
            else if (this.Info == CardInfo.Calculated)
            {
                builder.Append(":計算値");
            }
            else if (this.Info == CardInfo.Virtual)
            {
                builder.Append(":育成情報なし");
            }
            else if (this.Info == CardInfo.Unknown)
            {
                builder.Append(":情報なし");
            }
            return builder.ToString();
        }
        /// <summary>
        /// Name with the same class suffix as ToString, without level or Info.
        /// </summary>
        public string NameWithClass
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(this.card_name);
                if (this.card_class == 2)
                {
                    builder.Append("+");
                }
                if (this.card_class == 3)
                {
                    builder.Append("++");
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Computes the damage range and mean of this card against defParam, with atk and satk
        /// scaled by the element factor. An immune defender gets a default ExpectedDamage.
        /// </summary>
        internal ExpectedDamage CalcExpected(BParameter defParam)
        {
            ExpectedDamage damage = new ExpectedDamage();
            if (defParam.ImmuneTo(this.CardParam))
            {
                return damage;
            }
            double eleRate = this.CardParam.element.GetElementFactor(defParam.element.type);
            double atk = this.CardParam.atk * eleRate;
            double satk = this.CardParam.satk * eleRate;
            double bal = this.CardParam.balance * 0.01;
            double cri = this.CardParam.critical * 0.01;
            // s_per is in thousandths and weights the skill hit against the normal one, while
            // balance and critical are percentages.
            double sPer = this.CardParam.s_per * 0.001;
            double def = (this.CardParam.type == 1) ? defParam.def : defParam.rst;
            // Min uses the weaker attack at its lowest roll minus def, floored at 0. Max uses the
            // stronger attack at its highest roll without def and rounds up.
            damage.Min = (int)Math.Max(Math.Min(atk, satk) * (1.0 - bal) - def, 0.0);
            damage.Max = (int)((Math.Max(atk, satk) * (1.0 + bal)) + 0.9999);
            // Critical share: the full weighted power with no def taken off.
            double exp = ((atk * (1.0 - sPer)) + (satk * sPer)) * cri;
            // If the lowest roll beats def, the mean is atk - def. If only part of the range does,
            // the term equals (atk(1 + bal) - def)^2 / (4 atk bal), the mean of max(p - def, 0)
            // for p uniform over atk(1 - bal)..atk(1 + bal); atk 1000, bal 0.2 and def 1000 give
            // 50. If no roll beats def, nothing is added.
            if ((atk * (1.0 - bal)) > def)
            {
                exp += ((atk - def) * (1.0 - sPer)) * (1.0 - cri);
            }
            else if (((atk * (1.0 + bal)) > def) && (bal > 0.0))
            {
                exp += (((((atk * (1.0 + bal)) - def) * (bal - ((def - atk) / atk))) / 4.0) / bal) * (1.0 - sPer) * (1.0 - cri);
            }
            // Same three cases for the skill attack, weighted by sPer.
            if ((satk * (1.0 - bal)) > def)
            {
                exp += ((satk - def) * sPer) * (1.0 - cri);
            }
            else if (((satk * (1.0 + bal)) > def) && (bal > 0.0))
            {
                exp += (((((satk * (1.0 + bal)) - def) * (bal - ((def - satk) / satk))) / 4.0) / bal) * sPer * (1.0 - cri);
            }
            // Truncated toward zero.
            damage.Expected = (int)exp;
            return damage;
        }
    }


}
