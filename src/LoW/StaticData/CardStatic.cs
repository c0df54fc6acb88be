/*
 * CardStatic is one card row from card.csv. ReadCsvLine parses the row's columns after the base
 * class's. CreateBestCard and CreateWorstCard build a Card at a given level. For class 2 and 3
 * cards, both add an atk/satk bonus taken from the next lower class card in the same Group,
 * computed at that card's best or worst level. GetDictionaryKey groups cards into a
 * CardGroupStatic by the part of the name before the first underscore.
 */
using System;

namespace NetMonitor.LoW.StaticData
{
    class CardStatic : AbstractLoWDataStatic
    {
        public CardGroupStatic Group { get; set; }

        public int lvup_max { get; set; }
        public int card_rarity { get; set; }
        public int card_class { get; set; }
        public int setcost { get; set; }
        public int req_lv { get; set; }

        /// <summary>
        /// The class-up bonus rate is 5% of the lower card's stats, or 10% when that card is taken
        /// at its maximum level.
        /// </summary>
        public const double ClassUpRate = 0.05;
        public const double ClassUpRate_LvMax = 0.1;

        public GrowthRate GRate;

        public Card CreateBestCard(int lv)
        {
            // A negative level means lvup_max; the recursive calls pass -1 to ask for the lower
            // card at its maximum.
            if (lv < 0) { lv = lvup_max; }
            Card card = new Card(this);
            card.card_lv = lv;
            switch (card_class)
            {
                case 3:
                case 2:
                    // Group.Cards is indexed by class minus 1, so index card_class-2 holds the
                    // next lower class.
                    if (Group.Cards[card_class - 2] != null)
                    {
                        Card card2 = Group.Cards[card_class - 2].CreateBestCard(-1);
                        if (card2.Doubt) { card.Doubt = true; }
                        // Bonus = truncate(lower value × 0.1 + 0.0001) × 2. For example, atk 1234
                        // gives 123×2 = 246. The small addend stops a product that lands a hair
                        // below a whole number from truncating one lower.
                        card.AddParam.atk = (int)(card2.CardParam.atk * ClassUpRate_LvMax + 0.0001) * 2;
                        card.AddParam.satk = (int)(card2.CardParam.satk * ClassUpRate_LvMax + 0.0001) * 2;
                        // Growth is applied over lv-1 steps, so level 1 applies no growth steps.
                        card.CardParam = (card.StParam + card.AddParam).Growth(GRate, lv - 1);
                        return card;
                    }
                    else
                    {
                        card.CardParam = card.StParam.Growth(GRate, lv - 1);
                        return card;
                    }
                case 1:
                    card.CardParam = card.StParam.Growth(GRate, lv - 1);
                    return card;
                // A class outside 1 to 3 yields null, and callers get no card.
                default:
                    return null;
            }
        }

        public Card CreateWorstCard(int lv)
        {
            if (lv < 0) { lv = lvup_max; }
            Card card = new Card(this);
            card.card_lv = lv;
            switch (card_class)
            {
                case 3:
                case 2:
                    if (Group.Cards[card_class - 2] != null)
                    {
                        // The worst case takes the lower card at level 1 with a 5% rate. If that
                        // card cannot level past 1, level 1 is its maximum, so the 10% rate
                        // applies instead.
                        Card card2 = Group.Cards[card_class - 2].CreateWorstCard(1);
                        if (card2.Doubt) { card.Doubt = true; }
                        double rate = ClassUpRate;
                        if (Group.Cards[card_class - 2].lvup_max == 1) { rate = ClassUpRate_LvMax; }
                        card.AddParam.atk = (int)(card2.CardParam.atk * rate + 0.0001) * 2;
                        card.AddParam.satk = (int)(card2.CardParam.satk * rate + 0.0001) * 2;
                        card.CardParam = (card.StParam + card.AddParam).Growth(GRate, lv - 1);
                        return card;
                    }
                    else
                    {
                        // Growth is applied only above level 1; at level 1, CardParam stays as the
                        // Card constructor left it.
                        if (lv > 1)
                        {
                            card.CardParam = card.StParam.Growth(GRate, lv - 1);
                        }
                        return card;
                    }
                case 1:
                    if (lv > 1)
                    {
                        card.CardParam = card.StParam.Growth(GRate, lv - 1);
                    }
                    return card;
                default:
                    return null;
            }
        }

        public override void ReadCsvLine(string[] tokens)
        {
            base.ReadCsvLine(tokens);
            // Columns 6 onward, in order: lvup_max, rarity, class, setcost, req_lv, type, sp,
            // s_per, critical, balance, atk, satk, and the two growth rates. A non-numeric field
            // makes Parse throw.
            int i = 6;
            lvup_max = int.Parse(tokens[i++]);
            switch (tokens[i++])
            {
                case "C":
                    card_rarity = (int)Rarity.C; break;
                case "UC":
                    card_rarity = (int)Rarity.UC; break;
                case "R":
                    card_rarity = (int)Rarity.R; break;
                case "SR":
                    card_rarity = (int)Rarity.SR; break;
                case "SSR":
                    card_rarity = (int)Rarity.SSR; break;
                default:
                    // An unknown rarity or type marks the row Doubt and stores -1 instead of
                    // failing.
                    Doubt = true;
                    card_rarity = -1;
                    break;
            }
            card_class = int.Parse(tokens[i++]);
            setcost = int.Parse(tokens[i++]);
            req_lv = int.Parse(tokens[i++]);
            switch (tokens[i++])
            {
                case "物":
                    this.Param.type = 1; break;
                case "魔":
                    this.Param.type = 2; break;
                default:
                    Doubt = true;
                    this.Param.type = -1;
                    break;
            }
            this.Param.sp = int.Parse(tokens[i++]);
            this.Param.s_per = int.Parse(tokens[i++]);
            this.Param.critical = int.Parse(tokens[i++]);
            this.Param.balance = int.Parse(tokens[i++]);
            this.Param.atk = int.Parse(tokens[i++]);
            this.Param.satk = int.Parse(tokens[i++]);
            GRate.atk = double.Parse(tokens[i++]);
            GRate.satk = double.Parse(tokens[i++]);
        }

        public override string GetDictionaryKey()
        {
            // For example, a name "X_2" gives key "X"; a name with no underscore is its own key.
            int i = name.IndexOf('_');
            if (i < 0)
            {
                return name;
            }
            else
            {
                return name.Substring(0, i);
            }
        }
    }
}
