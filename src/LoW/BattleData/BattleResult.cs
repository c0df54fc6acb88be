/*
 * Holds one decoded battle response and checks its logged hits against the player's and cards'
 * known stats. FromAmfObject fills the flags, the attack lists and the set cards from an AMF
 * object. An opponent attack list marks the result as a tower battle rather than a large-boss one.
 * Either Confirm overload first matches its battle kind. It then runs Confirm_sub over each side's
 * attacks to flag implausible hits and sum the damage, returns a debug report and leaves a
 * one-line summary in TextBoxText. The boss overload also writes the damage back into the boss and
 * recomputes the ideal battle's goal.
 */
namespace NetMonitor.LoW.BattleData
{
    using NetMonitor.AmfFormat;
    using NetMonitor.LoW;
    using System;
    using System.Text;

    internal class BattleResult
    {
        public bool win;
        public bool finish;
        public int hp_diff;
        /// <summary>
        /// One-line summary set by either Confirm overload; it stays empty until one of them gets
        /// past its checks.
        /// </summary>
        public string TextBoxText = "";

        public int award_no;
        /// <summary>
        /// Own side's hits, filled from the battle member; null until that member is parsed.
        /// </summary>
        public Attack[] attack;
        /// <summary>
        /// Opponent's set cards in three slots, present only when the response carried e_setcard.
        /// </summary>
        public Card[] e_setcard;
        /// <summary>
        /// Own set cards in three slots; an attack whose action value is n refers to slot n - 1.
        /// </summary>
        public Card[] setcard;

        /// <summary>
        /// Non-null only for tower battles, because FromAmfObject sets type to Tower exactly when
        /// it fills this.
        /// </summary>
        public Attack[] e_attack;
        public BattleType type;

        /// <summary>
        /// Returns null unless the player's name is known and this is a large-boss result with own
        /// attacks and no opponent data. The report lists the hits, then TextBoxText is set from
        /// the ideal battle's goal using this battle's summed damage.
        /// </summary>
        public string Confirm(IdealLBossBattle ideal)
        {
            if (ideal == null)
            {
                return null;
            }
            if (string.IsNullOrEmpty(ideal.chara.chara_name))
            {
                return null;
            }
            if (this.type != BattleType.LBoss)
            {
                return null;
            }
            if ((this.attack == null) || (this.e_attack != null) || (this.e_setcard != null))
            {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            if (ideal.lboss.owner != null)
            {
                sb.Append(ideal.lboss.owner.chara_name);
                sb.Append(" からの応援依頼");
                sb.Append(Environment.NewLine);
            }
            sb.Append(ideal.lboss.NameWithAbl);
            sb.Append(Environment.NewLine);
            sb.Append(Attack.Title);
            sb.Append(Environment.NewLine);
            sb.Append(" -You-      ");
            // Own hits are judged against the boss's parameters; the returned value is the sum of
            // all logged hit damage.
            int damage = this.Confirm_sub(sb, this.attack, this.setcard, ideal.chara, ideal.lboss.Param);
            sb.Append($"your atk = {damage}");
            switch (ideal.goal)
            {
                case LBossGoal.Reward:
                {
                    // Worked case: req_damage 10000, my_damage 7000 and damage 2500 give 500 still
                    // needed.
                    int rewardLeft = ideal.lboss.req_damage - (ideal.lboss.my_damage + damage);
                    // A remainder of zero or less counts as reaching the line.
                    if (rewardLeft <= 0)
                    {
                        this.TextBoxText = "[大ボスログ] 報酬ライン達成";
                    }
                    else
                    {
                        this.TextBoxText = "[大ボスログ] 報酬ラインまであと " + rewardLeft;
                    }
                    break;
                }
                case LBossGoal.HP1:
                {
                    // The boss must keep at least one HP, so the target is hp - 1: hp 3000 and
                    // damage 2999 give 0, which counts as reached.
                    int hp1Left = (ideal.lboss.hp - damage) - 1;
                    if (hp1Left <= 0)
                    {
                        this.TextBoxText = "[大ボスログ] HP1";
                    }
                    else
                    {
                        this.TextBoxText = "[大ボスログ] HP1まであと " + hp1Left;
                    }
                    break;
                }
                case LBossGoal.Kill:
                    if (this.win)
                    {
                        this.TextBoxText = "[大ボスログ] 撃破";
                    }
                    else
                    {
                        // Without a win, the remainder shown is hp minus this battle's damage.
                        this.TextBoxText = "[大ボスログ] 撃破まであと " + (ideal.lboss.hp - damage);
                    }
                    break;

                default:
                    this.TextBoxText = "[大ボスログ] ダメージ " + damage;
                    break;
            }
            // A win credits the boss's whole remaining HP, zeroes it and drops the boss from
            // MainData.LBossList. Otherwise the credited damage is capped at hp - 1, so hp 5000
            // with 6000 logged records 4999.
            if (this.win)
            {
                ideal.lboss.AddDamageLog(ideal.lboss.hp);
                ideal.lboss.hp = 0;
                MainData.LBossList.Remove(ideal.lboss);
            }
            else
            {
                if (damage > (ideal.lboss.hp - 1))
                {
                    damage = ideal.lboss.hp - 1;
                }
                ideal.lboss.AddDamageLog(damage);
            }
            // Recomputes goal and rewardLeft from the boss fields after they were updated above.
            ideal.calcReward();
            return sb.ToString();
        }

        /// <summary>
        /// Tower overload: it needs a tower result with both attack lists and a named first
        /// character. chara[0] is the player and chara[1] the opponent.
        /// </summary>
        public string Confirm(IdealTowerBattle ideal)
        {
            if (ideal == null)
            {
                return null;
            }
            if (string.IsNullOrEmpty(ideal.chara[0].chara_name))
            {
                return null;
            }
            if (this.type != BattleType.Tower)
            {
                return null;
            }
            if ((this.attack == null) || (this.e_attack == null))
            {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            sb.Append(Attack.Title);
            sb.Append(Environment.NewLine);
            int[] damage = new int[2];
            sb.Append(" -You-      ");
            // Each side is checked against the other side's parameters, so the opponent's hits use
            // chara[0].Param as defence.
            damage[0] = this.Confirm_sub(sb, this.attack, this.setcard, ideal.chara[0], ideal.chara[1].Param);
            sb.Append(" -Opponent- ");
            damage[1] = this.Confirm_sub(sb, this.e_attack, this.e_setcard, ideal.chara[1], ideal.chara[0].Param);
            sb.Append($"your atk = {damage[0]}, damage = {damage[1]}");
            if (this.win)
            {
                this.TextBoxText = "[対戦ログ] you win.";
            }
            else
            {
                this.TextBoxText = "[対戦ログ] you lose.";
            }
            return sb.ToString();
        }

        /// <summary>
        /// Appends the attacker's stat line and one debug line per hit. Each Attack gets its name,
        /// element factor, magic flag and the bal and isCri values implied by its damage, and Doubt
        /// is set where the damage cannot come from the known stats. It also subtracts each skill's
        /// sp from the attacker's sp and warns when that goes negative. Returns the summed atk of
        /// all hits.
        /// </summary>
        private int Confirm_sub(StringBuilder sb, Attack[] mess, Card[] cards, Chara attacker, BParameter defParam)
        {
            int atk = 0;
            int sp = attacker.Param.sp;
            if (attacker.Param.type == 1)
            {
                sb.Append($" ATK{attacker.Param.atk,5}/");
            }
            else
            {
                sb.Append($" MAG{attacker.Param.mag,5}/");
            }
            sb.Append($"DEF{attacker.Param.def,5}/RST{attacker.Param.rst,5}");
            sb.Append(Environment.NewLine);
            foreach (Attack attack in mess)
            {
                double power;
                BParameter param;
                bool hasParam = true;
                // Action 0 is the attacker's own hit; any other value n takes the card in slot n -
                // 1.
                if (attack.action == 0)
                {
                    param = attacker.Param;
                    attack.name = attacker.chara_name;
                }
                else
                {
                    Card card = cards[attack.action - 1];
                    // An empty slot cannot be checked, so the hit is marked doubtful and only its
                    // damage is counted.
                    if (card == null)
                    {
                        attack.Doubt = true;
                        attack.name = "null";
                        param = default(BParameter);
                        hasParam = false;
                    }
                    else
                    {
                        param = card.CardParam;
                        attack.name = card.NameWithClass;
                    }
                }
                if (hasParam)
                {
                    attack.EF = param.element.GetElementFactor(defParam.element.type);
                    if (attack.skill)
                    {
                        power = param.satk;
                        sp -= param.sp;
                    }
                    else
                    {
                        power = param.atk;
                    }
                    double def;
                    if (param.type == 1)
                    {
                        attack.mgc = false;
                        def = defParam.def;
                    }
                    else
                    {
                        // For a non-type-1 attacker's own hit, power is replaced by mag, also for
                        // skills. Cards keep atk or satk and are still checked against rst.
                        if (attack.action == 0)
                        {
                            power = param.mag;
                        }
                        attack.mgc = true;
                        def = defParam.rst;
                    }
                    // Immune hits should deal nothing, so any nonzero damage marks the hit
                    // doubtful.
                    if (defParam.ImmuneTo(param))
                    {
                        attack.immune = true;
                        if (attack.atk != 0)
                        {
                            attack.Doubt = true;
                        }
                    }
                    else
                    {
                        power *= attack.EF;
                        double bal = param.balance * 0.01;
                        // A zero hit is plausible only if the lowest roll, power * (1 - bal), does
                        // not exceed def. Example: power 1000, bal 0.1 and def 500 give attack.bal
                        // -0.5, beyond -0.1, so Doubt is set; def 950 gives -0.05, which passes.
                        if (attack.atk == 0)
                        {
                            attack.isCri = 0;
                            attack.bal = (def / power) - 1.0;
                            if (attack.bal > bal)
                            {
                                attack.bal = bal;
                            }
                            if ((-1.0 * attack.bal) > bal)
                            {
                                attack.Doubt = true;
                            }
                        }
                        else
                        {
                            // Damage above the highest non-critical result is taken as isCri 2,
                            // whose bal ignores def; otherwise bal is solved with def added back.
                            // Example: power 1000, bal 0.1, def 300: 1050 exceeds 800, so isCri is
                            // 2 and bal 0.05; 700 does not, so bal is (700 + 300) / 1000 - 1 = 0.
                            if (attack.atk > (power * (1.0 + bal)) - def)
                            {
                                attack.isCri = 2;
                            }
                            else if (attack.atk > (power * (1.0 - bal)))
                            {
                                attack.isCri = 1;
                            }
                            if (attack.isCri == 2)
                            {
                                attack.bal = (attack.atk / power) - 1.0;
                            }
                            else
                            {
                                attack.bal = ((attack.atk + def) / power) - 1.0;
                            }
                            // A bal outside -bal..+bal means the damage fits no roll within the
                            // card's balance.
                            if ((attack.bal < (-1.0 * bal)) || (attack.bal > bal))
                            {
                                attack.Doubt = true;
                            }
                        }
                    }
                }
                atk += attack.atk;
                sb.Append(attack.ToDebugString());
                sb.Append(Environment.NewLine);
            }
            // sp is now the attacker's sp minus the sp of every skill used in this battle, so
            // below zero the skills exceeded it.
            if (sp < 0)
            {
                sb.Append("×MP上限を超えるスキルが発動しました  " + sp + "/" + attacker.Param.sp);
                sb.Append(Environment.NewLine);
            }
            return atk;
        }

        /// <summary>
        /// Sum of own hit damage, or 0 before any attack list is parsed.
        /// </summary>
        public int TotalDamage
        {
            get
            {
                if (this.attack == null)
                {
                    return 0;
                }
                int total = 0;
                foreach (Attack attack in this.attack)
                {
                    total += attack.atk;
                }
                return total;
            }
        }

        /// <summary>
        /// Same sum for the opponent's hits, which is 0 outside tower battles.
        /// </summary>
        public int E_TotalDamage
        {
            get
            {
                if (this.e_attack == null)
                {
                    return 0;
                }
                int total = 0;
                foreach (Attack attack in this.e_attack)
                {
                    total += attack.atk;
                }
                return total;
            }

        }



        /// <summary>
        /// Reads the known keys and ignores the rest; members with a null key are skipped.
        /// </summary>
        public static BattleResult FromAmfObject(AmfObjectData obj)
        {
            BattleResult result = new BattleResult();
            foreach (AmfObjectMember member in obj.Members)
            {
                string key;
                if ((key = member.Key) != null)
                {
                    // The win key falls through to the assignment after this block, while every
                    // other key ends in continue.
                    if (!(key == "win"))
                    {
                        if (key == "finish")
                        {
                            result.finish = member.Value.GetBooleanValue();
                        }
                        else if (key == "hp_diff")
                        {
                            result.hp_diff = member.Value.GetIntValue();
                        }
                        else if (key == "award_no")
                        {
                            result.award_no = member.Value.GetIntValue();
                        }
                        else if (key == "battle")
                        {
                            // The battle member must hold an attack array. Its presence alone
                            // makes this a large-boss result, until an e_attack array turns it
                            // into a tower one.
                            AmfArrayData attacks = ((AmfObjectData)member.Value).GetMember("attack") as AmfArrayData;
                            Attack[] arrayAttack = new Attack[attacks.Array.Length];
                            int i;
                            for (i = 0; i < arrayAttack.Length; i++)
                            {
                                arrayAttack[i] = Attack.FromAmfObject((AmfObjectData)attacks.Array[i]);
                            }
                            result.attack = arrayAttack;
                            result.type = BattleType.LBoss;
                            attacks = ((AmfObjectData)member.Value).GetMember("e_attack") as AmfArrayData;
                            if (attacks != null)
                            {
                                arrayAttack = new Attack[attacks.Array.Length];
                                for (i = 0; i < arrayAttack.Length; i++)
                                {
                                    arrayAttack[i] = Attack.FromAmfObject((AmfObjectData)attacks.Array[i]);
                                }
                                result.e_attack = arrayAttack;
                                result.type = BattleType.Tower;
                            }
                        }
                        else if (key == "setcards")
                        {
                            AmfArrayData cards = ((AmfObjectData)member.Value).GetMember("setcard") as AmfArrayData;
                            // There are always three slots: entries past the sent array's length
                            // stay null, and extra entries are ignored.
                            Card[] cardArray = new Card[3];
                            for (int i = 0; (i < cardArray.Length) && (i < cards.Array.Length); i++)
                            {
                                cardArray[i] = Card.FromAmfObject((AmfObjectData)cards.Array[i], null);
                            }
                            result.setcard = cardArray;
                            cards = ((AmfObjectData)member.Value).GetMember("e_setcard") as AmfArrayData;
                            if (cards != null)
                            {
                                cardArray = new Card[3];
                                for (int i = 0; (i < cardArray.Length) && (i < cards.Array.Length); i++)
                                {
                                    cardArray[i] = Card.FromAmfObject((AmfObjectData)cards.Array[i], null);
                                }
                                result.e_setcard = cardArray;
                            }
                        }
                        continue;
                    }
                    result.win = member.Value.GetBooleanValue();
                }
            }
            return result;
        }
    }


}
